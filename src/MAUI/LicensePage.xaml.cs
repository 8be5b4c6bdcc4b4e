using Licensing.Services;
using System;
using Microsoft.Maui.Controls;

namespace CompactForIA.MAUI;

/// <summary>
/// Página de gestión de licencias
/// </summary>
public partial class LicensePage : ContentPage
{
    private readonly LicenseService _licenseService;

    public LicensePage(LicenseService licenseService)
    {
        InitializeComponent();
        _licenseService = licenseService;
        // Runs after InitializeComponent because it writes to the labels declared in XAML.
        LoadLicenseInfo();
    }

    /// <summary>
    /// Carga la información de la licencia actual
    /// </summary>
    private void LoadLicenseInfo()
    {
        // Any failure while reading the licence leaves the page usable with error texts instead of
        // crashing the constructor.
        try
        {
            var licenseStatus = _licenseService.GetLicenseStatus();
            var deviceId = _licenseService.GetDeviceId();

            // Estado de la licencia
            lblLicenseStatus.Text = licenseStatus.Status switch
            {
                Licensing.Core.ActivationResult.Active => 
                    $"✅ Licenciado - Activa hasta {licenseStatus.ExpirationDate:dd/MM/yyyy}",
                Licensing.Core.ActivationResult.Expired => 
                    $"❌ Expirada desde {licenseStatus.ExpirationDate:dd/MM/yyyy}",
                Licensing.Core.ActivationResult.DeviceMismatch => 
                    "❌ Dispositivo no autorizado",
                Licensing.Core.ActivationResult.InvalidInput => 
                    $"❌ Licencia inválida",
                _ => "⚠️ Sin licenciar"
            };

            // Fecha de expiración
            if (licenseStatus.ExpirationDate.HasValue)
            {
                lblExpirationDate.Text = $"Válida hasta: {licenseStatus.ExpirationDate:dd/MM/yyyy}";
            }
            else
            {
                lblExpirationDate.Text = "Sin licencia activa";
            }

            // Device ID
            lblDeviceId.Text = deviceId;
        }
        catch (Exception ex)
        {
            lblLicenseStatus.Text = $"Error al cargar estado de la licencia";
            lblDeviceId.Text = "Error";
        }
    }

    /// <summary>
    /// Maneja el evento click del botón Copiar Device ID
    /// </summary>
    private async void OnCopyDeviceIdClicked(object? sender, EventArgs e)
    {
        await Clipboard.SetTextAsync(lblDeviceId.Text);
        await DisplayAlert("Device ID copiado", "El Device ID se ha copiado al portapapeles y estará disponible para pegar cuando gestiones tu licencia.", "OK");
    }

    /// <summary>
    /// Maneja el evento click del botón Activar
    /// </summary>
    private async void OnActivateClicked(object? sender, EventArgs e)
    {
        // The key is trimmed and upper-cased before activation, so typed case and surrounding
        // spaces do not matter.
        string licenseKey = txtLicenseKey.Text?.Trim().ToUpper() ?? "";

        // Whitespace-only input trims to empty and is rejected here without calling the service.
        if (string.IsNullOrEmpty(licenseKey))
        {
            lblActivationMessage.Text = "❌ Por favor ingresa una licencia";
            return;
        }

        var result = await _licenseService.ActivateAsync(licenseKey);
        lblActivationMessage.Text = result.Message;

        // The labels are refreshed only after a successful activation; on failure only the service
        // message is shown.
        if (result.IsSuccess)
        {
            // Recargar la información de licencia después de activar
            LoadLicenseInfo();
        }
    }

    /// <summary>
    /// Maneja el evento click del botón Adquirir Licencia
    /// </summary>
    private async void OnPurchaseClicked(object? sender, EventArgs e)
    {
        // Usar mailto: para abrir la aplicación de correo por defecto
        try
        {
            var mailto = "mailto:ventas@licencias.example";
            await Launcher.OpenAsync(new Uri(mailto));
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"No se pudo abrir la aplicación de correo: {ex.Message}", "OK");
        }
    }

    /// <summary>
    /// Maneja el evento click del botón Continuar a la Herramienta
    /// </summary>
    private async void OnContinueClicked(object? sender, EventArgs e)
    {
        // Verificar si la licencia está activa
        var licenseStatus = _licenseService.GetLicenseStatus();
        // Only an Active status closes this modal page; Expired, DeviceMismatch or any other
        // status keeps the user here.
        if (licenseStatus.Status == Licensing.Core.ActivationResult.Active)
        {
            await Navigation.PopModalAsync();
        }
        else
        {
            // The device ID is repeated in the alert so the user can quote it when requesting a
            // licence.
            await DisplayAlert(
                "Licencia Requerida",
                "Debes activar tu licencia para poder usar la aplicación.\n\n" +
                $"Device ID: {_licenseService.GetDeviceId()}",
                "OK"
            );
        }
    }
}
