/*
 * Holds every value of one client-settings form as a flat set of public get/set properties with no
 * logic: identity, publishing, tracking rules, screenshots, backup, display, tagging and proxy
 * options. Most values sit beside a bool whose name ends in Override, and the class never links a
 * value to its flag, so any code reading an instance must consult both. Nothing is validated or
 * parsed here. Strings, arrays and numbers stay exactly as assigned, and a property never set
 * keeps its C# default: false, 0, null, TimeSpan.Zero, or the enum member whose value is 0.
 */
namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.ClientSettings
{
    using System;
    using Oblatix.ManicTime.Server.ClientSettings.Dto;
    using Oblatix.ManicTime.Shared.AppSettings;
    using Oblatix.ManicTime.Shared.DataExport;
    using Oblatix.ManicTime.Shared.UserSettings.Dto.Common;
    /// <summary>
    /// Has only the implicit parameterless constructor and settable properties, so an instance can
    /// start empty and be filled one property at a time; it keeps no invariants of its own.
    /// </summary>
    public class ClientSettingsPostViewModel
    {
        /// <summary>
        /// Nullable, unlike every other flag here, so an unset value stays null and can be told
        /// apart from an explicit false.
        /// </summary>
        public bool? Enabled { get; set; }

        /// <summary>
        /// Kept as a string rather than System.Guid, so no format check happens on assignment; an
        /// empty or malformed value is stored as is.
        /// </summary>
        public string Guid { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Null when never assigned, not an empty array, so readers must handle both cases.
        /// </summary>
        public string[] Users { get; set; }

        public bool UserCanChangePublishSettings { get; set; }

        public bool PublishTagTimeline { get; set; }

        public bool PublishAutoTagTimeline { get; set; }

        public bool PublishComputerUsageTimeline { get; set; }

        public bool PublishApplicationsTimeline { get; set; }

        public bool PublishDocumentsTimeline { get; set; }

        public bool PublishScreenshotsOverride { get; set; }

        public bool PublishScreenshots { get; set; }

        public bool UserCanChangePublishScreenshotsSetting { get; set; }

        public bool BlurScreenshots { get; set; }

        public bool PublishLocations { get; set; }

        public bool PublishPhoneCalls { get; set; }

        /// <summary>
        /// A single string; no splitting, trimming or validation happens in this class.
        /// </summary>
        public string Tags { get; set; }

        /// <summary>
        /// Stored as text rather than a number or TimeSpan, so neither its unit nor its validity is
        /// enforced here.
        /// </summary>
        public string PublishInterval { get; set; }

        public bool AllowSyncPause { get; set; }

        public bool AllowDeleteTrackedDataAndScreenshots { get; set; }

        public bool AllowUserSettingsEdit { get; set; }

        public bool AllowUserOffTheRecord { get; set; }

        public bool AllowExit { get; set; }

        /// <summary>
        /// A plain int with no range check and no Override partner; zero and negative values are
        /// kept as set.
        /// </summary>
        public int AwayWhenInactiveFor { get; set; }

        public bool ObserveApplicationPreventingSleep { get; set; }

        public bool ShowAwayView { get; set; }

        public bool ShowAwayViewOverride { get; set; }

        public bool EnableScreenshots { get; set; }

        public bool EnableScreenshotsOverride { get; set; }

        public bool TrackPrivateBrowsing { get; set; }

        public bool TrackPrivateBrowsingOverride { get; set; }

        public bool TrackingScheduleOverride { get; set; }

        /// <summary>
        /// Weekday names are strings rather than System.DayOfWeek values, so an unknown name is not
        /// rejected here; the From and To values below are likewise unparsed text.
        /// </summary>
        public string[] TrackingScheduleWeekdays { get; set; }

        public string TrackingScheduleFrom { get; set; }

        public string TrackingScheduleTo { get; set; }

        public bool ApplicationTrackingOverride { get; set; }

        /// <summary>
        /// The mode and its list are both free strings. The same Override-plus-mode-plus-list
        /// triple repeats for websites, documents, titles and screenshots.
        /// </summary>
        public string ApplicationTracking { get; set; }

        public string ApplicationsList { get; set; }

        public bool WebsiteTrackingOverride { get; set; }

        public string WebSiteTracking { get; set; }

        public string WebSitesList { get; set; }

        public bool DocumentTrackingOverride { get; set; }

        public string DocumentTracking { get; set; }

        public string DocumentsList { get; set; }

        public bool TitleTrackingOverride { get; set; }

        public string TitleTracking { get; set; }

        public string TitlesList { get; set; }

        public bool CheckForNewVersion { get; set; }

        public bool CheckForNewVersionOverride { get; set; }

        public bool PasswordOverride { get; set; }

        /// <summary>
        /// Password, PasswordOverride and UpdatePassword are independent values with no enforced
        /// relation. For example, an empty Password with UpdatePassword true is representable.
        /// </summary>
        public string Password { get; set; }

        public bool UpdatePassword { get; set; }

        public bool KeepUiRunningWhenClosed { get; set; }

        public bool KeepUiRunningWhenClosedOverride { get; set; }

        public bool AlwaysRunMinimized { get; set; }

        public bool AlwaysRunMinimizedOverride { get; set; }

        public bool StartWhenWindowsStarts { get; set; }

        public bool StartWhenWindowsStartsOverride { get; set; }

        public bool ProcessMonitorEnabled { get; set; }

        public bool ProcessMonitorEnabledOverride { get; set; }

        /// <summary>
        /// Typed as System.DayOfWeek, whose zero value is Sunday, so an unset property reads as
        /// Sunday rather than as missing.
        /// </summary>
        public DayOfWeek FirstDayOfWeek { get; set; }

        public bool FirstDayOfWeekOverride { get; set; }

        /// <summary>
        /// No unit or range is enforced; 0 is both the default and a legal value.
        /// </summary>
        public int DayStartShift { get; set; }

        public bool DayStartShiftOverride { get; set; }

        public bool TrackAwayWithIdleTimeOverride { get; set; }

        public bool TreatSoundAsActive { get; set; }

        public bool TreatMicrophoneAsActive { get; set; }

        public bool TrackWindowTitles { get; set; }

        public bool TrackWindowTitlesOverride { get; set; }

        public int MinActivityDuration { get; set; }

        public bool MinActivityDurationOverride { get; set; }

        public bool TrackFavicons { get; set; }

        public bool TrackFaviconsOverride { get; set; }

        public bool ShowAwayViewIfStopwatchIsRunning { get; set; }

        public bool ShowAwayViewIfStopwatchIsRunningOverride { get; set; }

        public bool ShowAwayViewAlwaysAfterUnlock { get; set; }

        public bool ShowAwayViewAlwaysAfterUnlockOverride { get; set; }

        public bool ShowTrayIcon { get; set; }

        public bool ShowTrayIconOverride { get; set; }

        public bool LoginRequired { get; set; }

        public bool LoginRequiredOverride { get; set; }

        public int ReminderInterval { get; set; }

        public bool ReminderIntervalOverride { get; set; }

        /// <summary>
        /// Like the other enum-typed settings here, this defaults to whichever member has the value
        /// 0 when never assigned.
        /// </summary>
        public TrackOnClose TrackOnClose { get; set; }

        public bool TrackOnCloseOverride { get; set; }

        public LockOnClose LockOnClose { get; set; }

        public bool LockOnCloseOverride { get; set; }

        public bool TooltipDisplay { get; set; }

        public bool TooltipDisplayOverride { get; set; }

        public ClientSettingsScreenCaptureMode CaptureMode { get; set; }

        public bool CaptureModeOverride { get; set; }

        public ClientSettingsScreenshotsImageFormat Format { get; set; }

        public bool FormatOverride { get; set; }

        /// <summary>
        /// Like Interval and Quality below, no range is enforced on this int, and 0 is what an
        /// unset value reads as.
        /// </summary>
        public int ResolutionScale { get; set; }

        public bool ResolutionScaleOverride { get; set; }

        public int Interval { get; set; }

        public bool IntervalOverride { get; set; }

        public int Quality { get; set; }

        public bool QualityOverride { get; set; }

        public bool DoNotObserveApplicationChange { get; set; }

        public bool DoNotObserveApplicationChangeOverride { get; set; }

        public int MaxEnvironmentDirSize { get; set; }

        public bool MaxEnvironmentDirSizeOverride { get; set; }

        public string ScreenshotsDir { get; set; }

        public bool ScreenshotsDirOverride { get; set; }

        public int KeepDays { get; set; }

        public bool KeepDaysOverride { get; set; }

        public bool ScreenshotsTrackingOverride { get; set; }

        public string ScreenshotsTracking { get; set; }

        public string ScreenshotList { get; set; }

        public bool EnableBackup { get; set; }

        public bool EnableBackupOverride { get; set; }

        public bool DailyBackup { get; set; }

        /// <summary>
        /// A nullable int, so null is representable, unlike FirstDayOfWeek. The type name DayOfWeek
        /// used by FirstDayOfWeek still resolves to System.DayOfWeek, because C# type lookup
        /// ignores this property.
        /// </summary>
        public int? DayOfWeek { get; set; }

        /// <summary>
        /// Both TimeSpans default to 00:00:00 when unset, and nothing keeps them under one day or
        /// one week.
        /// </summary>
        public TimeSpan TimeOfDay { get; set; }

        public TimeSpan TimeOfWeek { get; set; }

        /// <summary>
        /// This single flag sits beside DailyBackup, DayOfWeek, TimeOfDay and TimeOfWeek, none of
        /// which has an Override flag of its own.
        /// </summary>
        public bool BackupScheduleOverride { get; set; }

        public string FileName { get; set; }

        public bool FileNameOverride { get; set; }

        public string Folder { get; set; }

        public bool FolderOverride { get; set; }

        public bool BackupFeatureOverride { get; set; }

        public bool ReportsDatabaseFeatureEnabled { get; set; }

        public bool ScreenshotsFeatureEnabled { get; set; }

        public bool KeepCountOverride { get; set; }

        /// <summary>
        /// KeepCount and KeepCountAll are independent. KeepCount 0 with KeepCountAll false is as
        /// representable as KeepCount 30 with KeepCountAll true.
        /// </summary>
        public int KeepCount { get; set; }

        public bool KeepCountAll { get; set; }

        public ExportDateTimeFormat ExportDateTimeFormat { get; set; }

        public bool ExportDateTimeFormatOverride { get; set; }

        public TimeSpanFormat DaySummaryTimeSpanFormat { get; set; }

        public bool DaySummaryTimeSpanFormatOverride { get; set; }

        public TimeSpanFormat StatisticsTimeSpanFormat { get; set; }

        public bool StatisticsTimeSpanFormatOverride { get; set; }

        public bool ShowOvernightInactivityOverride { get; set; }

        public bool ShowOvernightInactivity { get; set; }

        public bool SnapPeriodOverride { get; set; }

        public int SnapPeriod { get; set; }

        public bool ThemeOverride { get; set; }

        /// <summary>
        /// The enum Theme and the string ThemeName are separate properties, and nothing here keeps
        /// them consistent.
        /// </summary>
        public Themes Theme { get; set; }

        public string ThemeName { get; set; }

        public bool RememberZoomRangeOverride { get; set; }

        public bool RememberZoomRange { get; set; }

        public bool ProxyAuthenticationOverride { get; set; }

        public bool ProxyAuthenticationEnable { get; set; }

        public string ProxyAuthenticationUsername { get; set; }

        /// <summary>
        /// Follows the same pattern as Password: the text and UpdateProxyAuthenticationPassword are
        /// set independently.
        /// </summary>
        public string ProxyAuthenticationPassword { get; set; }

        public bool UpdateProxyAuthenticationPassword { get; set; }

        public bool ShowNotesOnSummaryOverride { get; set; }

        public bool ShowNotesOnSummary { get; set; }

        public bool StopStopwatchOnAppExitOverride { get; set; }

        public bool StopStopwatchOnAppExit { get; set; }

        public bool DefaultBillableOverride { get; set; }

        public bool DefaultBillable { get; set; }

        public bool RecentTagsCountOverride { get; set; }

        public int RecentTagsCount { get; set; }

        public bool ShowNotesOnRecentTagsOverride { get; set; }

        public bool ShowNotesOnRecentTags { get; set; }

        public bool TagConflictStrategyOverride { get; set; }

        public TagConflictStrategy TagConflictStrategy { get; set; }

        /// <summary>
        /// Stored as one unparsed string with no Override flag.
        /// </summary>
        public string DiagnosticsSettings { get; set; }
    }
}
