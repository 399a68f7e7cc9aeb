using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Users;

/// <summary>
/// What the current user may do with one user: native users can be edited and get a new
/// password only under native authentication; an archived user can be activated only while the
/// licence has room; nobody deletes themself.
/// </summary>
public class UserAllowedOperationsBuilder
{
    private readonly string _authenticationType;
    private readonly int _currentUserId;
    private readonly bool _isUserCountBelowLimit;

    public UserAllowedOperationsBuilder(string authenticationType, int currentUserId, bool isUserCountBelowLimit)
    {
        _authenticationType = authenticationType;
        _currentUserId = currentUserId;
        _isUserCountBelowLimit = isUserCountBelowLimit;
    }

    public IReadOnlySet<ServerUserOperation> GetAllowedOperations(ServerUser user)
    {
        var operations = new HashSet<ServerUserOperation>();
        if (_authenticationType == "ManicTime" && user.UserType == "ManicTime")
        {
            operations.Add(ServerUserOperation.Edit);
            operations.Add(ServerUserOperation.ChangePassword);
        }

        if (user.Archived && _isUserCountBelowLimit)
            operations.Add(ServerUserOperation.Activate);

        if (user.UserId != _currentUserId)
            operations.Add(ServerUserOperation.Delete);

        return operations;
    }
}
