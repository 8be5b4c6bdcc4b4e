/*
 * Shows the license state, the device identifier and any saved key, and lets the user activate a
 * key, open a purchase link or go on to the main page. The constructor sets the thread culture and
 * builds a resource manager before the XAML loads, then calls LoadLicenseInfo. That method reads
 * the license from the service, fills the labels and decides which buttons are enabled. Activation
 * calls the service and then reruns LoadLicenseInfo, so the screen shows the new state.
 */
using Licensing.Services;
using System;
using System.Globalization;
using System.Resources;
using CompactForIA.MAUI.Services;
using CompactForIA.MAUI.Resources;

namespace CompactForIA.MAUI;

public partial class LicensePage : ContentPage
{
    private readonly LicenseService _licenseService;
    private ResourceManager? _resourceManager;
    private CultureInfo? _currentCulture;

    public LicensePage(LicenseService licenseService)
    {
        // Garante que o CultureInfo usa ponto como decimal
        _currentCulture = CultureInfo.InvariantCulture;
        // Setting both cultures to invariant makes formatting on this thread use a dot as the
        // decimal separator.
        System.Threading.Thread.CurrentThread.CurrentCulture = _currentCulture;
        System.Threading.Thread.CurrentThread.CurrentUICulture = _currentCulture;
        
        // Inicializa o ResourceManager antes do InitializeComponent
        var resourceType = typeof(AppResources);
        // This is created before InitializeComponent so that it already exists when the page
        // loads.
        _resourceManager = new ResourceManager(resourceType.FullName!, resourceType.Assembly);
        
        InitializeComponent();
        _licenseService = licenseService;
        LoadLicenseInfo();
    }

    private void LoadLicenseInfo()
    {
        var status = _licenseService.GetCurrentLicense();
        lblDeviceId.Text = _licenseService.DeviceId;
        
        // Carregar chave salva
        var savedKey = Preferences.Get("License_SavedKey", null);
        if (!string.IsNullOrEmpty(savedKey))
        {
            txtLicenseKey.Text = savedKey;
        }

        // An invalid license disables Continue, so the user cannot leave this page without
        // activating.
        if (status.Type == Licensing.Services.LicenseType.Invalid)
        {
            lblLicenseStatus.Text = AppResources.MSG_PURCHASE_NEW;
            // Passing the invariant culture returns the neutral resource text; if that key is
            // missing, the Portuguese literal is shown instead.
            lblExpirationDate.Text = _resourceManager?.GetString("MSG_NO_LICENSE_ACTIVE", _currentCulture) ?? "Licença não ativada";
            btnContinue.IsEnabled = false;
        }
        else if (status.Type == Licensing.Services.LicenseType.Trial)
        {
            if (!status.IsValid)
            {
                lblLicenseStatus.Text = AppResources.MSG_TRIAL_EXPIRED;
                lblExpirationDate.Text = $"{AppResources.MSG_TRIAL_ENDED_ON} {status.ExpirationDate:dd/MM/yyyy}";
                btnContinue.IsEnabled = false;
            }
            else
            {
                // Both dates are cut to midnight, so the result is whole days: an expiry on the
                // 10th seen on the 7th gives 3. An expiry today, or no expiry date at all, gives
                // 0, which Math.Max raises to 1.
                int daysRemaining = Math.Max(1, (int)Math.Ceiling(((status.ExpirationDate ?? DateTime.UtcNow).Date - DateTime.UtcNow.Date).TotalDays));
                lblLicenseStatus.Text = AppResources.MSG_TRIAL_ACTIVE;
                lblExpirationDate.Text = $"{AppResources.MSG_TRIAL_TIME_REMAINING} {daysRemaining} {AppResources.MSG_DAYS}";
                btnContinue.IsEnabled = true;
            }
        }
        else
        {
            lblLicenseStatus.Text = AppResources.MSG_LICENSE_ACTIVE;
            lblExpirationDate.Text = $"Válida até: {status.ExpirationDate:dd/MM/yyyy}";
            btnContinue.IsEnabled = true;
            btnActivate.IsEnabled = false;
        }
    }

    private void OnCopyDeviceIdClicked(object sender, EventArgs e)
    {
        Clipboard.SetTextAsync(_licenseService.DeviceId);
        DisplayAlert(AppResources.IA_APP_NAME, AppResources.MSG_DEVICE_ID_COPIED, "OK");
    }

    private async void OnActivateClicked(object sender, EventArgs e)
    {
        string licenseKey = txtLicenseKey.Text;
        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            lblActivationMessage.Text = AppResources.MSG_ENTER_LICENSE;
            lblActivationMessage.TextColor = Colors.Red;
            lblActivationMessage.IsVisible = true;
            return;
        }

        btnActivate.IsEnabled = false;
        lblActivationMessage.Text = "Ativando...";
        lblActivationMessage.TextColor = Colors.Blue;
        lblActivationMessage.IsVisible = true;

        // Yields to the dispatcher so the "Ativando..." text can be drawn before the synchronous
        // activation call runs.
        await Task.Yield();

        // A key typed in grouped form such as "ABCD-EFGH" is sent as "ABCDEFGH".
        string licenseKeyWithoutDashes = licenseKey.Replace("-", "");
        var result = _licenseService.ActivateLicense(licenseKeyWithoutDashes);

        if (result.IsValid)
            lblActivationMessage.Text = AppResources.MSG_LICENSE_ACTIVATED;
        else
            lblActivationMessage.Text = $"{AppResources.MSG_INVALID_LICENSE} {result.ErrorMessage}";
        
        lblActivationMessage.TextColor = result.IsValid ? Colors.Green : Colors.Red;
        btnActivate.IsEnabled = true;
        // Reloading refreshes the labels; for a non-trial license it turns Activate off again
        // after the line above turned it on.
        LoadLicenseInfo();
    }

    private async void OnPurchaseClicked(object sender, EventArgs e)
    {
        try 
        {
            // Any exception from opening the link is swallowed, so a failure leaves the page as it
            // was.
            await Launcher.OpenAsync(new Uri("https://vendor.example/help/licenca.php"));
        } 
        catch 
        {
            // Ignore
        }
    }

    private async void OnContinueClicked(object sender, EventArgs e)
    {
        // The absolute route replaces the navigation stack instead of pushing the main page on top
        // of this one.
        await Shell.Current.GoToAsync("//mainPage");
    }
}
