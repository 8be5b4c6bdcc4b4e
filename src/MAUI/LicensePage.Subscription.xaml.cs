/*
 * Shows the account and subscription state held by an injected SubscriptionManager and lets the
 * user log in, log out, open account web pages or go back. Each time the page appears,
 * LoadLicenseInfo chooses between the login section and the logged-in frame. When logged in, it
 * fills the labels through UpdateSubscriptionUI from the manager's Email and State. The login and
 * logout handlers change the manager's session and then rerun LoadLicenseInfo so the view follows.
 */
using Licensing.Services;

namespace CompactForIA.MAUI;

public partial class LicensePage : ContentPage
{
    private readonly SubscriptionManager _subscriptionManager;

    /// <summary>
    /// The constructor only stores the manager. The labels are filled later, in OnAppearing.
    /// </summary>
    public LicensePage(SubscriptionManager subscriptionManager)
    {
        InitializeComponent();
        _subscriptionManager = subscriptionManager;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        LoadLicenseInfo();
    }

    private void LoadLicenseInfo()
    {
        if (_subscriptionManager.IsLoggedIn)
        {
            loginSection.IsVisible = false;
            frameLoggedIn.IsVisible = true;
            UpdateSubscriptionUI();
        }
        else
        {
            loginSection.IsVisible = true;
            frameLoggedIn.IsVisible = false;
            lblLoginMessage.Text = "";
        }
    }

    /// <summary>
    /// If State is null, or is neither free nor active, lblLicenseStatus keeps whatever text it had
    /// before.
    /// </summary>
    private void UpdateSubscriptionUI()
    {
        lblConnectedUser.Text = _subscriptionManager.Email ?? "";

        var state = _subscriptionManager.State;
        if (state != null && state.IsActive)
        {
            lblSubscriptionStatus.Text = "Abonnement actif";
            // A default ExpiresAt is shown as a lifetime subscription. Any other value is
            // formatted as day/month/year.
            lblExpirationDate.Text = state.ExpiresAt != default
                ? $"Expire le {state.ExpiresAt:dd/MM/yyyy}"
                : "Abonnement à vie";
            frameSubscribeAction.IsVisible = false;
            btnContinue.IsVisible = true;
        }
        else
        {
            lblSubscriptionStatus.Text = "Pas d'abonnement";
            lblExpirationDate.Text = "";
            frameSubscribeAction.IsVisible = true;
            // With no State at all, the continue button stays hidden.
            btnContinue.IsVisible = state != null; // Visible en mode offline aussi
        }

        // Status gratuit/premium
        if (state != null && state.IsFree)
            lblLicenseStatus.Text = "Version gratuite — jusqu'à 25 fichiers";
        else if (state != null && state.IsActive)
            lblLicenseStatus.Text = "Version Premium — fichiers illimités";
    }

    private async void OnLoginClicked(object? sender, EventArgs e)
    {
        var email = entryEmail.Text?.Trim();
        var password = entryPassword.Text?.Trim();

        // Both inputs are trimmed first, so whitespace-only input counts as empty and is rejected
        // before any login call.
        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            lblLoginMessage.Text = "Veuillez saisir votre email et mot de passe";
            lblLoginMessage.TextColor = Colors.OrangeRed;
            return;
        }

        lblLoginMessage.Text = "Connexion en cours...";
        lblLoginMessage.TextColor = Colors.Gray;
        // Disabling the button keeps a second login from starting while the first one is awaited.
        btnLogin.IsEnabled = false;

        var result = await _subscriptionManager.LoginAsync(email, password);

        // The button is re-enabled once LoginAsync returns, whether the login succeeded or failed.
        btnLogin.IsEnabled = true;
        lblLoginMessage.Text = result.Message;
        lblLoginMessage.TextColor = result.Success ? Colors.Green : Colors.Red;

        if (result.Success)
        {
            // Waits half a second so the success message can be seen before LoadLicenseInfo
            // switches to the logged-in frame.
            await Task.Delay(500);
            LoadLicenseInfo();
        }
    }

    private async void OnLogoutClicked(object? sender, EventArgs e)
    {
        var confirm = await DisplayAlert(
            "Confirmation",
            "Êtes-vous sûr de vouloir vous déconnecter ?",
            "Oui", "Non");

        if (confirm)
        {
            // After logout, LoadLicenseInfo shows the login section again and clears the old
            // message.
            _subscriptionManager.Logout();
            LoadLicenseInfo();
        }
    }

    private async void OnForgotPasswordClicked(object? sender, EventArgs e)
    {
        try
        {
            // The URL is AppConfig.AppBaseUrl plus a fragment. When Application.Current exists,
            // OpenBrowser is used; otherwise the Launcher opens the URL. Any exception is reported
            // in an alert.
            string url = $"{AppConfig.AppBaseUrl}/#ForgotPassword";
            if (Application.Current != null)
                Application.Current.OpenBrowser(url);
            else
                await Launcher.Default.OpenAsync(url);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Erreur", $"Impossible d'ouvrir la page : {ex.Message}", "OK");
        }
    }

    private async void OnCreateAccountClicked(object? sender, EventArgs e)
    {
        try
        {
            string url = $"{AppConfig.AppBaseUrl}/#Register";
            if (Application.Current != null)
                Application.Current.OpenBrowser(url);
            else
                await Launcher.Default.OpenAsync(url);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Erreur", $"Impossible d'ouvrir la page : {ex.Message}", "OK");
        }
    }

    private async void OnSubscribeClicked(object? sender, EventArgs e)
    {
        try
        {
            string url = $"{AppConfig.AppBaseUrl}/#Subscribe";
            if (Application.Current != null)
                Application.Current.OpenBrowser(url);
            else
                await Launcher.Default.OpenAsync(url);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Erreur", $"Impossible d'ouvrir la page d'abonnement : {ex.Message}", "OK");
        }
    }

    private async void OnContinueClicked(object? sender, EventArgs e)
    {
        // ".." pops this page off the Shell navigation stack and returns to the previous page.
        await Shell.Current.GoToAsync("..");
    }
}
