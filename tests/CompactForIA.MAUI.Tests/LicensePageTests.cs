using CompactForIA.MAUI.Services.Licensing.Platforms;
using UIKit;

namespace CompactForIA.MAUI.Tests;

/// <summary>Jobs M8–M12: Manage Subscription and the licence page.</summary>
public class LicensePageTests
{
    /// <summary>
    /// Every licence test begins on the modal page that Manage Subscription opens.
    /// </summary>
    private static Page OpenLicensePage(AppDriver app)
    {
        app.Click("btnManageLicense");
        return app.ModalPage;
    }

    [Fact]
    public void M8_ManageSubscriptionShowsTheLicensePage()
    {
        using var app = new AppDriver();

        var page = OpenLicensePage(app);

        Assert.IsType<LicensePage>(page);
        Assert.Equal("⚠️ Sin licenciar", app.Find<Label>("lblLicenseStatus", page).Text);
        Assert.Equal("Sin licencia activa", app.Find<Label>("lblExpirationDate", page).Text);
        // The shown id must equal what MacDeviceIdentifier computes on this machine.
        Assert.Equal(new MacDeviceIdentifier().GetDeviceId(), app.Find<Label>("lblDeviceId", page).Text);
    }

    [Fact]
    public void M9_CopyPutsTheDeviceIdOnTheClipboard()
    {
        using var app = new AppDriver();
        var page = OpenLicensePage(app);

        app.Click("btnCopyDeviceId", page);

        // The confirmation alert marks the end of the copy, so the clipboard is read only after it
        // appears.
        AppDriver.WaitFor(() => app.Output.Contains("[Device ID copiado]"));
        Assert.Equal(app.Find<Label>("lblDeviceId", page).Text, UIPasteboard.General.String);
    }

    [Fact]
    public void M10_ActivateAsksForAKeyAndShowsTheRefusal()
    {
        using var app = new AppDriver();
        var page = OpenLicensePage(app);
        var message = app.Find<Label>("lblActivationMessage", page);

        // An empty key is refused straight away, so this check needs no wait.
        app.Click("btnActivate", page);
        Assert.Equal("❌ Por favor ingresa una licencia", message.Text);
        app.Find<Entry>("txtLicenseKey", page).Text = "abcde-12345";
        app.Click("btnActivate", page);

        // A real key is checked asynchronously. Waiting for the text to change keeps the empty-key
        // message from being read as the result.
        AppDriver.WaitFor(() => message.Text != "❌ Por favor ingresa una licencia");
        Assert.True(message.IsVisible);
        Assert.StartsWith("❌ No se pudo activar la licencia", message.Text);
        // A refused key leaves the page unlicensed.
        Assert.Equal("⚠️ Sin licenciar", app.Find<Label>("lblLicenseStatus", page).Text);
    }

    [Fact]
    public void M11_PurchaseOpensTheMailApp()
    {
        using var app = new AppDriver();
        var page = OpenLicensePage(app);

        // This button is found by its caption, not by a name.
        page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Comprar licença").SendClicked();

        AppDriver.WaitFor(() => app.Output.Contains("Launcher: mailto:ventas@licencias.example"));
    }

    [Fact]
    public void M12_ContinueWithoutALicenceAlertsAndStays()
    {
        using var app = new AppDriver();
        var page = OpenLicensePage(app);

        app.Click("btnContinue", page);

        AppDriver.WaitFor(() => app.Output.Contains("[Licencia Requerida]"));
        Assert.Contains($"Device ID: {app.Find<Label>("lblDeviceId", page).Text}", app.Output);
        // The same modal page still on top shows that Continue did not close it.
        Assert.Same(page, app.ModalPage);
    }
}
