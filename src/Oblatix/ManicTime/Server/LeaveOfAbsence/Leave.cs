namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// Id is the document key in the leaves collection. UserId is what DeleteAllForUserAsync matches.
/// </summary>
public sealed record Leave(string Id, int UserId, string LeaveTypeId, DateOnly From, DateOnly To);
