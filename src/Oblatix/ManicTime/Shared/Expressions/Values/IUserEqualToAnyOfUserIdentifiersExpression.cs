using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Shared.Expressions.Values;

public interface IUserEqualToAnyOfUserIdentifiersExpression
{
    /// <summary>
    /// True when the user matches; how identifiers are compared is left to the implementation.
    /// </summary>
    bool Matches(ServerUser user);
}
