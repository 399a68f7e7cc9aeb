using Newtonsoft.Json;
using Oblatix.ManicTime.Server.ClientSettings.Dto;

namespace Oblatix.ManicTime.Server;

/// <summary>
/// The deployment file: DeploymentFile.json in the data folder.
/// </summary>
public static class DeploymentFileHelper
{
    private const string FileName = "DeploymentFile.json";

    public static DeploymentFileDto? Read(string dataDir)
    {
        var path = Path.Combine(dataDir, FileName);
        return File.Exists(path) ? JsonConvert.DeserializeObject<DeploymentFileDto>(File.ReadAllText(path)) : null;
    }

    public static void WriteLicense(ClientSettingsLicensingDto licensing)
    {
        var deploymentFile = Read(FileServer.DataDir) ?? new DeploymentFileDto();
        deploymentFile.License = licensing.License;
        Directory.CreateDirectory(FileServer.DataDir);
        File.WriteAllText(Path.Combine(FileServer.DataDir, FileName), JsonConvert.SerializeObject(deploymentFile, Formatting.Indented));
    }

    /// <summary>
    /// Without a deployment file clients have nothing to be authorized with; that is refused
    /// unless allowMissing.
    /// </summary>
    public static void ThrowIfNotAuthorized(DeploymentFileDto? deploymentFile, bool allowMissing)
    {
        if (deploymentFile == null && !allowMissing)
            throw new UnauthorizedAccessException("There is no deployment file.");
    }
}
