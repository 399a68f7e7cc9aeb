namespace Oblatix.ManicTime.Shared.Licensing;

internal sealed record LicenceReadResult(ProductLicense License);
