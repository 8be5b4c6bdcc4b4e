namespace CompactForIA.MAUI.Tests;

/// <summary>Jobs M2–M7 on the main page.</summary>
public class MainPageTests
{
    [Fact]
    public void M2_BrowsePutsThePickedFolderInThePathBoxAndCancelChangesNothing()
    {
        using var app = new AppDriver();
        // Queues two picker answers: the project, then an empty answer, which is taken as Cancel.
        app.Answer(app.Project, "");

        app.Click("btnBrowse");
        AppDriver.WaitFor(() => app.Find<Entry>("txtPath").Text == app.Project);
        app.Click("btnBrowse");

        // Splitting on the picker's log line gives one more piece than there are lines, so 3 means
        // the picker opened twice.
        AppDriver.WaitFor(() => app.Output.Split("Choose public.folder").Length == 3);
        Assert.Equal(app.Project, app.Find<Entry>("txtPath").Text);
    }

    [Fact]
    public void M3_PathChangeLoadsTheProjectSettingsAndRebuildsTheList()
    {
        using var app = new AppDriver();
        var notes = app.AddFile("notes.txt");
        app.AddFile("a.cs");
        Directory.CreateDirectory(Path.GetDirectoryName(app.SettingsFile)!);
        File.WriteAllText(app.SettingsFile, """{"AcceptedExtensions":".txt","ExcludedDirs":"tmp","HideWords":"secret","CaseSensitive":true,"UseRegex":false}""");

        app.Type("txtPath", app.Project);

        Assert.Equal(".txt", app.Find<Entry>("txtExtensions").Text);
        Assert.Equal("tmp", app.Find<Entry>("txtExcludeDirectories").Text);
        Assert.Equal("secret", app.Find<Editor>("txtHideWords").Text);
        Assert.True(app.Find<CheckBox>("chkCaseSensitive").IsChecked);
        Assert.False(app.Find<CheckBox>("chkUseRegex").IsChecked);
        // Only notes.txt is listed, because the loaded extensions are ".txt".
        Assert.Equal(new[] { notes }, app.Rows().Select(AppDriver.PathOf));

        // A corrupt settings file loads as fresh settings.
        File.WriteAllText(app.SettingsFile, """{"HideWords":""");
        // Moving to another folder and back makes the settings file be read again.
        app.Type("txtPath", app.Home);
        app.Type("txtPath", app.Project);
        Assert.Equal("", app.Find<Editor>("txtHideWords").Text);
        Assert.Equal(new[] { notes }, app.Rows().Select(AppDriver.PathOf));
    }

    [Fact]
    public void M4_GetListAlertsOnAMissingPathAndListsAcceptedFiles()
    {
        using var app = new AppDriver();
        var file = app.AddFile("a.cs");
        app.AddFile("a.exe");

        app.Click("btnGetList");
        // With no path typed, Get List alerts instead of scanning.
        AppDriver.WaitFor(() => app.Output.Contains("[Error] Please select a directory first"));
        // A path being typed is not a folder yet: Get List reports it, typing doesn't.
        app.Type("txtPath", Path.Combine(app.Home, "missing"));
        Assert.DoesNotContain("[Error] This folder does not exist!", app.Output);
        app.Click("btnGetList");
        AppDriver.WaitFor(() => app.Output.Contains("[Error] This folder does not exist!"));
        app.Type("txtPath", app.Project);

        Assert.Equal(new[] { file }, app.Rows().Select(AppDriver.PathOf));
        // A file with no saved state starts ticked.
        Assert.True(app.Rows()[0].IsChecked);
        Assert.Equal("found: 1 files", app.Status);
    }

    [Fact]
    public void M5_HeaderTicksEveryRowAndEachRowIsSaved()
    {
        using var app = new AppDriver();
        var a = app.AddFile("a.cs");
        var b = app.AddFile("b.cs");
        app.Type("txtPath", app.Project);
        var rows = app.Rows();
        var header = app.Find<CheckBox>("chkCheckAll");

        // Unticking the header unticks every row, and each row change is written to the settings
        // file.
        header.IsChecked = false;
        Assert.All(rows, row => Assert.False(row.IsChecked));
        Assert.Contains($"\"{b}\": false", app.SavedSettings());

        header.IsChecked = true;
        rows.Single(row => AppDriver.PathOf(row) == a).IsChecked = false;
        // One unticked row clears the header. Ticking that row again, so that all rows are ticked,
        // sets the header again.
        Assert.False(header.IsChecked);
        Assert.Contains($"\"{a}\": false", app.SavedSettings());

        rows.Single(row => AppDriver.PathOf(row) == a).IsChecked = true;
        Assert.True(header.IsChecked);
    }

    [Fact]
    public void M6_SettingsAreSavedAndExtensionChangesRebuildTheList()
    {
        using var app = new AppDriver();
        var notes = app.AddFile("notes.md");
        app.Type("txtPath", app.Project);

        app.Type("txtExtensions", ".md");
        app.Type("txtExcludeDirectories", "docs");
        app.Type("txtHideWords", "key");
        // Both options are set explicitly, so the saved values do not depend on their defaults.
        app.Find<CheckBox>("chkCaseSensitive").IsChecked = true;
        app.Find<CheckBox>("chkUseRegex").IsChecked = false;

        Assert.Equal(new[] { notes }, app.Rows().Select(AppDriver.PathOf));
        var saved = app.SavedSettings();
        Assert.Contains("\"AcceptedExtensions\": \".md\"", saved);
        Assert.Contains("\"ExcludedDirs\": \"docs\"", saved);
        Assert.Contains("\"HideWords\": \"key\"", saved);
        Assert.Contains("\"UseRegex\": false", saved);
        Assert.Contains("\"CaseSensitive\": true", saved);

        // Scans that overlap fill the list once.
        for (var i = 0; i < 300; i++) app.AddFile($"f{i}.txt");
        // Setting Text and then typing starts a second scan while the first may still be running.
        // The list must end with 301 rows and no duplicates.
        app.Find<Entry>("txtExtensions").Text = ".txt";
        app.Type("txtExtensions", ".txt;.md");
        // The 300 new .txt files plus notes.md make 301.
        AppDriver.WaitFor(() => app.Status == "found: 301 files");
        Assert.Equal(301, app.Rows().Count);
    }

    [Fact]
    public void M7_CompactWritesTickedFilesWithoutHideWordsAndOpensTheFolder()
    {
        using var app = new AppDriver();
        // With nothing listed, Compact alerts.
        app.Click("btnCompact");
        AppDriver.WaitFor(() => app.Output.Contains("[Error] No files to compact."));
        var a = app.AddFile("a.cs", "user=bob\npin=1234");
        var b = app.AddFile("b.cs", "left out");
        app.Type("txtPath", app.Project);
        // One plain word and one regex. "pin=\d+" removes "pin=1234" entirely.
        app.Type("txtHideWords", "bob\npin=\\d+");
        app.Rows().Single(row => AppDriver.PathOf(row) == b).IsChecked = false;
        // Answers yes to opening the folder after the file is written.
        app.Answer("y");

        app.Click("btnCompact");

        AppDriver.WaitFor(() => app.Output.Contains("Finder: "));
        // "user=bob\npin=1234" becomes "user=\n", followed by the two newlines that end each
        // entry. b.cs is unticked, so it is absent.
        Assert.Equal($"// File: {a}\nuser=\n\n\n", File.ReadAllText(app.OutputFile));
        Assert.Contains($"Finder: {Path.GetDirectoryName(app.OutputFile)}", app.Output);
    }
}
