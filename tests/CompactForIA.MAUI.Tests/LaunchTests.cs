namespace CompactForIA.MAUI.Tests;

public class LaunchTests
{
    [Fact]
    public void M1_StartShowsMainPageWithItsTitleDefaultsAndTrial()
    {
        using var app = new AppDriver();

        Assert.Equal("Compact for IA v1.0", app.Page.Title);
        Assert.StartsWith(".cs;.vb;.razor;.asp;", app.Find<Entry>("txtExtensions").Text);
        Assert.Equal("bin;obj;git;Properties;config;tinymce;bootstrap", app.Find<Entry>("txtExcludeDirectories").Text);
        Assert.Equal("Free Trial - 14 days remaining", app.Find<Label>("lblLicenseStatus").Text);
    }

    [Fact]
    public void TrialLineSaysExpiredAfterTheTrialEnds()
    {
        using var app = new AppDriver();
        // Fifteen days back is one day past the 14-day trial shown at first launch.
        File.WriteAllText(Path.Combine(app.AppDataDirectory, "CompactForIA.trial"), DateTime.UtcNow.AddDays(-15).ToString("o"));

        // Starts again so that the back-dated trial file is read.
        app.Start();

        Assert.Equal("Trial Expired", app.Find<Label>("lblLicenseStatus").Text);
    }
}
