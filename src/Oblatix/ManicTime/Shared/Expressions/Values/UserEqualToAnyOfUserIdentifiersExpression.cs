using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Users.Plugins;

namespace Oblatix.ManicTime.Shared.Expressions.Values;

/// <summary>
/// Matches a user whose user name (a string value, case ignored) or one of whose identifying
/// entries equals any of the values. Without values it matches nobody.
/// </summary>
public sealed record UserEqualToAnyOfUserIdentifiersExpression(IEnumerable<object>? Values)
    : IUserEqualToAnyOfUserIdentifiersExpression
{
    public bool Matches(ServerUser user)
    {
        return Values?.Any(value => value switch
        {
            string username => string.Equals(user.Username, username, StringComparison.OrdinalIgnoreCase),
            IUserIdentifierListEntry entry => user.GetIdentifyingEntries().Any(entry.IsSameIdentifier),
            _ => false
        }) ?? false;
    }
}
