/*
 * Checks the rules behind Get List and Compact in the Windows Forms program through FormDriver.
 * These are extension and exclusion filtering, restoring saved tick states, the order in which
 * hide words are removed, and the message shown when the file explorer cannot be started.
 */
namespace CompactForIA.Tests
{
    /// <summary>The rules that Get List and Compact rest on.</summary>
    public class RulesTests
    {
        [Fact]
        public void GetListNormalisesExtensionsAndSkipsExcludedNamesAtAnyDepth()
        {
            using (var app = new FormDriver())
            {
                string cs = app.AddFile("a.cs");
                string js = app.AddFile(Path.Combine("web", "b.JS"));
                app.AddFile("c.json");
                app.AddFile(Path.Combine("web", "lib", "OBJ", "d.cs"));
                app.Type("txtExtensionsAccepted", "CS;.Js");
                app.Type("txtExcludeDirectories", "obj");

                app.Type("txtPath", app.Project);

                // Sorted so the list's own order doesn't matter.
                Assert.Equal(new[] { cs, js }, app.Listed.OrderBy(p => p).ToArray());
            }
        }

        [Fact]
        public void GetListRestoresSavedStatesAndDropsStaleOnes()
        {
            using (var app = new FormDriver())
            {
                string unticked = app.AddFile("a.cs");
                string added = app.AddFile("b.cs");
                string stale = Path.Combine(app.Project, "gone.cs");
                Directory.CreateDirectory(Path.GetDirectoryName(app.SettingsFile));
                // gone.cs does not exist; its saved entry should be dropped when the settings are
                // next written.
                File.WriteAllText(app.SettingsFile, $"{{\"Files\":{{\"{unticked}\":false,\"{stale}\":true}}}}");

                app.Type("txtPath", app.Project);
                // Read before Close, which saves the settings that the last check inspects.
                var states = app.List.Items.Cast<ListViewItem>().ToDictionary(i => i.Text, i => i.Checked);
                app.Form.Close();

                Assert.False(states[unticked]);
                Assert.True(states[added]);
                Assert.DoesNotContain("gone.cs", app.SavedSettings());
            }
        }

        [Fact]
        public void HideWordsAreRemovedCaseSensitivelyInTheOrderTyped()
        {
            using (var app = new FormDriver())
            {
                string file = app.AddFile("a.cs", "abcd ab AB");
                app.Type("txtPath", app.Project);
                // "abc" goes first and turns "abcd" into "d", then "ab" removes the lone "ab", and
                // "AB" stays because case counts. In the reverse order, "ab" would leave "cd" and
                // the result would be "cd  AB".
                app.Type("txtHideWords", "abc###ab");
                // No means no file explorer is launched after the compact.
                app.Answer = DialogResult.No;

                app.Click("btnCompact");

                Assert.Equal($"// File: {file}\nd  AB\n\n", File.ReadAllText(Path.Combine(app.Root, "cwd", "ConcatenatedFiles.txt")).Replace("\r\n", "\n"));
            }
        }

        [Fact]
        public void CompactReportsWhenExplorerCannotBeStarted()
        {
            using (var app = new FormDriver())
            {
                // Nothing can be found on this PATH, so the launch after the default Yes answer
                // fails.
                Environment.SetEnvironmentVariable("PATH", "/nonexistent");
                app.AddFile("a.cs");
                app.Type("txtPath", app.Project);

                app.Click("btnCompact");

                // Last, because the yes/no question is recorded before the error message.
                Assert.StartsWith("Cannot open File Explorer: ", app.Messages.Last());
            }
        }
    }
}
