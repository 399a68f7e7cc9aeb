using Oblatix.ManicTime.Server.Security;

namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// A default role applies to every user; the others to the users named in it.
/// </summary>
public sealed record ServerRole(string Id, string Name, string[] UserNames, bool IsDefault, Operation[] Operations);
