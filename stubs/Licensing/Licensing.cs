// Stand-in for the licensing library the MAUI app uses (no registry serves it), with only the
// members the app calls. The trial runs for real from its first use; activation belongs to the
// maker's licence server, which isn't here, so it is always refused and no licence is ever active.
using System.Globalization;
using Licensing.Core;
using Licensing.Interfaces;
using Licensing.Models;

namespace Licensing.Models
{
    public class LicenseConfiguration
    {
        public string ProductId { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
        public string PurchaseUrl { get; set; } = string.Empty;
        public string SupportEmail { get; set; } = string.Empty;
        public string PublicKey { get; set; } = string.Empty;
        public string EncryptionSalt { get; set; } = string.Empty;
        public int TrialDays { get; set; }
        public bool AllowTrial { get; set; }
        public int ExpirationWarningDays { get; set; }
        public string LicenseFileName { get; set; } = string.Empty;
    }
}

namespace Licensing.Interfaces
{
    public interface IDeviceIdentifier
    {
        string GetDeviceId();
    }
}

namespace Licensing.Core
{
    public enum ActivationResult
    {
        NotActivated,
        Active,
        Expired,
        DeviceMismatch,
        InvalidInput
    }
}

namespace Licensing.Services
{
    public class LicenseStatus
    {
        public ActivationResult Status { get; init; }
        public DateTime? ExpirationDate { get; init; }
    }

    public class ActivationResponse
    {
        public bool IsSuccess { get; init; }
        public string Message { get; init; } = string.Empty;
    }

    public class LicenseService
    {
        private readonly string _trialStartFile;
        private readonly IDeviceIdentifier _deviceIdentifier;
        private readonly LicenseConfiguration _config;

        public LicenseService(string productId, string dataDirectory, IDeviceIdentifier deviceIdentifier, LicenseConfiguration config)
        {
            _trialStartFile = Path.Combine(dataDirectory, productId + ".trial");
            _deviceIdentifier = deviceIdentifier;
            _config = config;
        }

        // No licence can be activated here, so none is ever valid or pro.
        public Task<bool> IsLicenseValidAsync() => Task.FromResult(GetLicenseStatus().Status == ActivationResult.Active);

        public Task<bool> HasProLicenseAsync() => IsLicenseValidAsync();

        public LicenseStatus GetLicenseStatus() => new LicenseStatus { Status = ActivationResult.NotActivated };

        public string GetDeviceId() => _deviceIdentifier.GetDeviceId();

        /// <summary>
        /// Days left of the trial, none when the configuration allows no trial. The trial starts at
        /// the first call, and its start is kept in the data directory.
        /// </summary>
        public Task<int?> GetTrialDaysRemainingAsync()
        {
            if (!_config.AllowTrial)
            {
                return Task.FromResult<int?>(null);
            }
            if (!File.Exists(_trialStartFile))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_trialStartFile)!);
                File.WriteAllText(_trialStartFile, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            }
            var start = DateTime.Parse(File.ReadAllText(_trialStartFile), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            var used = (int)(DateTime.UtcNow - start).TotalDays;
            return Task.FromResult<int?>(Math.Max(0, _config.TrialDays - used));
        }

        public Task<ActivationResponse> ActivateAsync(string licenseKey) => Task.FromResult(new ActivationResponse
        {
            IsSuccess = false,
            Message = "❌ No se pudo activar la licencia: el servidor de licencias no está disponible"
        });
    }

    public class SubscriptionManager
    {
        private SubscriptionManager(LicenseService licenseService)
        {
            LicenseService = licenseService;
        }

        public LicenseService LicenseService { get; }

        public static SubscriptionManager Create(string productId, string dataDirectory, IDeviceIdentifier deviceIdentifier,
            LicenseConfiguration licenseConfig, string purchaseUrl)
            => new SubscriptionManager(new LicenseService(productId, dataDirectory, deviceIdentifier, licenseConfig));
    }
}
