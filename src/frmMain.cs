/*
 * A Windows Forms tool walks a chosen folder, lists the files whose extensions are accepted while
 * skipping directories by name, and joins the ticked files into one text file with chosen words
 * removed. Settings for each folder are kept as JSON under the user's application data. Every edit
 * of the filter boxes, every tick change and closing the form rewrites that JSON. A new existing
 * path reloads the settings and rebuilds the list. All of these paths share _projectSettings, so
 * it must be loaded before any save, and frmMain_Load makes sure it is.
 */
using System.IO;
using System.Text;
using System.Text.Json;

/// <summary>
/// One folder's settings as stored in JSON. Files maps a full file path to whether its box was
/// ticked, and the string defaults keep a fresh instance free of nulls.
/// </summary>
public class ProjectSettings
{
    public string ProjectPath { get; set; } = string.Empty;
    public string AcceptedExtensions { get; set; } = string.Empty;
    public string ExcludedDirs { get; set; } = string.Empty;
    public string HideWords { get; set; } = string.Empty;
    public Dictionary<string, bool> Files { get; set; } = new Dictionary<string, bool>();
}

namespace CompactForIA
{
    public partial class frmMain : Form
    {
        private List<string> _filteredFiles;
        private List<string> _extensionAccepted;
        private HashSet<string> _excludedDirectories;
        /// <summary>
        /// Settings of the folder in txtPath. It is null until LoadProjectSettings runs, and every
        /// save and tick event dereferences it.
        /// </summary>
        private ProjectSettings _projectSettings;
        /// <summary>
        /// Only the last segment of txtPath names the file, so C:\a\App and D:\b\App both map to
        /// projects\App.json and share one settings file.
        /// </summary>
        private string GetProjectSettingsPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "CompactForIA",
                "projects",
                Path.GetFileName(txtPath.Text) + ".json"
            );
        }

        public frmMain()
        {
            InitializeComponent();
            // Only the base folder is made here; SaveProjectSettings creates the projects
            // subfolder when it first writes.
            Directory.CreateDirectory(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "CompactForIA"
                ));

            // Gestionnaires d'évènements
            txtPath.TextChanged += TxtPath_TextChanged;
            txtExtensionsAccepted.TextChanged += TxtExtensionsAccepted_TextChanged;
            txtExcludeDirectories.TextChanged += TxtExcludeDirectories_TextChanged;
            txtHideWords.TextChanged += txtHideWords_TextChanged;
            this.FormClosing += FrmMain_FormClosing;
            // The item text is the full file path, so the state is keyed the same way Get List
            // looks it up, and the whole settings file is rewritten on each change.
            listFiles.ItemChecked += (s, ev) =>
            {
                _projectSettings.Files[ev.Item.Text] = ev.Item.Checked;
                SaveProjectSettings();
            };
        }

        /// <summary>
        /// Starts from the saved file if there is one, or from new settings that hold only the
        /// path, then copies the values into the boxes.
        /// </summary>
        private void LoadProjectSettings()
        {
            string jsonPath = GetProjectSettingsPath();

            if (System.IO.File.Exists(jsonPath))
            {
                string json = System.IO.File.ReadAllText(jsonPath);
                // Deserialize returns null for a JSON "null" document, so fall back to empty
                // settings; a corrupt file falls back to them too.
                try
                {
                    _projectSettings = JsonSerializer.Deserialize<ProjectSettings>(json) ?? new ProjectSettings();
                }
                catch (JsonException)
                {
                    _projectSettings = new ProjectSettings();
                }
            }
            else
            {
                _projectSettings = new ProjectSettings
                {
                    ProjectPath = txtPath.Text
                };
            }

            // Each assignment below saves the boxes into _projectSettings, so the loaded values are
            // read first.
            string excludedDirs = _projectSettings.ExcludedDirs, hideWords = _projectSettings.HideWords;

            // An empty saved value keeps what the box already shows, whereas the hide words below
            // are always overwritten, so an empty saved value clears that box.
            if (!string.IsNullOrEmpty(_projectSettings.AcceptedExtensions))
            {
                txtExtensionsAccepted.Text = _projectSettings.AcceptedExtensions;
            }

            if (!string.IsNullOrEmpty(excludedDirs))
            {
                txtExcludeDirectories.Text = excludedDirs;
            }

            txtHideWords.Text = hideWords;
        }

        /// <summary>
        /// All four boxes are copied in before writing, so the file reflects the current boxes plus
        /// the Files map, and it replaces the previous file whole.
        /// </summary>
        private void SaveProjectSettings()
        {
            _projectSettings.ProjectPath = this.txtPath.Text;
            _projectSettings.AcceptedExtensions = this.txtExtensionsAccepted.Text;
            _projectSettings.ExcludedDirs = this.txtExcludeDirectories.Text;
            _projectSettings.HideWords = this.txtHideWords.Text;

            string jsonPath = GetProjectSettingsPath();
            // The projects folder is created on the first save; on later saves this call does
            // nothing.
            Directory.CreateDirectory(Path.GetDirectoryName(jsonPath));

            string json = JsonSerializer.Serialize(_projectSettings, new JsonSerializerOptions { WriteIndented = true });
            System.IO.File.WriteAllText(jsonPath, json);
        }

        private void btnGetDir_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.SelectedPath = Environment.CurrentDirectory;
            if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
            {
                // Setting the path fires TxtPath_TextChanged, which loads that folder's settings
                // and rebuilds the list.
                txtPath.Text = folderBrowserDialog1.SelectedPath;
            }

            // Enter then triggers Get List, even when the dialog was cancelled.
            AcceptButton = btnGetList;
        }

        private void btnGetList_Click(object sender, EventArgs e)
        {
            string selectedPath = txtPath.Text;

            if (!Directory.Exists(selectedPath))
            {
                MessageBox.Show("This folder does not exist!");
                return;
            }

            // Entries are lower-cased and given a leading dot, so "CS;.Js" becomes ".cs" and
            // ".js". Empty segments such as those from ";;" are dropped.
            var extensionAccepted = txtExtensionsAccepted.Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                                             .Select(ext => ext.StartsWith(".") ? ext.ToLower() : "." + ext.ToLower())
                                             .ToList();

            // Matched against a directory's own name, not its path, so "bin" skips every folder
            // named bin at any depth.
            var excludedDirectories = new HashSet<string>(
                txtExcludeDirectories.Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                                          .Select(d => d.ToLower()));

            var filteredFiles = new List<string>();
            bool traversed = false;

            // If the walk throws, the files gathered before the failure stay in filteredFiles and
            // are still listed below.
            try
            {
                TraverseDirectory(selectedPath, extensionAccepted, excludedDirectories, filteredFiles);
                traversed = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show("Access denied to some directories: " + ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during directory traversal: " + ex.Message);
            }

            Cursor.Current = Cursors.WaitCursor;

            this.listFiles.Items.Clear();

            listFiles.BeginUpdate();
            foreach (var path in filteredFiles)
            {
                // A path with no saved state starts ticked, so a file newly added to the folder
                // shows up checked.
                bool isChecked = _projectSettings.Files.TryGetValue(path, out var savedState) ? savedState : true;

                var item = new ListViewItem(path)
                {
                    Checked = isChecked
                };

                listFiles.Items.Add(item);
            }

            var existingFilePaths = new HashSet<string>(filteredFiles);

            // Drops saved states for paths no longer found, once the whole tree was walked: after a
            // partial walk, files not reached keep theirs. ToList copies the keys so the
            // dictionary can be changed inside the loop.
            foreach (var path in _projectSettings.Files.Keys.Where(path => traversed && !existingFilePaths.Contains(path)).ToList())
            {
                _projectSettings.Files.Remove(path);
            }

            // Sizes the single column to the longest path before the redraw resumes.
            listFiles.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);
            listFiles.EndUpdate();
            
            Cursor.Current = Cursors.Default;

            toolStripStatusLabel1.Text = $"found: {filteredFiles.Count} files";
        }

        /// <summary>
        /// Depth-first recursion. The folder's own name is checked against the exclusions before
        /// anything is listed, so a root whose name is excluded yields nothing. Each folder's
        /// matching files are added before its subfolders are visited.
        /// </summary>
        private void TraverseDirectory(string currentPath, List<string> extensionAccepted, HashSet<string> excludedDirectories, List<string> filteredFiles)
        {
            string dirName = Path.GetFileName(currentPath);

            if (excludedDirectories.Contains(dirName?.ToLower()))
            {
                return;
            }

            foreach (var file in Directory.EnumerateFiles(currentPath))
            {
                // A file with no extension gives an empty string, which never matches, since every
                // accepted entry starts with a dot.
                string ext = Path.GetExtension(file).ToLower();
                if (extensionAccepted.Contains(ext))
                {
                    filteredFiles.Add(file);
                }
            }

            foreach (var subDir in Directory.EnumerateDirectories(currentPath))
            {
                TraverseDirectory(subDir, extensionAccepted, excludedDirectories, filteredFiles);
            }
        }

        /// <summary>
        /// Writes the ticked items in list order to ConcatenatedFiles.txt in the current directory,
        /// overwriting any earlier file. Each file gets a header line, its content and a blank
        /// line.
        /// </summary>
        private void btnCompact_Click(object sender, EventArgs e)
        {
            // Chemin du fichier texte de concaténation
            string outputFile = Path.Combine(Environment.CurrentDirectory, "ConcatenatedFiles.txt");

            try
            {
                var utf8NoBom = new UTF8Encoding(false); // Consistent UTF8 encoding without BOM
                using (StreamWriter writer = new StreamWriter(outputFile, false, utf8NoBom))
                {
                    foreach (ListViewItem item in this.listFiles.Items)
                    {
                        if (item.Checked) // Only process checked files
                        {
                            try
                            {
                                // The header is written before reading, so an unreadable file
                                // still leaves its header, followed by the error.
                                writer.WriteLine("// File: " + item.Text);
                                string content = File.ReadAllText(item.Text, Encoding.UTF8);
                                // The box is split on "###", so "secret###key1" removes both
                                // strings wherever they occur, with a case-sensitive match that
                                // also hits inside longer words.
                                string[] hideWords = this.txtHideWords.Text.Split(new string[] { "###" }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var hideWord in hideWords)
                                {
                                    content = content.Replace(hideWord, "");
                                }
                                writer.WriteLine(content);
                                writer.WriteLine();
                            }
                            catch (Exception ex)
                            {
                                // File access error handling
                                writer.WriteLine("[Error reading file: " + ex.Message + "]");
                                // A failing file is noted in the output and the loop goes on with
                                // the next one.
                                writer.WriteLine();
                            }
                        }
                    }
                }
                // Ask user if they want to open the folder with the file
                if (MessageBox.Show(this, "The text file was generated. Do you want to open its folder?",
                    "File created", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    try
                    {
                        // Opens the folder with the generated file selected.
                        System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + outputFile + "\"");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Cannot open File Explorer: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Also catches failing to create the output file, in which case no file entry is
                // written.
                MessageBox.Show("Error during file writing: " + ex.Message);
            }
        }

        /// <summary>
        /// A new path reloads that project's settings, then rebuilds the list. A path that is not an
        /// existing folder, such as one still being typed, is left alone: Get List reports it.
        /// </summary>
        private void TxtPath_TextChanged(object sender, EventArgs e)
        {
            // Every keystroke fires this handler, so typing a path reloads and lists only once the
            // text names an existing folder.
            if (!Directory.Exists(txtPath.Text))
            {
                return;
            }

            LoadProjectSettings();
            btnGetList.PerformClick();
        }

        private void TxtExtensionsAccepted_TextChanged(object sender, EventArgs e)
        {
            // Each keystroke rewrites the settings file.
            SaveProjectSettings();
        }

        private void TxtExcludeDirectories_TextChanged(object sender, EventArgs e)
        {
            SaveProjectSettings();
        }

        private void txtHideWords_TextChanged(object sender, EventArgs e)
        {
            SaveProjectSettings();
        }

        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saves the boxes one last time as the form closes.
            SaveProjectSettings();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // The handler is detached so the placeholder text neither loads settings nor triggers
            // Get List.
            txtPath.TextChanged -= TxtPath_TextChanged;
            txtPath.Text = "chemin par défaut ou vide";
            txtPath.TextChanged += TxtPath_TextChanged;

            // Called directly so _projectSettings exists before any tick or text change saves.
            // Since the placeholder is not a folder, the settings file name is derived from that
            // text.
            LoadProjectSettings();
        }
    }
}
