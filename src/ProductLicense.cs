using System.ComponentModel;

class ProductLicense : License
{
    private string _licenseKey;
    private int _quantity;
    private string _username;

    public ProductLicense(string licenseKey, int quantity, string username)
    {
        _licenseKey = licenseKey;
        _quantity = quantity;
        _username = username;
    }

    public override string LicenseKey => _licenseKey;
    public string ProductName => _username;
    public int Quantity => _quantity;
    public int UserCount => _quantity;

    public override void Dispose()
    {
    }
}
