namespace CompactForIA
{
    partial class frmMain
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            txtPath = new TextBox();
            lblDir = new Label();
            btnGetDir = new Button();
            lblExtensionsAccepted = new Label();
            txtExtensionsAccepted = new TextBox();
            lblExclusions = new Label();
            txtExcludeDirectories = new TextBox();
            btnGetList = new Button();
            listFiles = new ListView();
            colFile = new ColumnHeader();
            btnCompact = new Button();
            folderBrowserDialog1 = new FolderBrowserDialog();
            toolTip1 = new ToolTip(components);
            txtHideWords = new TextBox();
            statusStrip1 = new StatusStrip();
            toolStripStatusLabel1 = new ToolStripStatusLabel();
            label1 = new Label();
            statusStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // txtPath
            // 
            txtPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtPath.Location = new Point(222, 15);
            txtPath.Margin = new Padding(4);
            txtPath.Name = "txtPath";
            txtPath.Size = new Size(715, 31);
            txtPath.TabIndex = 2;
            toolTip1.SetToolTip(txtPath, "Path of directory to compact");
            // 
            // lblDir
            // 
            lblDir.AutoSize = true;
            lblDir.Location = new Point(19, 20);
            lblDir.Margin = new Padding(4, 0, 4, 0);
            lblDir.Name = "lblDir";
            lblDir.Size = new Size(188, 25);
            lblDir.TabIndex = 1;
            lblDir.Text = "Directory To Compact:";
            // 
            // btnGetDir
            // 
            btnGetDir.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnGetDir.Location = new Point(946, 12);
            btnGetDir.Margin = new Padding(4);
            btnGetDir.Name = "btnGetDir";
            btnGetDir.Size = new Size(39, 36);
            btnGetDir.TabIndex = 3;
            btnGetDir.Text = "...";
            btnGetDir.UseVisualStyleBackColor = true;
            btnGetDir.Click += btnGetDir_Click;
            // 
            // lblExtensionsAccepted
            // 
            lblExtensionsAccepted.AutoSize = true;
            lblExtensionsAccepted.Location = new Point(19, 61);
            lblExtensionsAccepted.Margin = new Padding(4, 0, 4, 0);
            lblExtensionsAccepted.Name = "lblExtensionsAccepted";
            lblExtensionsAccepted.Size = new Size(163, 25);
            lblExtensionsAccepted.TabIndex = 4;
            lblExtensionsAccepted.Text = "Extensions Loaded:";
            // 
            // txtExtensionsAccepted
            // 
            txtExtensionsAccepted.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtExtensionsAccepted.Location = new Point(222, 56);
            txtExtensionsAccepted.Margin = new Padding(4);
            txtExtensionsAccepted.Name = "txtExtensionsAccepted";
            txtExtensionsAccepted.Size = new Size(715, 31);
            txtExtensionsAccepted.TabIndex = 5;
            txtExtensionsAccepted.Text = ".cs;.vb;.razor;.js;.css;.json";
            toolTip1.SetToolTip(txtExtensionsAccepted, "Type extension with dot like '.cs' separated by semicolon");
            // 
            // lblExclusions
            // 
            lblExclusions.AutoSize = true;
            lblExclusions.Location = new Point(19, 102);
            lblExclusions.Margin = new Padding(4, 0, 4, 0);
            lblExclusions.Name = "lblExclusions";
            lblExclusions.Size = new Size(164, 25);
            lblExclusions.TabIndex = 6;
            lblExclusions.Text = "Exclude Directories:";
            // 
            // txtExcludeDirectories
            // 
            txtExcludeDirectories.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtExcludeDirectories.Location = new Point(222, 98);
            txtExcludeDirectories.Margin = new Padding(4);
            txtExcludeDirectories.Name = "txtExcludeDirectories";
            txtExcludeDirectories.Size = new Size(715, 31);
            txtExcludeDirectories.TabIndex = 7;
            txtExcludeDirectories.Text = "bin;obj;.git;Properties;.config;tinymce;bootstrap";
            toolTip1.SetToolTip(txtExcludeDirectories, "type name of directory to exclude separated by semicolon");
            // 
            // btnGetList
            // 
            btnGetList.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnGetList.Location = new Point(819, 187);
            btnGetList.Margin = new Padding(4);
            btnGetList.Name = "btnGetList";
            btnGetList.Size = new Size(118, 36);
            btnGetList.TabIndex = 10;
            btnGetList.Text = "Get List";
            btnGetList.UseVisualStyleBackColor = true;
            btnGetList.Click += btnGetList_Click;
            // 
            // listFiles
            // 
            listFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listFiles.CheckBoxes = true;
            listFiles.Columns.AddRange(new ColumnHeader[] { colFile });
            listFiles.FullRowSelect = true;
            listFiles.GridLines = true;
            listFiles.HideSelection = true;
            listFiles.Location = new Point(26, 231);
            listFiles.Margin = new Padding(4);
            listFiles.MultiSelect = false;
            listFiles.Name = "listFiles";
            listFiles.Size = new Size(912, 237);
            listFiles.TabIndex = 11;
            listFiles.UseCompatibleStateImageBehavior = false;
            listFiles.View = View.Details;
            // 
            // colFile
            // 
            colFile.Text = "File";
            colFile.Width = 400;
            // 
            // btnCompact
            // 
            btnCompact.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCompact.Location = new Point(738, 478);
            btnCompact.Margin = new Padding(4);
            btnCompact.Name = "btnCompact";
            btnCompact.Size = new Size(201, 36);
            btnCompact.TabIndex = 12;
            btnCompact.Text = "Compact to Text File";
            btnCompact.UseVisualStyleBackColor = true;
            btnCompact.Click += btnCompact_Click;
            // 
            // txtHideWords
            // 
            txtHideWords.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtHideWords.Location = new Point(223, 137);
            txtHideWords.Margin = new Padding(4);
            txtHideWords.Name = "txtHideWords";
            txtHideWords.PasswordChar = '*';
            txtHideWords.Size = new Size(715, 31);
            txtHideWords.TabIndex = 9;
            toolTip1.SetToolTip(txtHideWords, "type words or passwords to hide in the result text file separated by 3 chars ###");
            // 
            // statusStrip1
            // 
            statusStrip1.ImageScalingSize = new Size(20, 20);
            statusStrip1.Items.AddRange(new ToolStripItem[] { toolStripStatusLabel1 });
            statusStrip1.Location = new Point(0, 540);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Padding = new Padding(1, 0, 18, 0);
            statusStrip1.Size = new Size(1000, 22);
            statusStrip1.TabIndex = 0;
            statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            toolStripStatusLabel1.Size = new Size(0, 15);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(20, 141);
            label1.Margin = new Padding(4, 0, 4, 0);
            label1.Name = "label1";
            label1.Size = new Size(140, 25);
            label1.TabIndex = 8;
            label1.Text = "Hide this words:";
            // 
            // frmMain
            // 
            AutoScaleDimensions = new SizeF(10F, 25F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1000, 562);
            Controls.Add(label1);
            Controls.Add(txtHideWords);
            Controls.Add(statusStrip1);
            Controls.Add(btnCompact);
            Controls.Add(listFiles);
            Controls.Add(btnGetList);
            Controls.Add(lblExclusions);
            Controls.Add(txtExcludeDirectories);
            Controls.Add(lblExtensionsAccepted);
            Controls.Add(txtExtensionsAccepted);
            Controls.Add(btnGetDir);
            Controls.Add(lblDir);
            Controls.Add(txtPath);
            Margin = new Padding(4);
            Name = "frmMain";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Compact for IA v1.1";
            Load += frmMain_Load;
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private TextBox txtPath;
        private Label lblDir;
        private Button btnGetDir;
        private Label lblExtensionsAccepted;
        private TextBox txtExtensionsAccepted;
        private Label lblExclusions;
        private TextBox txtExcludeDirectories;
        private Button btnGetList;
        private ListView listFiles;
        private ColumnHeader colFile;
        private Button btnCompact;
        private FolderBrowserDialog folderBrowserDialog1;
        private ToolTip toolTip1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private Label label1;
        private TextBox txtHideWords;
    }
}
