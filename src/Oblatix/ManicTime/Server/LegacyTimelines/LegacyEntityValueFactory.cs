/*
 * Builds EntityValues for legacy folders, groups, group lists and activities from their server
 * resources. References such as a group's folder or an activity's group are turned into entity IDs
 * through dictionaries of Change records keyed by legacy ID. Referenced entities must therefore
 * already be in those dictionaries, since the indexer throws KeyNotFoundException on a missing
 * key. Each list of pairs, which may hold null values, is passed to
 * EntityValues.CreateNonNullValues.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.ManicTime.Server.LegacyTimelines;

public static class LegacyEntityValueFactory
{
    public static EntityValues? CreateFolder(ManicTime.Server.Resources.FolderResource folder)
    {
        return EntityValues.CreateNonNullValues(new KeyValuePair<string, object?>[]
        {
            new("name", folder.DisplayName),
            new("color", folder.Color),
            new("key", folder.DisplayKey),
        });
    }

    public static EntityValues? CreateGroup(
        ManicTime.Server.Resources.GroupResource group,
        Dictionary<string, Change> folders)
    {
        var values = LegacyEntityTextDataHelper.GetValuesFromTextData(group.TextData).ToArray();
        // DisplayName is added only when the text data yields no non-null "name". A name parsed
        // from the text data takes precedence.
        if (values.All(a => a.Key != "name" || a.Value == null))
        {
            values = values.Append(new KeyValuePair<string, object>("name", group.DisplayName)).ToArray();
        }

        return EntityValues.CreateNonNullValues(values
            .Append(new KeyValuePair<string, object>("color", group.Color))
            .Append(new KeyValuePair<string, object>("skipColor", group.SkipColor))
            .Append(new KeyValuePair<string, object>("icon16", group.Icon16))
            .Append(new KeyValuePair<string, object>("icon32", group.Icon32))
            .Append(new KeyValuePair<string, object>("folderId", group.FolderId == null ? null : folders[group.FolderId].EntityId))
            .Append(new KeyValuePair<string, object>("key", group.DisplayKey))
            .ToArray());
    }

    public static EntityValues? CreateGroupList(
        ManicTime.Server.Resources.GroupListResource groupList,
        Dictionary<string, Change> groups)
    {
        return EntityValues.CreateNonNullValues(new KeyValuePair<string, object>[]
        {
            new("color", groupList.Color),
            new("groupIds", groupList.GroupIds.Select(a => groups[a].EntityId).ToArray()),
        });
    }

    public static EntityValues? CreateActivity(
        ManicTime.Server.Resources.ActivityResource activity,
        bool setName,
        Dictionary<string, Change> groups,
        Dictionary<string, Change> groupLists)
    {
        var interval = ActivityTimeInterval.CreateValidOrNull(activity.StartTime, activity.EndTime);
        // An activity without a valid time interval gets no values at all, and the caller receives
        // null.
        if (interval == null)
        {
            return null;
        }

        var values = LegacyEntityTextDataHelper.GetValuesFromTextData(activity.TextData)
            .Append(new KeyValuePair<string, object?>("name", setName ? activity.DisplayName : null))
            .Append(new KeyValuePair<string, object?>("groupId", activity.GroupId == null ? null : groups[activity.GroupId].EntityId))
            .Append(new KeyValuePair<string, object?>("groupListId", activity.GroupListId == null ? null : groupLists[activity.GroupListId].EntityId))
            .Append(new KeyValuePair<string, object?>("isActive", activity.IsActive))
            .Append(interval.CreateFieldValue())
            .ToArray();

        return EntityValues.CreateNonNullValues(values);
    }
}
