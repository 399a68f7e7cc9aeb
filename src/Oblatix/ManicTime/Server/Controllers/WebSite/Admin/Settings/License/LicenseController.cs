using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution;
using Oblatix.ManicTime.Server.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License
{
    public class LicenseCheckResult
    {
        public string ErrorMessage { get; }
        public DateTime? FreeUpgradeExpirationDate { get; }
        public int? Quantity { get; }

        public LicenseCheckResult(string errorMessage, DateTime? freeUpgradeExpirationDate, int? quantity)
        {
            ErrorMessage = errorMessage;
            FreeUpgradeExpirationDate = freeUpgradeExpirationDate;
            Quantity = quantity;
        }

        public static LicenseCheckResult Null = new(null, null, null);
        public static LicenseCheckResult InvalidLicenseKey = new("Invalid", null, null);
        public static LicenseCheckResult Expired = new("Expired", null, null);
        public static LicenseCheckResult SHA1NotSupported = new("SHA1NotSupported", null, null);
    }


    [Route("ui-api/license")]
    public class LicenseController : Controller
    {
        private readonly LicenseDataProvider _licenseDataProvider;
        private readonly LicenseInfoProvider _licenseReader;
        private readonly LicenseUpdateService _licenseWriter;
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;


        public LicenseController(
            IServiceProvider serviceProvider,
            IAuthorizationTokenAccessor authorizationTokenAccessor
        )
        {
            _licenseDataProvider = serviceProvider.GetRequiredService<LicenseDataProvider>();
            _licenseReader = serviceProvider.GetRequiredService<LicenseInfoProvider>();
            _licenseWriter = serviceProvider.GetRequiredService<LicenseUpdateService>();
            _authorizationTokenAccessor = authorizationTokenAccessor;
        }

        [Authorize]
        [HttpGet]
        public LicenseViewModel? Get()
        {
            if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings))
                return null;

            ApiKeyLookupResult? license = _licenseReader.GetLicenseInfo();
            if (license == null)
                return null;

            if (license.DefaultSoftwareUpgradeAgreement.Kind == OneTimeLicenseStorageType.Trial)
                return new LicenseViewModel
                {
                    LicenseType = "trial",
                    Quantity = license.SignedVersionAgreement.MaxUsers
                };
            return new LicenseViewModel
            {
                LicenseType = "license",
                LicenseName = license.DefaultSoftwareUpgradeAgreement.Product,
                LicenseKey = license.DefaultSoftwareUpgradeAgreement.Edition,
                FreeUpgradeExpirationDate = license.SignedVersionAgreement.ExpiryDate?.ToDateTime(TimeOnly.MinValue),
                Quantity = license.SignedVersionAgreement.MaxUsers,
                LicenseKeyHash = license.SignedVersionAgreement.ProductKey,
            };
        }

        [Authorize]
        [HttpGet]
        [Route("check")]
        public LicenseCheckResult Check(string? licenseName, string? licenseKey)
        {
            if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings))
                return LicenseCheckResult.Null;

            try
            {
                var result = _licenseDataProvider.CheckLicense(
                    licenseName?.Trim(),
                    licenseKey?.Trim()
                );

                if (result == null)
                    return LicenseCheckResult.InvalidLicenseKey;
                if (result.IsActive)
                    return LicenseCheckResult.Expired;
                return new LicenseCheckResult(
                    null,
                    result.ExpiryDate?.ToDateTime(TimeOnly.MinValue),
                    result.MaxUsers
                );

            }
            catch (SHA1EncryptionNotSupportedException)
            {
                return LicenseCheckResult.SHA1NotSupported;
            }
        }

        [Authorize]
        [HttpPost]
        public async Task Post([FromBody] LicensePostViewModel viewModel, CancellationToken cancellationToken)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditSettings);

            LicenseKey newLicense;

            switch (viewModel.LicenseType)
            {
                case "license":
                    newLicense = LicenseKey.Create(viewModel.LicenseName, viewModel.LicenseKey);
                    break;
                case "trial":
                    newLicense = LicenseKey.Empty;
                    break;
                default:
                    return;
            }

            await _licenseWriter.UpdateLicenseAsync(newLicense, cancellationToken);
        }
    }

    public class LicensePostViewModel
    {
        public string LicenseType { get; set; }
        public string LicenseName { get; set; }
        public string LicenseKey { get; set; }
    }

    public class LicenseViewModel
    {
        public string LicenseType { get; set; }
        public string LicenseName { get; set; }
        public string LicenseKey { get; set; }
        public DateTime? FreeUpgradeExpirationDate { get; set; }
        public int? Quantity { get; set; }
        public string LicenseKeyHash { get; set; }
    }
}
