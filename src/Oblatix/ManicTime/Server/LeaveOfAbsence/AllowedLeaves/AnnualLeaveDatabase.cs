using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;

public sealed record AnnualLeaveUserTag(string IasId);

/// <summary>
/// Days of leave allowed in a year to the users that its tags name.
/// </summary>
public sealed record AnnualLeave(string Id, int Year, double Days, AnnualLeaveUserTag[] UserTags);

public class AnnualLeaveDatabase(DocumentDatabase documentDatabase)
    : DocumentCollection<AnnualLeave>(documentDatabase, "annual_leaves", a => a.Id);
