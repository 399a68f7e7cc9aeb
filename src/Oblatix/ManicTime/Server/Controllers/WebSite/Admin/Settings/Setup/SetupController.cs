/*
 * Serves admin setup endpoints that read the deployment file from the data directory, validate a
 * client account, and return the tracker settings file as a download. Every action requires an
 * authenticated caller allowed the CreateSetup operation. Get and Post both read the file through
 * GetDeploymentContent. Get passes it to DeploymentFileHelper.ThrowIfNotAuthorized and returns it
 * as read. Post fills in missing parts and a default server URL before serializing. CheckUser
 * validates against the user database under ManicTime authentication, and against Windows machine
 * or domain accounts otherwise.
 */
using System;
using System.Buffers;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup;

[Route("ui-api/setup")]
public class SetupController : Controller
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IUserDatabase _userDatabase;
    private readonly ILogger<SetupController> _logger;

    public SetupController(IAuthorizationTokenAccessor authorizationTokenAccessor, GlobalAppSettings globalAppSettings, IUserDatabase userDatabase, ILogger<SetupController> logger)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _userDatabase = userDatabase;
        _logger = logger;
        _globalAppSettings = globalAppSettings;
    }

    [Authorize]
    [HttpGet("")]
    public DeploymentFileDto Get()
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

        var globalAppSettings = _globalAppSettings.GetSnapshot();
        var deploymentFile = GetDeploymentContent(globalAppSettings);

        // Get returns the file as read, which may be null because GetDeploymentContent has a
        // nullable result.
        DeploymentFileHelper.ThrowIfNotAuthorized(deploymentFile, true);

        return deploymentFile;
    }

    [Authorize]
    [HttpGet("checkUser")]
    public async Task<object> CheckUser(string clientUsername, string clientPassword, bool updateClientPassword, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

        // Any exception is logged and reported as Invalid rather than propagated, including one
        // thrown by the helper's authorization check below.
        try
        {
            if (string.IsNullOrEmpty(clientUsername))
            {
                return ClientValidStatus.Invalid;
            }

            var globalAppSettings = _globalAppSettings.GetSnapshot();
            if (globalAppSettings.AuthenticationType() == "ManicTime")
            {
                // The lookup key is lowercased, so "Alice" and "alice" find the same ManicTime
                // user entry.
                var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", clientUsername.ToLower()), cancellationToken);
                if (users.Length == 0)
                {
                    return ClientValidStatus.Invalid;
                }

                // Only an entry without a LockSecret counts. If two such entries match,
                // SingleOrDefault throws, and the catch turns that into Invalid.
                var user = users.SingleOrDefault(a => a.LockSecret == null);
                return (user == null) ? ClientValidStatus.Invalid : ClientValidStatus.Ok;
            }

            var domainAndUsername = clientUsername.Split("\\");

            if (domainAndUsername.Length != 2)
            {
                return ClientValidStatus.Invalid;
            }

            // When no new password is being supplied, the password stored in the deployment file's
            // Server section is checked instead. A missing file or section yields null.
            if (!updateClientPassword)
            {
                var deploymentFile = GetDeploymentContent(_globalAppSettings.GetSnapshot());
                DeploymentFileHelper.ThrowIfNotAuthorized(deploymentFile, false);
                clientPassword = deploymentFile?.Server?.Password;
            }

            // A false result from the Windows check is reported as WrongPassword, not Invalid.
            return CheckWindowsUser(domainAndUsername[0], domainAndUsername[1], clientPassword) ? ClientValidStatus.Ok : ClientValidStatus.WrongPassword;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking user {user}", clientUsername);
            return ClientValidStatus.Invalid;
        }
    }
    
    [Authorize]
    [HttpPost("")]
    public object Post(CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

        // These headers make the browser save the response as ManicTimeTrackerSettings.json.
        Response.ContentType = MediaTypes.ApplicationJson;
        Response.Headers.Append("Content-Disposition", "attachment; filename=ManicTimeTrackerSettings.json");
        
        var deploymentFile = GetDeploymentContent(_globalAppSettings.GetSnapshot());
        // A missing file still produces a download: an empty DTO with a Server section, whose Url
        // falls back to the request's scheme and host joined by "://".
        deploymentFile ??= new DeploymentFileDto();
        deploymentFile.Server ??= new();
        deploymentFile.Server.Url ??= $"{Request.Scheme}://{Request.Host}";
        // The downloaded file always carries "forbid" here, overwriting any stored value.
        deploymentFile._override = "forbid";
        
        // Null properties are dropped and names are camel-cased, so unset fields do not appear in
        // the file.
        return Json(deploymentFile, new JsonSerializerSettings { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Ignore, ContractResolver = new CamelCasePropertyNamesContractResolver() });
    }
    
    /// <summary>
    /// Callers handle a null result differently: Post substitutes a new DTO, while CheckUser reads
    /// through null-conditional access.
    /// </summary>
    private static DeploymentFileDto? GetDeploymentContent(IGlobalAppSettingsSnapshot globalAppSettings)
    {
        return DeploymentFileHelper.Read(globalAppSettings.DataDir());
    }

    [SupportedOSPlatform("windows")]
    private bool CheckWindowsUser(string domain, string user, string password)
    {
        // A domain part equal to this machine's name, compared case-insensitively, selects local
        // accounts; any other value is treated as a domain name.
        var contextType = domain.EqualsIgnoringCase(Environment.MachineName)
            ? ContextType.Machine
            : ContextType.Domain;

        // Failures such as an unreachable domain are logged and reported as false, which CheckUser
        // maps to WrongPassword.
        try
        {
            using var principalContext = new PrincipalContext(contextType, domain);
            return principalContext.ValidateCredentials(user, password);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking Windows user {user}", user);
            return false;
        }
    }
}

public class SetupPostViewModel
{
    public string ServerUrl { get; set; }

    public string DataFolderOption { get; set; }

    public string DataFolder { get; set; }

    public string LogOnAs { get; set; }
    public string ClientUsername { get; set; }
    public string ClientPassword { get; set; }
    public bool UpdateClientPassword { get; set; }
    public bool UpdatePassword { get; set; }
    public bool LogOnAsFollowingMtAuth { get; set; }
    public string ClientUsernameMtAuth { get; set; }
    public bool SendAsFollowingUser { get; set; }
}
