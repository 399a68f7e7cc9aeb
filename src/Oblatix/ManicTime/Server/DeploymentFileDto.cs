namespace Oblatix.ManicTime.Server;

/// <summary>
/// The settings file that tracking clients are set up with.
/// </summary>
public class DeploymentFileDto
{
    public DeploymentServerDto? Server { get; set; }

    public string? License { get; set; }

    public string? _override { get; set; }
}

public class DeploymentServerDto
{
    public string? Url { get; set; }

    public string? Username { get; set; }

    public string? Password { get; set; }
}
