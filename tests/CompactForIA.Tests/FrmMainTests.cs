/*
 * Runs the Windows Forms program end to end through FormDriver, one test per job. Parallel runs
 * are turned off for the assembly because every driver changes state shared by the whole process:
 * environment variables, the working directory and Application.OpenForms. Each test gets a new
 * temporary root, so settings never carry over between tests. A stub folder is put at the front of
 * PATH where a test lets the open-folder step launch a file explorer.
 */
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CompactForIA.Tests
{
    /// <summary>One test per job W1–W8 of the Windows Forms program, through frmMain.</summary>
    public class FrmMainTests
    {
        /// <summary>
        /// Resolved from the test binaries' folder rather than the working directory, which every
        /// driver changes.
        /// </summary>
        private static readonly string Stubs = Path.GetFullPath(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs"));

        [Fact]
        public void W1_StartShowsTheWindowWithItsDefaults()
        {
            // No form is created here; the program's entry point below opens it.
            using (var app = new FormDriver(show: false))
            {
                string[] shown = null;
                EventHandler idle = null;
                // Removes itself on the first Idle so it runs once, reads the boxes of the window
                // the program opened, and closes it. Closing the window is expected to end the
                // program's message loop so the Invoke below returns.
                idle = (s, e) =>
                {
                    Application.Idle -= idle;
                    // Single throws if the program has opened more than one form.
                    var form = Application.OpenForms.Cast<Form>().Single();
                    shown = new[] { form.Text, form.Controls["txtExtensionsAccepted"].Text, form.Controls["txtExcludeDirectories"].Text, form.Controls["txtPath"].Text };
                    form.Close();
                };
                Application.Idle += idle;

                // Passes no argument list, which fits an entry point that takes no parameters.
                typeof(frmMain).Assembly.EntryPoint.Invoke(null, null);

                // Window title, default extensions, default excluded folders and the path box's
                // placeholder text, kept as the program shows them.
                Assert.Equal(new[] { "Compact for IA v1.1", ".cs;.vb;.razor;.js;.css;.json", "bin;obj;.git;Properties;.config;tinymce;bootstrap", "chemin par défaut ou vide" }, shown);
            }
        }

        [Fact]
        public void W2_ChosenFolderGoesIntoThePathBoxAndFillsTheList()
        {
            using (var app = new FormDriver())
            {
                string file = app.AddFile("a.cs");
                // The folder dialog is accepted unchanged with OK, so this relies on it starting
                // at the current directory.
                Environment.CurrentDirectory = app.Project;

                app.Click("btnGetDir");

                Assert.Equal(app.Project, app.Text("txtPath"));
                Assert.Equal(new[] { file }, app.Listed);
                // Once a folder is chosen, Enter is expected to run Get List.
                Assert.Same(app.Form.Controls["btnGetList"], app.Form.AcceptButton);
            }
        }

        [Fact]
        public void W3_TypedPathLoadsItsSettingsAndAMissingOneIsReported()
        {
            using (var app = new FormDriver())
            {
                string file = app.AddFile("notes.txt");
                app.AddFile("a.cs");
                Directory.CreateDirectory(Path.GetDirectoryName(app.SettingsFile));
                // With these settings only notes.txt can be listed: a.cs fails the ".txt" filter.
                File.WriteAllText(app.SettingsFile, "{\"AcceptedExtensions\":\".txt\",\"ExcludedDirs\":\"tmp\",\"HideWords\":\"secret\"}");

                app.Type("txtPath", app.Project);

                Assert.Equal(".txt", app.Text("txtExtensionsAccepted"));
                Assert.Equal("tmp", app.Text("txtExcludeDirectories"));
                Assert.Equal("secret", app.Text("txtHideWords"));
                Assert.Equal(new[] { file }, app.Listed);

                // A path being typed is not a folder yet: nothing is loaded, saved or shown.
                app.Type("txtPath", Path.Combine(app.Root, "missing"));
                // Typing a folder that doesn't exist shows no message and writes no settings file
                // for it; only Get List reports it.
                Assert.Empty(app.Messages);
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(app.SettingsFile), "missing.json")));
                app.Click("btnGetList");
                Assert.Equal("This folder does not exist!", app.Messages.Last());

                // A corrupt settings file loads as empty settings.
                File.WriteAllText(app.SettingsFile, "{\"HideWords\":");
                // notes.txt is still the only file listed, so the accepted extensions stay ".txt"
                // from before, while the hide words come back empty.
                app.Type("txtPath", app.Project);
                Assert.Equal("", app.Text("txtHideWords"));
                Assert.Equal(new[] { file }, app.Listed);
            }
        }

        [Fact]
        public void W4_GetListListsAcceptedFilesAndCountsThem()
        {
            using (var app = new FormDriver())
            {
                string file = app.AddFile("a.cs");
                // b.txt fails the default extensions and bin/c.cs falls under the default excluded
                // "bin".
                app.AddFile("b.txt");
                app.AddFile(Path.Combine("bin", "c.cs"));
                app.Type("txtPath", app.Project);

                app.Click("btnGetList");

                Assert.Equal(new[] { file }, app.Listed);
                // Newly found files start ticked.
                Assert.True(app.List.Items[0].Checked);
                Assert.Equal("found: 1 files", app.Status);
            }
        }

        [Fact]
        public void W5_TickChangeIsSavedAtOnce()
        {
            using (var app = new FormDriver())
            {
                string file = app.AddFile("a.cs");
                app.Type("txtPath", app.Project);

                app.List.Items[0].Checked = false;

                // JSON escapes backslashes, so on Windows the expected path has them doubled; the
                // ": " spacing matches the saved layout.
                Assert.Contains($"\"{file.Replace("\\", "\\\\")}\": false", app.SavedSettings());
            }
        }

        [Fact]
        public void W6_EachBoxIsSavedWhenItChanges()
        {
            using (var app = new FormDriver())
            {
                app.Type("txtPath", app.Project);

                // There is no save button: each change rewrites the settings file at once, checked
                // after every box.
                app.Type("txtExtensionsAccepted", ".md");
                Assert.Contains("\"AcceptedExtensions\": \".md\"", app.SavedSettings());
                app.Type("txtExcludeDirectories", "docs");
                Assert.Contains("\"ExcludedDirs\": \"docs\"", app.SavedSettings());
                app.Type("txtHideWords", "key");
                Assert.Contains("\"HideWords\": \"key\"", app.SavedSettings());
            }
        }

        [Fact]
        public void W7_CompactWritesTickedFilesWithoutHideWordsAndShowsTheFile()
        {
            using (var app = new FormDriver())
            {
                // Stubs go first, so the file explorer launched after the default Yes answer is
                // found there before any real one.
                Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
                string a = app.AddFile("a.cs", "user=bob password=hunter2");
                app.AddFile("b.cs", "skipped");
                app.Type("txtPath", app.Project);
                // "###" separates the hide words, so "bob" and "hunter2" are each removed as
                // separate words.
                app.Type("txtHideWords", "bob###hunter2");
                // Unticks b.cs, the second row, so only a.cs reaches the output.
                app.List.Items[1].Checked = false;

                app.Click("btnCompact");

                string output = Path.Combine(app.Root, "cwd", "ConcatenatedFiles.txt");
                // Each file is written as a "// File: " header line, its text with hide words
                // removed, and a blank line; CRLF is normalised first.
                Assert.Equal($"// File: {a}\nuser= password=\n\n", File.ReadAllText(output).Replace("\r\n", "\n"));
                Assert.Equal(new[] { "The text file was generated. Do you want to open its folder?" }, app.Messages);
            }
        }

        [Fact]
        public void W8_CloseSavesTheSettings()
        {
            using (var app = new FormDriver())
            {
                app.Type("txtPath", app.Project);
                // Deleted so that only the save on close can bring the file back.
                File.Delete(app.SettingsFile);

                app.Form.Close();

                Assert.Contains($"\"ProjectPath\": \"{app.Project.Replace("\\", "\\\\")}\"", app.SavedSettings());
            }
        }
    }
}
