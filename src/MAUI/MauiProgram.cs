/*
 * Builds the MAUI app by registering the UI, community toolkit and fonts, then putting
 * license-related services into the DI container. A license configuration is assembled from
 * LicenseSecurityConstants, and that one instance is shared by the container registration and the
 * SubscriptionManager factory, so both see the same values. All service registrations happen
 * inside the resource-stream using block, and the app is built before the stream is disposed.
 */
using Licensing.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using CompactForIA.MAUI.Services.Licensing.Platforms;
using CommunityToolkit.Maui;

namespace CompactForIA.MAUI;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
            {
                // The second argument is the alias by which XAML refers to the font.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        // Extraer configuración desde appsettings.json (desde el ensamblado)
        using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CompactForIA.MAUI.appsettings.json"))
        {
            // When the embedded appsettings.json resource is absent, the JSON step is skipped and
            // licensing and page registration still proceed.
            if (stream != null)
            {
                var configBuilder = new ConfigurationBuilder();
                configBuilder.AddJsonStream(stream);
                configBuilder.Build();
            }
     
            var licenseConfig = new Licensing.Models.LicenseConfiguration
            {
                ProductId = LicenseSecurityConstants.GetProductId(),
                ProductName = LicenseSecurityConstants.GetProductName(),
                Version = LicenseSecurityConstants.GetVersion(),
                CompanyName = LicenseSecurityConstants.GetCompanyName(),
                PurchaseUrl = LicenseSecurityConstants.GetPurchaseUrl(),
                SupportEmail = LicenseSecurityConstants.GetSupportEmail(),
                PublicKey = LicenseSecurityConstants.GetRsaPublicKey(),
                EncryptionSalt = LicenseSecurityConstants.GetEncryptionSalt(),
                TrialDays = LicenseSecurityConstants.TrialDays,
                AllowTrial = LicenseSecurityConstants.AllowTrial,
                ExpirationWarningDays = LicenseSecurityConstants.ExpirationWarningDays,
                LicenseFileName = LicenseSecurityConstants.LicenseFileName
            };

            // Registered under its concrete type, so consumers resolve LicenseConfiguration
            // directly.
            builder.Services.AddSingleton(licenseConfig);

            // DeviceIdentifier específico para macOS
            builder.Services.AddSingleton<Licensing.Interfaces.IDeviceIdentifier, MacDeviceIdentifier>();

            // SubscriptionManager usando el DataDirectory de MAUI (escribible)
            var appDataDir = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
            // The factory runs on first resolution, takes the macOS device identifier from the
            // container, and points the manager at the app's writable data directory.
            builder.Services.AddSingleton(sp =>
                Licensing.Services.SubscriptionManager.Create(
                    productId: licenseConfig.ProductId,
                    dataDirectory: appDataDir,
                    deviceIdentifier: sp.GetRequiredService<Licensing.Interfaces.IDeviceIdentifier>(),
                    licenseConfig: licenseConfig,
                    purchaseUrl: "https://store.example"
                )
            );

            // Otros servicios
            builder.Services.AddSingleton<MainPage>();
            // Transient, so each resolve yields a new LicensePage, unlike the singleton MainPage
            // and App.
            builder.Services.AddTransient<LicensePage>();
            // Exposes the manager's LicenseService as its own singleton; resolving it constructs
            // the SubscriptionManager first if that has not happened yet.
            builder.Services.AddSingleton(sp => sp.GetRequiredService<SubscriptionManager>().LicenseService);
            builder.Services.AddSingleton<App>();

            return builder.Build();
        }
    }
}
