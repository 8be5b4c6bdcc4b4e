namespace CompactForIA.MAUI;

/// <summary>
/// Licence settings of this product, read by MauiProgram into the LicenseConfiguration. The
/// licence server's public key and salt are not part of this repository, so none is set.
/// </summary>
public static class LicenseSecurityConstants
{
    public const int TrialDays = 14;
    public const bool AllowTrial = true;
    public const int ExpirationWarningDays = 7;
    public const string LicenseFileName = "license.dat";

    public static string GetProductId() => "CompactForIA";
    public static string GetProductName() => "Compact for IA";
    public static string GetVersion() => "1.0";
    public static string GetCompanyName() => "Compact for IA";
    public static string GetPurchaseUrl() => "https://store.example";
    public static string GetSupportEmail() => "ventas@licencias.example";
    public static string GetRsaPublicKey() => string.Empty;
    public static string GetEncryptionSalt() => string.Empty;
}
