namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// The operations that the signed-in user's server roles grant.
/// </summary>
public class AuthorizationToken
{
    /// <summary>
    /// Grants no operation. UserContextMiddleware uses it when no user is signed in.
    /// </summary>
    public static readonly AuthorizationToken NotSet = new(Array.Empty<Operation>());

    private readonly IReadOnlySet<Operation> _operations;

    public AuthorizationToken(IEnumerable<Operation> operations)
    {
        // The operations are copied into a new set. Duplicates collapse, and later changes to the
        // source do not affect the token.
        _operations = operations.ToHashSet();
    }

    public bool IsAuthorized(Operation operation)
    {
        return _operations.Contains(operation);
    }

    public void AssertAuthorized(Operation operation)
    {
        if (!IsAuthorized(operation))
            throw new AuthorizationException(operation);
    }
}
