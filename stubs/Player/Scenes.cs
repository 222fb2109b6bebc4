// Stand-in of the Unity player: the three scenes of the build, as lists of the app's component types
// (the project has no scene files; these take their place).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Scenes
    {
        public static readonly string[] Login =
        {
            "EventSystem", "NativeKeyboardManager", "LoadingScreenManager", "Notification", "UI.Confirmation", "ResourceManager",
            "API.LoginController", "PasswordButton", "VersionText", "CanvasResizer", "RendererUpdater",
        };

        public static readonly string[] Map =
        {
            "EventSystem", "NativeKeyboardManager", "Notification", "UI.Confirmation",
            // start-up and session
            "AppManager", "Core.SettingsController", "ViewLoader", "ExitManager", "BufferUploader", "FileUploader", "TimeController",
            "StatManager", "DateTimePicker", "ImageLoadManager", "RendererUpdater", "CanvasResizer", "OfflineModeTrigger",
            "VersionUpdateController",
            // map core
            "OnlineMaps", "FingersScript", "MapGesturesController", "MapWindowManager", "MapMover", "OrientationMapRedraw", "CameraScaler",
            "LocationController", "TrafficCache", "MapPathManager", "PathManager", "ScreenshotMaker",
            // pins and areas
            "MarkerLoader", "MarkerSpawner", "ClusterSystem", "MarkerPlacer", "PinWizard", "SunroofEstimator", "MarkerEdit", "MarkerData",
            "CustomFieldLoader", "PathTracer", "AreaLoader", "AreaSpawner", "AreaInteraction", "AreaBuilder", "AreaData",
            "ApptLoader", "ApptSpawner", "Appt3dEdit",
            // map layers
            "GridHomeOwnerLoader", "OwnersSpawner", "OwnerPopup", "OwnerFilterController", "OwnerInfoDisplayController",
            "PermitDataDisplayController", "WeatherManager", "HailTraceController", "UsdaMapLayerLoader", "OSMHouseNumberLoader",
            "InfinityCode.OnlineMapsDemos.SearchPanel",
            // navigation
            "NavigationMenu", "MenuListView", "CustomerListView", "SearchItemMenu", "AdvanceFilterPopup", "UserInfoSection",
            "PinFeaturesSection", "OtherFeaturesSection", "NavigationBar", "NavigationController", "LogoutController",
            // card and actions
            "ActionScreenLoader", "ActionScreen", "ActionScreenQuickMenu", "ActionFeatureButtons", "MainScheduler", "WebViewController",
            "TasksDetailVC", "TaskListVC", "AddNewTaskVC", "EmployeePreviewCardController", "GroupCheckinController", "UndoCardController",
            "NeedsUpdateEditor", "PinHistoryController", "ProposalController", "AddProposalPopup",
            // records
            "NotesController", "NotesPopup", "NotesManager", "AttachmentSection", "AttachmentPopup", "AttachmentPreviewPopup",
            "FormListController", "FormsController", "DocumentsListView", "SolarDesignRequestManager", "CreateDesignRequestPopup",
            "CreateReceiptCapture",
            // lists and filters
            "ListController", "FilterController", "FilterPopupOld", "ApptFilter", "FilterHandler", "QuickFilter", "CommonFiltersPopup",
            "MyAreasWidget",
            // notifications and chat
            "NotificationsController", "NotificationSwipeController", "FirebaseInit", "AddNotificationController", "AnnocementVC",
            "ChatUserListHandler", "ChatChannelWindow", "CreateChat", "ChannelInfo", "ChatInAppNotifier", "ChatSSE",
            // dashboard
            "DashBoardWidgetsController", "WidgetViewManager", "Summary", "Statistics", "Chart", "Comission", "SalesFunnel", "Goals",
            "StatRatio", "KnockingSchedule", "CalendarAvailability", "ShiftControls", "ProgressWidgetController", "CompletionController",
            "MetricsListVC", "SalesMetricsButton", "TodayCardController", "EndShiftWindow", "EndShiftScreen", "PunchClock",
            "MayDayDashboard", "MyDaySchedule",
            // gamification
            "GamificationConfigurationAPIManager", "GamificationInitialiser", "GamificationAlgorithmManager",
            "GamificationIndividualDataManager", "CanvasStatisticsManager", "CanvasStatisticsAPIManager", "GraphValuesDerivationManager",
            "GameplanManager", "GameplanDataManager", "GameplanParentEnableManager", "GoalsWidgetManager", "GoalsUIManager",
            "GoalsPanelManager", "BarGraphsManager", "MetricsContainerPanelManager", "EODDistributionManager", "CoreDataManager",
            "LeaderboardController", "CompetitionSection", "ActiveCompeitionContainer", "HistoryContainer", "InvitesContainer",
            "UpcomingTournamentContainer", "CreateCompetitionPanel", "ScoreboardContainer",
            // board, profile, settings
            "JobsKanbanBoard", "ChangeJobStatusPopup", "AdvancedFilterPopup", "ProfileManager", "IntroCardController",
            "IntroCardAttachment", "SectionPopupController", "BizcardQRController", "SettingsUI", "OAuthController", "LMSLauncher",
        };

        public static readonly string[] Lms =
        {
            "EventSystem", "NativeKeyboardManager", "Notification", "Sysalin.LMS.LMS", "LMSMainView", "CourseViewUI", "LessonSectionUI",
            "EnrollCourseView", "ReviewPopup", "CourseCompletionPopup", "WebViewController", "LoadingLayer", "LessonsContainer",
            "ReviewContainer", "StudentContainer", "CourseDisplayHeader", "StarRatingDisplay", "VideoURLManager",
        };

        /// <summary>Components that the code looks up on the object that a field references ("Type.field").</summary>
        public static readonly Dictionary<string, string[]> Extras = new Dictionary<string, string[]>
        {
            { "LoginController.remember", new[] { "UI.ColorToggle" } },
            { "TMP_Dropdown_Modified.defaultPrefab", new[] { "ImageLoader" } },
            { "TMP_Dropdown_Modified.selectedPrefabContainerBackground", new[] { "Image" } },
            { "MarkerData.notInterested", new[] { "^LabelSetter" } },
        };

        /// <summary>Components ("Name") and named children ("/Name") that a component's code looks up beside or under itself.</summary>
        public static readonly Dictionary<string, string[]> Parts = new Dictionary<string, string[]>
        {
            { "OnlineMaps", new[] { "OnlineMapsTileSetControl", "OnlineMapsLocationService", "OnlineMapsCameraOrbit", "OnlineMapsMarker3DManager", "SmoothZoomOnMouseEvents" } },
            { "UIModalTweenerController", new[] { "/ContentArea" } },
            { "UIModalAnimationController", new[] { "/ContentArea", "Animator" } },
            { "AutoAspectRatioFitter", new[] { "AspectRatioFitter", "Image" } },
            { "CircleSliderA", new[] { "Image" } }, { "ImageFillStartManager", new[] { "Image" } }, { "SimpleProgress", new[] { "Image" } },
            { "CompetitionTab", new[] { "Button", "ObjectHighlightOnHover" } },
            { "CourseViewUI", new[] { "CanvasGroup" } }, { "LessonSectionUI", new[] { "CanvasGroup" } }, { "EndShiftStatBlock", new[] { "CanvasGroup" } },
            { "PinnedFeatureButton", new[] { "CanvasGroup" } }, { "UIEffectPlayer", new[] { "CanvasGroup" } }, { "UIElementBubble", new[] { "CanvasGroup" } },
            { "UIAdvanceDrawer", new[] { "CanvasGroup" } }, { "DraggableSectionItem", new[] { "CanvasGroup", "LayoutElement" } },
            { "DragEventForward", new[] { "ScrollRect" } }, { "DragSupportForScrollRect", new[] { "ScrollRect" } },
            { "EndShiftWindow", new[] { "EndShiftWindowAnimation" } }, { "FilterTabBase", new[] { "IsMouseInsideRect" } },
            { "GridCellSizeFitter", new[] { "GridLayoutGroup" } }, { "JobCardDragSupport", new[] { "JobCard" } },
            { "LeaderboardWidget", new[] { "DoubleTapActivationScript" } }, { "StatisticsChartWidget", new[] { "DoubleTapActivationScript" } },
            { "NotificationSwipeController", new[] { "LoopListView2" } }, { "PathManager", new[] { "Polyline" } }, { "PressedBtn", new[] { "Button" } },
            { "SelectedPictureView", new[] { "ImageLoader" } }, { "StatManager", new[] { "ExitManager" } }, { "SysalinForms", new[] { "FormComponents" } },
            { "UIHover", new[] { "Image", "TextMeshProUGUI" } }, { "WidgetBase", new[] { "WidgetViewManager" } },
        };

        /// <summary>Registers the scenes in build order: 0 = login, "MapScene", "LMS".</summary>
        public static void Register()
        {
            SceneManager.Register("Login", () => new SceneBuilder(Extras, Parts).Build(Login));
            SceneManager.Register("MapScene", () => new SceneBuilder(Extras, Parts).Build(Map));
            SceneManager.Register("LMS", () => new SceneBuilder(Extras, Parts).Build(Lms));
        }
    }
}
