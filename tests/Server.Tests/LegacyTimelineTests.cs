using System.Dynamic;
using Oblatix.ManicTime.Server.LegacyTimelines;
using Oblatix.ManicTime.Server.Resources;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Server.Tests;

public class LegacyTimelineTests
{
    [Fact]
    public void Text_data_is_read_into_camel_case_values()
    {
        // The leading BOM is tolerated. Empty elements and IsOvernightActivity yield no value,
        // RelatedActivityId comes back as a number, and unknown elements pass through with a
        // lowercase first letter.
        var values = LegacyEntityTextDataHelper.GetValuesFromTextData(
            "\uFEFF<TagActivityTextData><Notes>n</Notes><Empty /><IsOvernightActivity>true</IsOvernightActivity>" +
            "<RelatedActivityId>12</RelatedActivityId><Billable>x</Billable></TagActivityTextData>").ToArray();

        Assert.Equal([new("notes", "n"), new("relatedActivityId", 12), new KeyValuePair<string, object>("billable", "x")], values);
        // Null text data yields an empty sequence.
        Assert.Empty(LegacyEntityTextDataHelper.GetValuesFromTextData(null));
    }

    [Fact]
    public void Text_data_is_written_under_the_schema_root_and_unknown_schemas_give_null()
    {
        dynamic other = new ExpandoObject();
        other.billable = "x";

        // The extra dynamic value is written as an element alongside the named arguments.
        var activity = LegacyEntityTextDataHelper.GetTextDataFromActivity(ChangeLogSchemas.Tag.Type.Name, "Activity", 12, "n", other);
        var group = LegacyEntityTextDataHelper.GetTextDataFromGroup(ChangeLogSchemas.Application.Type.Name, "Group", null);
        var unknown = LegacyEntityTextDataHelper.GetTextDataFromActivity("Other", "Activity", 12, null, null);

        // Extra values come first, then RelatedActivityId, then Notes, all under the root named
        // after the schema type.
        Assert.Equal("<TagActivityTextData><Billable>x</Billable><RelatedActivityId>12</RelatedActivityId><Notes>n</Notes></TagActivityTextData>", activity);
        // A group with no extra data writes no text data at all.
        Assert.Null(group);
        Assert.Null(unknown);
    }

    [Fact]
    public void Legacy_resources_become_entity_values_with_mapped_ids()
    {
        var folders = new Dictionary<string, Change> { ["f"] = new("folder-entity", new EntityValues()) };
        var groups = new Dictionary<string, Change> { ["g"] = new("group-entity", new EntityValues()) };
        var groupLists = new Dictionary<string, Change> { ["l"] = new("list-entity", new EntityValues()) };
        var start = new DateTimeOffset(2026, 12, 1, 8, 0, 0, TimeSpan.Zero);

        var folder = LegacyEntityValueFactory.CreateFolder(new FolderResource { DisplayName = "F" });
        // The Name element in TextData takes the place of DisplayName, and FolderId is mapped
        // through the folder changes to the entity id.
        var group = LegacyEntityValueFactory.CreateGroup(new GroupResource { DisplayName = "G", FolderId = "f", TextData = "<X><Name>Named</Name></X>" }, folders);
        var groupList = LegacyEntityValueFactory.CreateGroupList(new GroupListResource { GroupIds = ["g"] }, groups);
        var activity = LegacyEntityValueFactory.CreateActivity(new ActivityResource
        {
            StartTime = start, EndTime = start.AddHours(1), DisplayName = "A", GroupId = "g", GroupListId = "l", IsActive = true
        }, setName: true, groups, groupLists);
        // An end before the start makes the activity invalid, so nothing is created.
        var invalid = LegacyEntityValueFactory.CreateActivity(new ActivityResource { StartTime = start, EndTime = start.AddHours(-1) }, true, groups, groupLists);

        Assert.Equal(new EntityValues { ["name"] = "F" }, folder);
        Assert.Equal(new EntityValues { ["name"] = "Named", ["folderId"] = "folder-entity" }, group);
        Assert.Equal(["group-entity"], (string[])groupList!["groupIds"]!);
        Assert.Equal(new EntityValues
        {
            ["name"] = "A", ["groupId"] = "group-entity", ["groupListId"] = "list-entity", ["isActive"] = true,
            [ActivityTimeInterval.FieldName] = new ActivityTimeInterval(start, start.AddHours(1))
        }, activity);
        Assert.Null(invalid);
    }
}
