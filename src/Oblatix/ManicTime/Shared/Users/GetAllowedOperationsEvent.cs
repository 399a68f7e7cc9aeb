namespace Oblatix.ManicTime.Shared.Users;

public class GetAllowedOperationsRequest
{
    /// <summary>
    /// An IEnumerable, so subscribers may enumerate it more than once.
    /// </summary>
    public IEnumerable<ServerUser> Users { get; init; }

    public int CurrentUserId { get; init; }
}

public sealed record GetAllowedOperationsResult(Dictionary<int, IReadOnlySet<ServerUserOperation>> AllowedOperations);

/// <summary>
/// Published to ask for the allowed operations; the subscriber fills GetAllowedOperationsResult.
/// </summary>
public class GetAllowedOperationsEvent
{
    /// <summary>
    /// The name under which the event is published and subscribed.
    /// </summary>
    public const string GetAllowedOperationsEventName = "Users.GetAllowedOperations";

    public GetAllowedOperationsEvent(GetAllowedOperationsRequest request)
    {
        Request = request;
    }

    public GetAllowedOperationsRequest Request { get; }

    /// <summary>
    /// Null until a subscriber sets it.
    /// </summary>
    public GetAllowedOperationsResult GetAllowedOperationsResult { get; set; }
}
