/*
 * Drives the Windows Forms frmMain from tests and points its per-process state into a fresh
 * temporary root. The constructor redirects the config folder and the working directory before any
 * form exists, so settings and output land under Root. A 50 ms WinForms timer answers dialogs; it
 * ticks inside a modal dialog's own message loop too, so a PerformClick that opens a dialog can
 * still return. Controls are looked up by name among the form's direct Controls. Dispose undoes
 * the working-directory and PATH changes and then deletes Root.
 */
using System.Reflection;

namespace CompactForIA.Tests
{
    /// <summary>
    /// Opens frmMain with AppData (XDG_CONFIG_HOME under Mono) and the current folder inside a
    /// temporary folder, and answers each modal dialog it shows: message boxes get Answer (their
    /// texts are kept in Messages), the folder dialog gets OK. PATH is restored at the end.
    /// </summary>
    sealed class FormDriver : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives each driver its own folder, so tests never share settings
        /// or output files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "cfia-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// A message box with no button of this result gets its first button clicked instead.
        /// </summary>
        public DialogResult Answer = DialogResult.Yes;
        public frmMain Form;
        private readonly Timer _dialogCloser = new Timer { Interval = 50 };
        /// <summary>
        /// Captured at construction, so tests that point PATH at stubs or at a missing folder don't
        /// leak that into later tests.
        /// </summary>
        private readonly string _path = Environment.GetEnvironmentVariable("PATH");

        public FormDriver(bool show = true)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "appdata"));
            // Compact writes ConcatenatedFiles.txt here, which is why the tests read their output
            // from Root/cwd.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Root, "cwd")).FullName;
            Directory.CreateDirectory(Project);
            _dialogCloser.Tick += AnswerDialogs;
            _dialogCloser.Start();
            // W1 passes false so the program's own entry point creates the window instead.
            if (show)
            {
                Form = new frmMain();
                Form.Show();
            }
        }

        public string Project => Path.Combine(Root, "project");

        /// <summary>
        /// The file is named after the project folder's last name; W3 expects missing.json for a
        /// folder called "missing".
        /// </summary>
        public string SettingsFile => Path.Combine(Root, "appdata", "CompactForIA", "projects", "project.json");

        public string Status => ((StatusStrip)Form.Controls["statusStrip1"]).Items["toolStripStatusLabel1"].Text;

        public ListView List => (ListView)Form.Controls["listFiles"];

        /// <summary>
        /// Item text is the file's full path, which the tests compare with the paths AddFile
        /// returns.
        /// </summary>
        public string[] Listed => List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        public string Text(string name) => Form.Controls[name].Text;

        public void Type(string name, string text) => Form.Controls[name].Text = text;

        public void Click(string name) => ((Button)Form.Controls[name]).PerformClick();

        /// <summary>Writes a file under the project folder and returns its full path.</summary>
        public string AddFile(string relativePath, string content = "")
        {
            string path = Path.Combine(Project, relativePath);
            // Creates the intermediate folders, so nested paths such as web/lib/OBJ/d.cs can be
            // written in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public string SavedSettings() => File.ReadAllText(SettingsFile);

        private void AnswerDialogs(object sender, EventArgs e)
        {
            // Copied with ToList, because clicking a button closes the dialog and changes
            // OpenForms during the loop.
            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                // The message box form keeps its text in the non-public field msgbox_text; a modal
                // form without that field is taken to be the folder dialog.
                var text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog);
                var buttons = dialog.Controls.OfType<Button>().ToList();
                if (text != null)
                {
                    Messages.Add((string)text);
                    (buttons.FirstOrDefault(b => b.DialogResult == Answer) ?? buttons.First()).PerformClick();
                }
                else
                {
                    buttons.First(b => b.Text == "OK").PerformClick();
                }
            }
        }

        public void Dispose()
        {
            // Stopped first so that no tick tries to answer a dialog while the form closes and
            // saves.
            _dialogCloser.Stop();
            Form?.Close();
            // Moved out of Root so the process's own working directory doesn't block the recursive
            // delete below.
            Environment.CurrentDirectory = Path.GetTempPath();
            Environment.SetEnvironmentVariable("PATH", _path);
            Directory.Delete(Root, true);
        }
    }
}
