using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Server.Shell;

/// <summary>
/// The addadmin command: makes NAME an administrator, so that a fresh server has somebody who may
/// change its settings.
/// </summary>
public static class AddAdministratorCommand
{
    /// <summary>
    /// Returns false when NAME was an administrator already.
    /// </summary>
    public static async Task<bool> RunAsync(IServiceProvider services, string username, string password)
    {
        await EnsureNativeUserAsync(services, username, password);
        return await services.GetRequiredService<ServerRoleDatabase>()
            .AddUserToRoleAsync(ServerRoleDatabase.AdministratorsRoleId, username, CancellationToken.None);
    }

    /// <summary>
    /// A native user that does not exist yet is invited and activated through the user service.
    /// </summary>
    public static async Task EnsureNativeUserAsync(IServiceProvider services, string username, string password)
    {
        var userService = services.GetRequiredService<UserService>();
        var tokenGenerator = services.GetRequiredService<TokenGenerator>();
        var source = (ManicTimeUser)userService.CreateUserSource(username);
        var existing = await services.GetRequiredService<IUserDatabase>()
            .GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(source.UserType, source.UserKey), CancellationToken.None);
        if (existing.Length > 0)
            return;

        var lockSecret = tokenGenerator.Generate();
        await userService.CreateUserAsync(userService.CreateUserSource(username, lockSecret: lockSecret), CancellationToken.None);
        await userService.UnlockUserAsync(userService.CreateUserSource(username, password: password,
            token: tokenGenerator.Generate(), cookieSecret: tokenGenerator.Generate(), lockSecret: lockSecret), CancellationToken.None);
    }
}
