/*
 * Flat resource form of a SharedReports.SharedReport. Create assigns each of the five fields
 * directly from the report, with no conversion or checks.
 */
namespace Oblatix.ManicTime.Server.UserDataMoving.Target;

public class SharedReportResource
{
    public int Id { get; set; }

    public string Hash { get; set; }

    public string Name { get; set; }

    public string[] TagCombinations { get; set; }

    public int BillableFilterType { get; set; }

    public static SharedReportResource Create(SharedReports.SharedReport sharedReport)
    {
        return new SharedReportResource()
        {
          Id = sharedReport.Id, Hash = sharedReport.Hash, Name = sharedReport.Name, TagCombinations = sharedReport.TagCombinations, BillableFilterType = sharedReport.BillableFilterType  
        };
    }
}
