using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Users;

/// <summary>
/// The allowed operations of many users, by user id, from the rules of one user.
/// </summary>
public class UsersAllowedOperationsBuilder
{
    private readonly UserAllowedOperationsBuilder _userBuilder;

    public UsersAllowedOperationsBuilder(UserAllowedOperationsBuilder userBuilder)
    {
        _userBuilder = userBuilder;
    }

    public IReadOnlySet<ServerUserOperation> GetAllowedOperations(ServerUser user)
    {
        return _userBuilder.GetAllowedOperations(user);
    }

    public Dictionary<int, IReadOnlySet<ServerUserOperation>> GetAllowedOperations(IEnumerable<ServerUser> users)
    {
        return users.ToDictionary(a => a.UserId, GetAllowedOperations);
    }
}
