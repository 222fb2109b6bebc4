// Stand-in of the Unity player: the three scenes of the build, as lists of the app's component types
// (the project has no scene files; these take their place).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Scenes
    {
        /// <summary>A fade's window saved faded out (its canvas group at alpha 0, which the fade raises): its contents start with the
        /// scene but are not seen until the fade shows them.</summary>
        static readonly string[] FadedOut = { "CanvasGroup{m_Alpha:0}", "UiFadeAlpha{canvasGroup:'='}" };

        /// <summary>One of the intro card's section forms (bio, video, slideshow): closed at start, in the add-section popup.</summary>
        static readonly string[] SectionForm = { "SectionPopupController", "-", ">addSectionUI" };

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
            "Camera", "OnlineMaps", "FingersScript", "MapGesturesController", "MapWindowManager", "MapMover", "OrientationMapRedraw", "CameraScaler",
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
            "NotificationsController", "FirebaseInit", "AddNotificationController", "AnnocementVC",
            "ChatUserListHandler", "ChatChannelWindow", "CreateChat", "ChannelInfo", "ChatInAppNotifier", "ChatSSE",
            // dashboard
            "DashBoardWidgetsController", "WidgetViewManager", "Summary", "Statistics", "Chart", "Comission", "SalesFunnel", "Goals",
            "StatRatio", "KnockingSchedule", "CalendarAvailability", "ShiftControls", "ProgressWidgetController", "CompletionController",
            "MetricsListVC", "SalesMetricsButton", "TodayCardController", "EndShiftScreen", "PunchClock",
            "MayDayDashboard", "MyDaySchedule", "WidgetBg",
            // gamification
            "GamificationConfigurationAPIManager", "GamificationInitialiser", "GamificationAlgorithmManager",
            "GamificationIndividualDataManager", "CanvasStatisticsManager", "CanvasStatisticsAPIManager", "GraphValuesDerivationManager",
            "GameplanManager", "GameplanDataManager", "GameplanParentEnableManager", "GoalsWidgetManager", "GoalsUIManager",
            "GoalsPanelManager", "BarGraphsManager", "MetricsContainerPanelManager", "EODDistributionManager", "CoreDataManager",
            "LeaderboardController", "CompetitionSection", "ActiveCompeitionContainer", "HistoryContainer", "InvitesContainer",
            "UpcomingTournamentContainer", "CreateCompetitionPanel", "ScoreboardContainer",
            // board, profile, settings
            "JobsKanbanBoard", "ChangeJobStatusPopup", "AdvancedFilterPopup", "ProfileManager", "IntroCardController",
            "IntroCardAttachment", "BizcardQRController", "SettingsUI", "OAuthController", "LMSLauncher",
            // legacy screens: the older form window and forms list, attachments, the lead list and its filter panel
            "SysalinForms", "SimpleFormsListController", "AttachmentsController", "MainListScreen", "Filter.FilterControllerr",
        };

        public static readonly string[] Lms =
        {
            "EventSystem", "NativeKeyboardManager", "Notification", "Sysalin.LMS.LMS", "LMSMainView", "CourseViewUI", "LessonSectionUI",
            "EnrollCourseView", "ReviewPopup", "CourseCompletionPopup", "WebViewController", "LessonsContainer",
            "ReviewContainer", "StudentContainer", "VideoURLManager", "ImageLoadManager",
        };

        /// <summary>Components that the code looks up on the object that a field references ("Type.field").</summary>
        public static readonly Dictionary<string, string[]> Extras = new Dictionary<string, string[]>
        {
            { "LoginController.remember", new[] { "UI.ColorToggle" } }, { "ColorToggle.toggle", new[] { "=" } }, // a colour toggle colours its own toggle
            // navigation: the bottom bar's buttons highlight; settings: the toggles are colour toggles
            { "NavigationBar.connectedButton", new[] { "ObjectHighlightOnHover" } },
            { "NavigationMenu._uiModalTweenerController", new[] { "-" } }, { "MenuListView._uiModalTweenerController", new[] { "-" } }, // closed at start
            { "CustomerListView._uiModalTweenerController", new[] { "-" } }, { "SearchItemMenu._uiModalTweenerController", new[] { "-" } },
            { "NavigationController._noInternetBar", new[] { "-", "TextMeshProUGUI{m_text:'No internet connection'}" } }, // the banner's text
            { "MenuListView._loopListView2", new[] { "+LoadingListItem=LoadItem", "+ListViewRecord=MenuListRecord" } },
            { "SearchItemMenu._loopListView2", new[] { "+LoadingListItem=LoadItem", "+SearchRecord=SearchRecord" } },
            { "CustomerListView._loopListView2", new[] { "+CustomerRecord=CustomerRecord" } },
            { "AdvanceFilterPopup._dropdownPrefab", new[] { "UI.LabelSetter", "TMP_Dropdown" } }, { "AdvanceFilterPopup._dateTimePrefab", new[] { "UI.LabelSetter", "UI.DateInput" } },
            { "SettingsUI.enablePinLabels", new[] { "UI.ColorToggle" } }, { "SettingsUI.enableHomeOwnerLabels", new[] { "UI.ColorToggle" } },
            { "SettingsUI.dropPinOnTap", new[] { "UI.ColorToggle" } }, { "SettingsUI.editWindow", new[] { "UI.ColorToggle" } },
            { "SettingsUI.enableUsdaMapLayer", new[] { "UI.ColorToggle" } }, { "SettingsUI.pinOutline", new[] { "UI.ColorToggle" } },
            { "SettingsUI._quickSearchToggle", new[] { "UI.ColorToggle" } },
            { "TMP_Dropdown_Modified.defaultPrefab", new[] { "ImageLoader" } },
            { "TMP_Dropdown_Modified.selectedPrefabContainerBackground", new[] { "Image" } },
            { "TMP_Dropdown_Modified.selectedIconPrefab", new[] { "SelectedUserIcon" } },
            { "MarkerData.notInterested", new[] { "^LabelSetter" } },
            { "MarkerData.status", new[] { "^HorizontalLayoutGroup" } }, { "MarkerData.pinType", new[] { "^HorizontalLayoutGroup" } },
            { "MarkerData.notes", new[] { "^HorizontalLayoutGroup" } },
            { "MarkerData.dataObject", FadedOut }, // the pin's window (its dropdowns start with the scene)
            { "CustomField.inputField", new[] { "^HorizontalLayoutGroup" } },
            // map and pins
            { "BufferUploader.loadNumber", new[] { "^Image" } },
            { "PathTracer.otherPinPrefab", new[] { "UserPin" } }, { "PathTracer.myPinPrefab", new[] { "UserPin", "CompassDirection" } },
            { "AreaSpawner.container", new[] { "^Canvas" } }, { "ClusterSystem.container", new[] { "^Canvas" } },
            { "RadialMenu.piecePrefab", new[] { "TextMeshProUGUI" } },
            // areas: the manager's buttons start hidden
            { "AreaInteraction._addBtn", new[] { "-" } }, { "AreaInteraction._deleteBtn", new[] { "-" } }, { "AreaInteraction._editBtn", new[] { "-" } },
            // weather: the event list's item
            { "HailTraceController.mLoopListView", new[] { "+HailTraceListItem=HailTraceListItem" } },
            // map markers move their own rect
            { "Marker3d.rectTransform", new[] { "=" } }, { "Cluster3d.rectTransform", new[] { "=" } }, { "MapFollower.rectTransform", new[] { "=" } },
            { "Appt3d.rectTransform", new[] { "=" } }, { "Owner3d.rectTransform", new[] { "=" } }, { "AreaPoint.rectTransform", new[] { "=" } },
            // tasks, chat, notifications (N–P): list item prefabs
            { "TaskListVC._loopListView2", new[] { "+TaskItemListTVC=TasksListTVC" } },
            // the date and time picker's wheels
            { "DateTimePicker.hoursScroll", new[] { "+WheelItem=ItemId" } },
            { "DateTimePicker.minuteScroll", new[] { "+WheelItem=ItemId" } },
            { "DateTimePicker.amPmScroll", new[] { "+WheelItem=ItemId" } },
            { "DateTimePicker.monthScroll", new[] { "+WheelItem=ItemId" } },
            { "DateTimePicker.daysScroll", new[] { "+WheelItem=ItemId" } },
            { "DateTimePicker.yearScroll", new[] { "+WheelItem=ItemId" } },
            { "TasksDetailVC._loopListView2Detail", new[] { "+TaskItemPrebs 1=TaskItemTVC" } },
            { "ChatUserListHandler.chatContentWindow", new[] { "LoopListView2", "+Chat User Prefab=ChatUserListItemController" } }, // rows sit in the content
            { "NotificationsController.mLoopListView", new[] { "+PullDownPrefab=PullToUpdateItem", "+NotificationsItemPrefab 1=NotificationsItem", "NotificationSwipeController", "ScrollRect" } },
            { "NotificationsController.numberOfNotificatons", new[] { "^Image" } }, // the counter sits in a badge that hides at zero
            { "DragEventHelperScript.leftIcon", new[] { "-" } }, { "DragEventHelperScript.rightIcon", new[] { "-" } }, // a row's swipe icons show while it is dragged
            // records (I–M): list item prefabs
            { "NotesController._loopListView2", new[] { "+NoteRecord=NoteRecord" } },
            { "AttachmentSection._loopListView2", new[] { "+AttachmentListRecord=AttachmentListRecord" } },
            { "DocumentsListView._loopListView2", new[] { "+DocumentListRecord=DocumentListRecord" } },
            { "AttachmentPopup.uploadButton", new[] { "TextMeshProUGUI" } },
            { "JobBoardCardsContainer._cardListView", new[] { "+JobCard=JobCard,JobCardDragSupport" } },
            { "JobsKanbanBoard._boardColumnContainer", new[] { "^ScrollRect" } },
            { "ChangeJobStatusPopup.salesRepDropdown", new[] { "/Lable=TextMeshProUGUI", "/Dropdown=TMP_Dropdown" } },
            { "AdvancedFilterPopup._userInputPrefab", new[] { "/Lable=TextMeshProUGUI", "/Dropdown=TMP_Dropdown" } },
            // list screen: rows of pins and appointments (prefab 0) and of areas (prefab 1)
            { "ListController.listView", new[] { "+MarkerRow=MarkerDynamicScroll", "+AreaRow=AreaDynamicScroll" } },
            { "MyAreasWidget.mLoopListView", new[] { "+PullDownPrefab=PullToUpdateItem", "+WidgetAreaList=MyAreaItem" } },
            // filter tabs: the chip each shows for a chosen option
            { "PinFilterTab.selectedOptionPrefab", new[] { "Image", "/Icon=Image", "/Letter=TextMeshProUGUI" } },
            { "SalesFilterTab.selectedOptionPrefab", new[] { "ImageLoader", "/Letter=TextMeshProUGUI" } },
            { "TeamFilterTab.selectedOptionPrefab", new[] { "ImageLoader", "/Letter=TextMeshProUGUI" } },
            { "Search.selectedOptionPrefab", new[] { "/Text=TextMeshProUGUI" } }, { "MyDayFilterTab.selectedOptionPrefab", new[] { "/Text=TextMeshProUGUI" } },
            { "AppointmentFilterTab.selectedOptionPrefab", new[] { "/Text=TextMeshProUGUI" } }, { "JobStatusFilterTab.selectedOptionPrefab", new[] { "/Text=TextMeshProUGUI" } },
            { "DatesFilterTab.selectedOptionPrefab", new[] { "/Text=TextMeshProUGUI" } },
            // card: the modal and the quick menu start closed; notes list items
            { "ActionScreen._uiModalAnimationController", new[] { "-" } },
            { "ActionScreenQuickMenu._loopListView2", new[] { "+SavedNotes=NoteItem" } },
            { "GroupCheckinController.userPrefab", new[] { "GroupCheckInUserItem" } },
            // calendar sync: the sign-in buttons
            { "OAuthController._googleSignInButton", new[] { "UnityEngine.UI.Button" } }, { "OAuthController._microsoft365SignInButton", new[] { "UnityEngine.UI.Button" } },
            // punch clock and shifts: the end-of-shift window is the screen that a shift's end shows
            { "EndShiftScreen.screen", new[] { "EndShiftWindowAnimation", "EndShiftWindow", "-" } },
            { "PunchClock.timerText", new[] { "^Image" } }, // the timer sits in its own box
            { "TodayCardController.toEnable", new[] { "-" } }, { "TodayCardController.toEnable2", new[] { "-" } }, // overtime highlights start off
            // My Day: a row's description sits in its own box
            { "DashboardAppointmentsController.desc", new[] { "^Image" } },
            { "OwnerFilterPrefab.selectOptionPrefab", new[] { "UnityEngine.UI.Toggle" } }, // homeowner filters: an option is a toggle
            { "PermitDataDisplayController.loopListViewPermitScreen", new[] { "+PermitListRecord=PermitDataListPrefab" } }, // an owner's permits: rows
            { "PermitDataDisplayController.classifierPrefab", new[] { "TextMeshProUGUI" } }, // and a permit's types
            { "AddProposalPopup.window", new[] { "=" } }, // the popup shows itself (its Start reads the proposal types then)
            { "EmployeePreviewCardController.profileImage", new[] { "AutoAspectRatioFitter" } },
            { "EmployeePreviewCardController.bannerImage", new[] { "AutoAspectRatioFitter" } },
            { "EmployeePreviewCardController.QRBannerImage", new[] { "AutoAspectRatioFitter" } },
            // profile and intro card: pictures keep their aspect ratio; the card's section rows
            { "IntroCardController.bannerImage", new[] { "AutoAspectRatioFitter" } },
            { "IntroCardController.QRbannerImage", new[] { "AutoAspectRatioFitter" } },
            { "IntroCardController.profilePicture", new[] { "AutoAspectRatioFitter" } },
            { "IntroCardController.sectionItemPrefab", new[] { "SectionItem", "DraggableSectionItem" } }, // a section is dragged to reorder it
            // the section forms and their dropdown sit in the add-section popup, and it in the popups' window (that CloseAllPopups hides)
            { "IntroCardController.bioSection", SectionForm }, { "IntroCardController.videoSection", SectionForm }, { "IntroCardController.slideshowSection", SectionForm },
            { "SectionPopupController.imagePrefab", new[] { "Slides" } },
            { "IntroCardController.addSectionUI", new[] { "ContentSizeFitter", "-", ">popupUI" } }, { "IntroCardController.sectionDropdown", new[] { ">addSectionUI" } },
            { "IntroCardAttachment.profilePicture", new[] { "AutoAspectRatioFitter" } },
            { "IntroCardAttachment.bannerPicture", new[] { "AutoAspectRatioFitter" } },
            // version check: the update dialog (its text and buttons) and the badge (its button opens the dialog) start hidden
            { "VersionUpdateController.updatePopup", new[] { "-", "/text=TextMeshProUGUI{m_text:'A new version of the app is available.'}",
                "/updateButton=UnityEngine.UI.Button{m_OnClick:'@VersionUpdateController.UpdateApp'}", "/updateButton/label=TextMeshProUGUI{m_text:'Update'}",
                "/laterButton=UnityEngine.UI.Button{m_OnClick:'@VersionUpdateController.Later'}", "/laterButton/label=TextMeshProUGUI{m_text:'Later'}",
                "/closeButton=UnityEngine.UI.Button{m_OnClick:'@VersionUpdateController.Close'}", "/closeButton/label=TextMeshProUGUI{m_text:'Close'}" } },
            { "VersionUpdateController.updateAvailable", new[] { "-", "UnityEngine.UI.Button{m_OnClick:'@VersionUpdateController.ShowUpdateDialog'}", "/label=TextMeshProUGUI{m_text:'Update available'}" } },
            // LMS: list item prefabs; a search bar's typing and reset button
            { "LMSMainView.courseDisplayButton", new[] { "prefab" } }, { "LMSMainView._courseEnrolledButton", new[] { "prefab" } },
            { "Searchbar.inputField", new[] { "AdvancedInputField{OnValueChanged:'@Searchbar.OnTyping'}" } }, { "Searchbar.resetButton", new[] { "UnityEngine.UI.Button{m_OnClick:'@Searchbar.OnReset'}" } },
            { "LMSMainView._inprogressCourseLoopListView2", new[] { "+EnrolledCourseButton=EnrolledCourseButton", "-" } },
            { "LMSMainView._completedCourseLoopListView2", new[] { "+EnrolledCourseButton=EnrolledCourseButton", "-" } },
            { "ReviewContainer._loopListView2", new[] { "+ReviewDisplayUnit=ReviewDisplayUnit" } },
            { "StudentContainer._loopListView2", new[] { "+StudentEnrollmentUnit=StudentEnrollmentUnit" } },
            // dashboard: the summary's sortable header cells, the metrics lists' items
            { "Summary._labels", new[] { "^Button", "^ObjectHighlightOnHover" } }, { "Summary._canvasRowParent", new[] { "/Header" } },
            { "MetricsListVC._metricTypeLoopList", new[] { "+MetricsItemPrefabTVC=MetricsItemTVC" } },
            { "MetricsListVC._metricsitemLoopList", new[] { "+MetricsItemListTVC=MetricsItemListTVC" } },
            // competitions: list item prefabs
            { "ActiveCompeitionContainer._loopListView2", new[] { "+ChallengeAndTournamentButton=CompetitionTab" } },
            { "HistoryContainer._loopListView2", new[] { "+ChallengeAndTournamentButton=CompetitionTab" } },
            { "InvitesContainer._loopListView2", new[] { "+ChallengeAndTournamentButton=CompetitionTab" } },
            { "UpcomingTournamentContainer._loopListView2", new[] { "+ChallengeAndTournamentButton=CompetitionTab" } },
            { "ScoreboardContainer._participantScrollView", new[] { "+ParticipantStatusTab=UserScoreTab" } },
            { "ScoreboardContainer._invitesScrollView", new[] { "+InviteStatusTab=InviteStatusTab", "-" } }, // a tab page, closed until chosen
            // legacy screens: row and field prefabs laid out as their code reads them (children by index or by name)
            { "SimpleFormsListController.SimpleFormsListPrefab", new[] { "Button", "/Icon", "/Title=Text", "/Subtitle=Text" } },
            { "FormComponents.TextPrefab", new[] { "ComponentIdentifier", "/Label=TextMeshProUGUI", "/Input=AdvancedInputField" } },
            { "FormComponents.ParagraphPrefab", new[] { "ComponentIdentifier", "/Label=TextMeshProUGUI", "/Input=AdvancedInputField" } },
            { "FormComponents.DropdownPrefab", new[] { "ComponentIdentifier", "/Label=Text", "/Input=Dropdown" } },
            { "FormComponents.SwitchPrefab", new[] { "ComponentIdentifier", "/Label=Text", "/Input=Toggle" } },
            { "FormComponents.FileChooserPrefab", new[] { "ComponentIdentifier", "/Label=Text", "/Previews", "/Previews/Viewport", "/Previews/Viewport/Grid=ContentSizeFitter", "/Add", "/Refresh=Button" } },
            { "FormComponents.ImagePrefab", new[] { "/Image=Image,SetImage" } },
            { "AttachmentsController.AttachmentTypePrefab", new[] { "/Label=Text" } },
            { "AttachmentsController.AttachmentItemPrefab", new[] { "/Thumbnail=Image,SetImage", "/Properties", "/Properties/Label=Text", "/Properties/Size",
                "/Properties/Size/Key", "/Properties/Size/Value=Text", "/Properties/Creator", "/Properties/Creator/Key", "/Properties/Creator/Value=Text", "/Properties/Date=Text" } },
            { "MainListScreen.ListItemPrefab", new[] { "Button", "/title=Text", "/author", "/author/text=Text", "/About", "/About/location", "/About/location/text=Text",
                "/About/date", "/About/date/text=Text", "/About/phone", "/About/phone/text=Text" } },
            { "FilterControllerr.FilterTextPrefab", new[] { "/Label=Text", "/Input=InputField", "/Input/Placeholder=Text" } },
            { "FilterControllerr.FilterDropDownPrefab", new[] { "/Label=Text", "/Input=Dropdown" } },
            // GPS trail: the location tracer draws its own line, not the trail's polyline
            { "PathTracer.line", new string[0] },
            // section tabs: each tab's button highlights; pickers and popups open over their screen (their tweener is their own)
            { "UISectionController.connectedButton", new[] { "ObjectHighlightOnHover" } },
            { "UserMultiPicker.userPrefab", new[] { "UnityEngine.UI.Button{m_OnClick:'@UserSelectToggle.Toggle'}" } }, // a picker's row: pressing it (un)picks it
            { "UserMultiPicker._popupAnimationController", new[] { "=" } }, { "CustomDate.customDateWind", new[] { "=" } },
            { "DateTimePicker.mainWindow", new[] { "-" } }, { "IntroCardController.introCardUI", new[] { "-" } }, { "EmployeePreviewCardController._uiModalTweenerController", new[] { "-" } },
            { "OwnerFilterController._uiModalTweenerController", new[] { "-" } }, { "CreateDesignRequestPopup._uiModalTweenerController", new[] { "-" } },
            { "CreateReceiptCapture._uiAnimationPlayer", new[] { "-" } },
            { "NotesPopup._uIModalTweenerController", new[] { "-" } }, { "AttachmentSection._uiModalTweenerController", new[] { "-" } },
            { "NotificationsController._uiModalTweenerController", new[] { "-" } },
            { "AddNotificationController._uiModalTweenerController", new[] { "-" } }, { "OwnerInfoDisplayController.uIModalTweenerController", new[] { "-" } },
            { "PermitDataDisplayController.uIModalTweenerController", new[] { "-" } }, { "AreaData.dataObject", new[] { "-" } },
            // map side: the estimate's body and its loading sign, the search box, the attachment popup
            { "SunroofEstimator.body", new[] { "-" } }, { "SunroofEstimator.loading", new[] { "-" } },
            { "SearchPanel.searchPanel", new[] { "-" } }, { "SearchPanel.searchUIButton", new[] { "UnityEngine.UI.Button{m_OnClick:'@SearchPanel.SwitchView'}" } }, { "AttachmentPopup._uiModalTweenerController", new[] { "-" } }, { "AttachmentPopup.tagsDropdown", new[] { "^HorizontalLayoutGroup" } },
            { "AnnocementVC.announcementHoldertvc", new[] { "prefab" } }, // an announcement card is made from it
            // areas: the edit panel's name, description, team switch, rep and team sit in the fades that edit mode shows (the rep and
            // team fades are saved faded out, so that their dropdowns start with the scene and apply the area's reps on its first edit)
            { "AreaInteraction.areaLabelEditAlpha", new[] { "-" } }, { "AreaInteraction.areaDescrEditAlpha", new[] { "-" } }, { "AreaInteraction.teamToggleAlpha", new[] { "-" } },
            { "AreaInteraction.areaLabelName", new[] { ">areaLabelEditAlpha" } }, { "AreaInteraction.areaDescrEdit", new[] { ">areaDescrEditAlpha" } },
            { "AreaInteraction.teamToggle", new[] { ">teamToggleAlpha" } }, { "AreaInteraction.salesRepEdit", new[] { ">areaSalesEditAlpha" } },
            { "AreaInteraction.teamEdit", new[] { ">teamEditAlpha" } }, { "AreaInteraction.areaSalesEditAlpha", FadedOut },
            { "AreaInteraction.teamEditAlpha", FadedOut },
            // weather: the weather mode's panel (flipped on by the mode) holds the filters; the settings (dates, sliders) open from it
            { "HailTraceController.objectsToToggle", new[] { "-" } },
            { "ChipController.chipText", new[] { ">chipSelectButton" } }, // a chip's label sits on its button
            { "HailTraceController.meteorologistToggle", new[] { ">objectsToToggle0" } }, { "HailTraceController.algorithmToggle", new[] { ">objectsToToggle0" } },
            { "HailTraceController.windSpeedToggle", new[] { ">objectsToToggle0" } }, { "HailTraceController.tornadoToggle", new[] { ">objectsToToggle0" } },
            { "HailTraceController.startDate", new[] { ">objectsToToggle0", "-" } }, { "HailTraceController.endDate", new[] { ">objectsToToggle0", "-" } },
            { "HailTraceController.radiusSlider", new[] { ">objectsToToggle0", "-" } }, { "HailTraceController.hailSizeSlider", new[] { ">objectsToToggle0", "-" } },
            { "HailTraceController.radius", new[] { ">objectsToToggle0/radiusSlider" } }, { "HailTraceController.radiusText", new[] { ">objectsToToggle0/radiusSlider" } },
            { "HailTraceController.minHailSize", new[] { ">objectsToToggle0/hailSizeSlider" } }, { "HailTraceController.hailSizeText", new[] { ">objectsToToggle0/hailSizeSlider" } },
            { "GroupCheckinController.groupCheckinUI", new[] { "-" } }, { "NeedsUpdateEditor.updateScreen", new[] { "-" } }, { "FormListController.formsWindow", new[] { "-" } },
            { "PinWizard.bgScreem", new[] { "-" } }, { "PinWizard.firstName", new[] { "^HorizontalLayoutGroup" } }, { "PinWizard.notes", new[] { "^HorizontalLayoutGroup" } },
            { "SwipeMenuVC.scrollbar", new[] { "UnityEngine.UI.Scrollbar" } }, // the announcements' pager snaps its scrollbar
            { "AdvanceFilterPopup._uiModalTweenerController", new[] { "-" } },
            // gameplan: its page holds the panel of tiles that the app shows once the data are in, and beside it the rep and date
            // pickers, the loader and the goal and profile panels that the app switches (the panel's Hide switches its children off
            // before a picker could start, its Show switches them all on again); the profile's financial goal is in the goal panel
            { "GameplanDataManager.gameplanPanel", new[] { ">GameplanParentEnableManager" } }, { "GameplanDataManager.loader", new[] { ">GameplanParentEnableManager" } },
            { "GameplanDataManager.userDropdown", new[] { ">GameplanParentEnableManager" } }, { "GameplanDataManager.userDropdownLabel", new[] { ">GameplanParentEnableManager" } },
            { "GameplanDataManager.monthDropdown", new[] { ">GameplanParentEnableManager" } }, { "GameplanDataManager.dateInput", new[] { ">GameplanParentEnableManager" } },
            { "GameplanDataManager.hasProfilePanel", new[] { ">GameplanParentEnableManager" } }, { "GameplanDataManager.noProfilePanel", new[] { ">GameplanParentEnableManager" } },
            { "GameplanDataManager.noSetterPanel", new[] { ">GameplanParentEnableManager" } }, { "GameplanDataManager.financialGoalPanel", new[] { ">GameplanParentEnableManager" } },
            { "ProfileManager.financialGoalsGameplan", new[] { ">GameplanParentEnableManager/financialGoalPanel" } },
            { "LoadingScreenManager.loadingScreen", new[] { "/logo=Image", "/loadingText=TextMeshProUGUI" } }, // the loading screen's logo and text fade with it
            { "CreateChat.selfUiFadeAlpha", new[] { "=" } }, // the new-chat window fades itself out once the chat is made
            { "OwnerPopup.permitDataButton", new[] { "UnityEngine.UI.Button{m_OnClick:'@OwnerPopup.OnPermitDataButtonClick'}" } }, // homeowners: the popup's permits button
            { "OwnerPopup.ownerMenu", new[] { "/dropPinButton=UnityEngine.UI.Button{m_OnClick:'@MarkerPlacer.ShowMenuFromOwners'}", "/dropPinButton/label=TextMeshProUGUI{m_text:'Drop a pin'}" } }, // and its wheel's pin button
            { "AreaSpawner.areaPin", new[] { "prefab" } }, // areas: the corner that an area's points are made from (no corner lies in the scene at the screen's centre)
            { "NotificationsItem.readBtn", new[] { "RectTransform{m_AnchoredPosition:{x:-400,y:0}}" } }, // notifications: a row's read button at its left, delete at its right
            { "NotificationsItem.deleteBtn", new[] { "RectTransform{m_AnchoredPosition:{x:400,y:0}}" } },
            { "AreaBuilder.drawArea", new[] { "RectTransform{m_AnchoredPosition:{x:540,y:960},m_SizeDelta:{x:1080,y:1920}}" } }, // areas: the lasso draws anywhere on the screen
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
            { "CourseViewUI", new[] { "CanvasGroup", "-" } }, { "LessonSectionUI", new[] { "CanvasGroup", "-" } }, { "EndShiftStatBlock", new[] { "CanvasGroup" } },
            { "PinnedFeatureButton", new[] { "CanvasGroup" } }, { "UIEffectPlayer", new[] { "CanvasGroup" } }, { "UIElementBubble", new[] { "CanvasGroup" } },
            { "UIAdvanceDrawer", new[] { "CanvasGroup" } }, { "DraggableSectionItem", new[] { "CanvasGroup", "LayoutElement" } },
            { "DragEventForward", new[] { "ScrollRect" } }, { "DragSupportForScrollRect", new[] { "ScrollRect" } },
            { "EndShiftWindow", new[] { "EndShiftWindowAnimation" } }, { "FilterTabBase", new[] { "IsMouseInsideRect" } },
            { "GridCellSizeFitter", new[] { "GridLayoutGroup" } }, { "JobCardDragSupport", new[] { "JobCard" } },
            { "LeaderboardWidget", new[] { "DoubleTapActivationScript" } }, { "StatisticsChartWidget", new[] { "DoubleTapActivationScript" } },
            { "NotificationSwipeController", new[] { "LoopListView2" } }, { "PathManager", new[] { "Polyline" } }, { "PressedBtn", new[] { "Button" } },
            { "SelectedPictureView", new[] { "ImageLoader" } }, { "StatManager", new[] { "ExitManager" } }, { "SysalinForms", new[] { "FormComponents" } },
            // LMS: the course and lesson views and the review popup start closed; the review and student lists are tab
            // pages of the course view; the lesson list is shared by the course view and the lesson view.
            // profile: the business-card QR page is closed at start (its page opens it)
            { "BizcardQRController", new[] { "-" } },
            // forms: file fields find the attachment popup two levels up (on the form window)
            { "FormsController", new[] { "AttachmentPopupLink" } },
            // list screen: a page of its own, closed while the map shows (opening it switches the map's filters to list mode)
            { "ListController", new[] { "-" } },
            // job board: its popups open over the board
            { "ChangeJobStatusPopup", new[] { "-" } }, { "AdvancedFilterPopup", new[] { "-" } },
            { "ReviewPopup", new[] { "-" } }, { "ReviewContainer", new[] { ">CourseViewUI", "-" } }, { "StudentContainer", new[] { ">CourseViewUI", "-" } },
            { "LessonsContainer", new[] { "LoopListView2", "+LessonButton=LessonButton", ">CourseViewUI" } },
            { "CatalogCourseButton", new[] { "UnityEngine.UI.Button{m_OnClick:'@CatalogCourseButton.OnClick'}" } }, // a course's or lesson's row opens it
            { "EnrolledCourseButton", new[] { "UnityEngine.UI.Button{m_OnClick:'@EnrolledCourseButton.Resume'}" } }, { "LessonButton", new[] { "UnityEngine.UI.Button{m_OnClick:'@LessonButton.OnClick'}" } },
            { "RadialMenu", new[] { "MapFollower", "-" } },
            { "UIHover", new[] { "Image", "TextMeshProUGUI" } },
            // dashboard: widget cards sit in a layout; progress and completion live on the home page, closed at start
            { "WidgetViewManager", new[] { "^VerticalLayoutGroup" } }, { "Goals", new[] { "^VerticalLayoutGroup" } },
            { "ProgressWidgetController", new[] { "-" } }, { "CompletionController", new[] { "-" } }, { "AddProposalPopup", new[] { "-" } }, { "OAuthController", new[] { "-" } }, { "WidgetBase", new[] { "WidgetViewManager" } },
            { "CompetitionSection", new[] { "-" } }, // competitions: the menu's "Competition" page, closed at start
            // legacy screens: closed until opened (the lead list and the filter panel load when they open)
            { "SimpleFormsListController", new[] { "-" } }, { "AttachmentsController", new[] { "-" } }, { "MainListScreen", new[] { "-" } }, { "FilterControllerr", new[] { "-" } },
            // the menu's other pages (closed at start) and the screens that sit on a page
            { "MayDayDashboard", new[] { "-" } }, { "LeaderboardController", new[] { "-" } }, { "ChatUserListHandler", new[] { "-" } }, { "JobsKanbanBoard", new[] { "-" } },
            { "ActiveCompeitionContainer", new[] { ">CompetitionSection" } }, { "HistoryContainer", new[] { ">CompetitionSection" } },
            { "InvitesContainer", new[] { ">CompetitionSection" } }, { "UpcomingTournamentContainer", new[] { ">CompetitionSection" } },
            { "ScoreboardContainer", new[] { ">CompetitionSection" } }, { "CreateCompetitionPanel", new[] { ">CompetitionSection" } },
            { "MyDaySchedule", new[] { ">MayDayDashboard" } }, // My Day: the day schedule is on the My Day page
            // profile: the profile page (closed; its button opens it) holds the profile's fields and the rep's schedules, while the
            // manager loads the profile at start; gameplan: its page (closed; its button opens it, and it reloads on each opening)
            { "ProfileManager", new[] { "/profilePage=-", "/expGroup=ToggleGroup", "/speedGroup=ToggleGroup", "<profilePage" } }, { "KnockingSchedule", new[] { ">ProfileManager/profilePage" } },
            { "CalendarAvailability", new[] { ">ProfileManager/profilePage" } }, { "GameplanParentEnableManager", new[] { "-" } },
            { "GameplanDataManager", new[] { "<gameplanPanel" } }, { "MetricsContainerPanelManager", new[] { ">GameplanParentEnableManager" } },
            { "BarGraphsManager", new[] { ">GoalsWidgetManager/goalsPanel" } }, // the goals widget's graphs show in its panel once its data are in
            { "GoalsUIManager", new[] { ">GoalsWidgetManager" } }, // gamification: the widget's goals, achievements and badges switch
            // pickers open when asked; the date and time picker's wheels sit in its window
            { "UserMultiPicker", new[] { "-" } }, { "CustomDate", new[] { "-" } }, { "DateTimePicker", new[] { "<mainWindow" } },
            // popups and cards whose window opens them (their contents sit in it; closed at start)
            { "IntroCardController", new[] { "<introCardUI", "Canvas" } }, { "EmployeePreviewCardController", new[] { "<_uiModalTweenerController" } },
            { "OwnerFilterController", new[] { "<_uiModalTweenerController" } }, { "CreateDesignRequestPopup", new[] { "<_uiModalTweenerController" } },
            { "CreateReceiptCapture", new[] { "<_uiAnimationPlayer" } }, { "CommonFiltersPopup", new[] { "-" } },
            { "NotesPopup", new[] { "<_uIModalTweenerController" } }, { "Confirmation", new[] { "<_uIModalTweenerController" } },
            { "ActionScreen", new[] { "<_uiModalAnimationController" } }, { "MainScheduler", new[] { "<_uiModalTweenerController" } }, { "AttachmentSection", new[] { "<_uiModalTweenerController" } },
            { "ActionScreenQuickMenu", new[] { "-", ">ActionScreen/_uiModalAnimationController" } }, { "EnrollCourseView", new[] { "<drawer" } }, // the card's quick menu sits in the card, a course's header in the enrol drawer
            // the map's popups: a pin's, an appointment's and an owner's texts sit in their wheels (the other wheels, and the owner list's parts, beside them)
            { "MarkerEdit", new[] { "<editMenu,radialMenu,subDispositionMenu" } }, { "Appt3dEdit", new[] { "<apptRadialMenu" } },
            { "OwnerPopup", new[] { "<ownerMenu,ownerListMenu,ownerPrefab,ownerListContent,openHomeOwnerInfoPopupButton,homeOwnerInfoPopupButtonText,buisnessName,buisnessGameObject" } },
            { "NotificationsController", new[] { "<_uiModalTweenerController" } },
            { "AddNotificationController", new[] { "<_uiModalTweenerController" } }, { "OwnerInfoDisplayController", new[] { "<uIModalTweenerController" } },
            { "PermitDataDisplayController", new[] { "<uIModalTweenerController" } }, { "AreaData", new[] { "<dataObject" } }, { "MarkerData", new[] { "<dataObject" } },
            { "SunroofEstimator", new[] { "<body,loading" } }, { "SearchPanel", new[] { "<searchPanel,searchUIButton" } },
            { "AttachmentPopup", new[] { "<_uiModalTweenerController" } }, { "AnnocementVC", new[] { "<_annoucnementHolder" } }, { "ChannelInfo", new[] { "-" } }, // its button in the chat window opens it
            { "GroupCheckinController", new[] { "<groupCheckinUI" } }, { "NeedsUpdateEditor", new[] { "<updateScreen" } }, { "FormListController", new[] { "<formsWindow" } },
            { "PinWizard", new[] { "<bgScreem" } }, { "MenuListView", new[] { "<_uiModalTweenerController" } }, { "CustomerListView", new[] { "<_uiModalTweenerController" } },
            { "SearchItemMenu", new[] { "<_uiModalTweenerController" } }, { "AdvanceFilterPopup", new[] { "<_uiModalTweenerController" } }, { "UserInfoSection", new[] { ">NavigationMenu/_uiModalTweenerController" } },
            { "PinFeaturesSection", new[] { ">NavigationMenu/_uiModalTweenerController" } }, { "OtherFeaturesSection", new[] { ">NavigationMenu/_uiModalTweenerController" } },
            // screens that a button shows (GameObject.SetActive) or that their own Open shows; the list's filter panel sits on the list page
            { "TaskListVC", new[] { "-" } }, { "AddNewTaskVC", new[] { "-" } }, { "ChatChannelWindow", new[] { "-" } }, { "SettingsUI", new[] { "-" } },
            { "FilterController", new[] { ">ListController" } }, { "CreateChat", new[] { "-" } }, { "FilterPopupOld", new[] { "-" } },
        };

        /// <summary>What the scene sets in a serialized field ("DeclaringType.field"): a count N for an array or list (N fresh
        /// elements), "*" for a UI element complete with its own references (a dropdown's caption and placeholder),
        /// {"field": value, …} for some fields of a UI or plugin element, "@Type.Method" for an event that the scene wires to that
        /// method, else JSON of the field's type.</summary>
        public static readonly Dictionary<string, string> Values = new Dictionary<string, string>
        {
            // navigation: the menu's built-in pages (index 0 = the default screen, the map), the bottom bar's sections
            { "NavigationMenu._arrayOfDevelopedFeatures", "[{Label:'Canvassing',IsDefaultPinned:true,Page:{}},{Label:'Competition',Page:'@CompetitionSection'},{Label:'My Day',Page:'@MayDayDashboard'}," +
                "{Label:'Leaderboard',Page:'@LeaderboardController'},{Label:'Learning',_onFeatureActive:'@LMSLauncher.Open'},{Label:'Chat',Page:'@ChatUserListHandler',_onFeatureActive:'@ChatUserListHandler.LoadUsers'}," +
                "{Label:'Job Board',Page:'@JobsKanbanBoard',_onFeatureActive:'@JobsKanbanBoard.openSalesBoard'},{Label:'Dispatch Board',Page:'@JobsKanbanBoard',_onFeatureActive:'@JobsKanbanBoard.openJobBoard'}]" },
            // the bottom bar: home (the default screen), the notification centre, quick search (shown by the setting)
            { "NavigationBar.sections", "[{OnSectionSelected:'@NavigationBar.OpenHome'},{OpenAlways:true,OnSectionSelected:'@NotificationsController.Open'},{OnSectionSelected:'@NavigationMenu.OpenCustomSearch'}]" },
            { "MenuListView.dropdown", "*" }, { "CustomerListView._searchTermsDropdown", "*" },
            // settings: the map providers (index 4 = Nearmap), the choices of the dropdowns (rotation lock in RotationLock's order)
            { "SettingsController.allMaps", "[{mapName:'Google',providerId:'google',MapTypes:['google.satellite','google.relief','google.terrain']}," +
                "{mapName:'ArcGIS',providerId:'arcgis',MapTypes:['arcgis.worldimagery','arcgis.worldstreetmap']},{mapName:'OpenStreetMap',providerId:'osm',MapTypes:['osm.mapnik']}," +
                "{mapName:'Apple Maps',providerId:'apple',MapTypes:['apple.standard','apple.satellite']},{mapName:'Nearmap',providerId:'nearmaps',MapTypes:['nearmaps.vertical']}]" },
            { "SettingsUI._mapTypeDropdown", "{m_CaptionText:{}}" },
            { "SettingsUI.mapResolution", "{m_Options:[{m_Text:'Normal'},{m_Text:'High'}]}" },
            { "SettingsUI.rotationLock", "{m_Options:[{m_Text:'Auto'},{m_Text:'Portrait'},{m_Text:'Landscape'}]}" },
            { "SettingsUI._themeDropdown", "{m_Options:[{m_Text:'Light'},{m_Text:'Dark'}]}" },
            { "SettingsUI.pinSize", "{m_MinValue:0.5,m_MaxValue:2,m_Value:1}" }, { "SettingsUI.homeOwnerSize", "{m_MinValue:0.5,m_MaxValue:2,m_Value:1}" },
            // job board: the columns sit in the board's scroll view (hidden while a board loads)
            { "JobsKanbanBoard.ChildScrollView", "'=_boardColumnContainerRow'" },
            // list screen: the search fields and the filter tabs the list reads by id
            { "ListController.searchOptions", "[{label:'First name',value:'firstname'},{label:'Last name',value:'lastname'},{label:'Address',value:'address1'},{label:'City',value:'city'}]" },
            { "FilterController.filters", "[{$type:'PinFilterTab',id:'pins1'},{$type:'SalesFilterTab',id:'uuid_setter',isCanvasser:true},{$type:'SalesFilterTab',id:'uuid_sales'}," +
                "{$type:'SalesFilterTab',id:'uuid_assigned'},{$type:'TeamFilterTab',id:'uuid_team'},{$type:'AppointmentFilterTab',id:'appt'},{$type:'JobStatusFilterTab',id:'jobs'}," +
                "{$type:'MyDayFilterTab',id:'myDay',subMenu:{arrayOfOptions:[{$type:'TaskFilter',filterID:'Appointments'},{$type:'TaskFilter',filterID:'Follow Up'},{$type:'TaskFilter',filterID:'Needs Status'}]}},{$type:'Search',id:'search',subMenu:{arrayOfOptions:[{$type:'SarchFilter'}]}},{$type:'DatesFilterTab',id:'start_date'},{$type:'DatesFilterTab',id:'end_date'}," +
                "{$type:'DatesFilterTab',id:'appt_start_date'},{$type:'DatesFilterTab',id:'appt_end_date'}]" },
            { "MarkerDynamicScroll.colors", "[{r:0.18,g:0.53,b:0.87,a:1},{r:0.98,g:0.55,b:0,a:1},{r:0.26,g:0.63,b:0.28,a:1}]" },
            // forms: a field prefab for each field type
            { "FormsController.formPrefabs", "[" + string.Join(",", new[] { "h1:H1Form", "p:PForm", "text:TextForm", "number:NumberForm", "decimal:DecimalsForm",
                "password:PasswordForm", "textarea:TextAreaForm", "file:FileForm", "select:DropdownForm", "yesno:SwitchForm", "checkbox:CheckBoxForm",
                "radio:RadioForm", "date:DateForm", "time:TimeForm" }.Select(p => p.Split(':')).Select(p => $"{{type:'{p[0]}',prefab:{{$type:'{p[1]}'}}}}")) + "]" },
            // profile: the experience and speed choices
            // the date and time picker: a 12-hour clock, a minute wheel of 1-minute steps
            { "DateTimePicker.hourMode", "12" }, { "DateTimePicker.minuteMode", "60" },
            { "DateTimePicker.hoursScroll", "{mSnapSlot:1}" }, { "DateTimePicker.minuteScroll", "{mSnapSlot:1}" },
            { "DateTimePicker.monthScroll", "{mSnapSlot:1}" }, { "DateTimePicker.daysScroll", "{mSnapSlot:1}" }, { "DateTimePicker.yearScroll", "{mSnapSlot:1}" },
            // list screen: the old filter popup's sort filter and place filters, which the filter handler fills
            { "FilterPopupOld.arrayOfAvailableFilters", "[{$type:'DropdownFilterContainerOld',filterDataOld:{filterName:'Sort by',filterId:'sortname'},dropdown:{m_Options:[{m_Text:'Date'},{m_Text:'Name '}]}}," +
                "{$type:'DropdownFilterContainerOld',filterDataOld:{filterName:'State',filterId:'state'},dropdown:{m_Options:[{m_Text:'All'}]}}," +
                "{$type:'DropdownFilterContainerOld',filterDataOld:{filterName:'County',filterId:'county'},dropdown:{m_Options:[{m_Text:'All'}]}}," +
                "{$type:'DropdownFilterContainerOld',filterDataOld:{filterName:'City',filterId:'city'},dropdown:{m_Options:[{m_Text:'All'}]}}]" },
            // quick filters: the common filter popup's filters (a chosen one shows as a chip)
            { "CommonFiltersPopup.arrayOfAvailableFilters", "[{$type:'DropdownFilter',filterName:'Pin type',dropdown:{m_Options:[{m_Text:'All'},{m_Text:'Not Home'},{m_Text:'Not Interested'}," +
                "{m_Text:'Call Back'},{m_Text:'Lead'},{m_Text:'Appointment'},{m_Text:'Sold'},{m_Text:'Do Not Knock'}]}},{$type:'DropdownFilter',filterName:'Created',dropdown:{m_Options:[{m_Text:'Any time'}," +
                "{m_Text:'Today'},{m_Text:'This week'},{m_Text:'This month'}]}}]" },
            // section tabs: each controller's pages (the scoreboard's invites page loads the invites when chosen)
            { "ScoreboardContainer._tabSectionController", "{sections:[{associatedPage:'=../_participantScrollView'},{associatedPage:'=../_invitesScrollView',OnSectionSelected:'@ScoreboardContainer.UpdateInviteBoard'}]}" },
            { "CourseViewUI._uiSectionController", "{sections:[{associatedPage:'@LessonsContainer'},{associatedPage:'@ReviewContainer'},{associatedPage:'@StudentContainer'}]}" },
            { "LMSMainView._searchbar", "{OnTypingSearch:'@LMSMainView.OnSearchTyping',OnResetSearch:'@LMSMainView.OnSearchReset'}" }, // LMS: the catalogue search
            { "LMSMainView._sectionController", "{sections:[{associatedPage:'=../courseCatalogParent'},{associatedPage:'=../_inprogressCourseLoopListView2'},{associatedPage:'=../_completedCourseLoopListView2'}]}" },
            { "CreateDesignRequestPopup._uiSectionController", "{sections:[{associatedPage:'=../_detailsSection'},{associatedPage:'=../_usageSection'},{associatedPage:'=../_designerSection'},{associatedPage:'=../_notesSection'}]}" },
            { "DesignRequestUsageSection._monthlyBillCalculationSection", "{sections:2}" },
            // events wired in the scene
            { "LoadingScreenManager.logo", "'=loadingScreen/logo'" }, { "LoadingScreenManager.loadingText", "'=loadingScreen/loadingText'" },
            { "IntroCardController.profilePicture", "{onImageLoadded:'@IntroCardController.OnImageLoaded'}" },
            // a loaded picture sets its aspect ratio to that of its sprite
            { "IntroCardController.bannerImage", "{onImageLoadded:'@AutoAspectRatioFitter.UpdateAspectRatio'}" }, { "IntroCardController.QRbannerImage", "{onImageLoadded:'@AutoAspectRatioFitter.UpdateAspectRatio'}" },
            { "EmployeePreviewCardController.profileImage", "{onImageLoadded:'@AutoAspectRatioFitter.UpdateAspectRatio'}" },
            { "EmployeePreviewCardController.bannerImage", "{onImageLoadded:'@AutoAspectRatioFitter.UpdateAspectRatio'}" },
            { "EmployeePreviewCardController.QRBannerImage", "{onImageLoadded:'@AutoAspectRatioFitter.UpdateAspectRatio'}" },
            { "Chart.users", "{excludeYourself:true}" }, // dashboard: the chart's picker offers the others (the user's own row is always there)
            { "IntroCardController.sectionDropdown", "{m_Options:[{m_Text:'Bio'},{m_Text:'Video'},{m_Text:'Slideshow'}]}" }, // the kinds of section a card adds
            { "DragEventHelperScript.parentPrefab", "'=..'" }, // a notification's swipe handle sits on its row
            { "NotificationsController.swipeController", "'=_uiModalTweenerController/mLoopListView'" }, // the list, in the window
            { "VersionUpdateController.windowsUpdateURL", "'https://server2.appserver.example/sysalin/portal/downloads/program-setup.exe'" },
            // shifts: the week's working days, Monday first (Saturday and Sunday get no shift)
            { "TimeController.workDays", "[{day:1},{day:2},{day:3},{day:4},{day:5},{day:6},{day:0}]" },
            // background: what the exit manager saves on pause and quit
            { "ExitManager.exitToCollect", "['@ViewLoader','@TimeController','@StatManager','@MarkerPlacer']" },
            { "ProfileManager.expSelection", "[{m_Group:'=../expGroup'},{m_Group:'=../expGroup'},{m_Group:'=../expGroup'}]" }, // profile: each set in its toggle group
            { "ProfileManager.speedSelection", "[{m_Group:'=../speedGroup'},{m_Group:'=../speedGroup'},{m_Group:'=../speedGroup'}]" },
            { "DayTime.isEnabled", "{m_IsOn:true}" }, // a schedule day counts as working until its toggle is switched off
            { "ChatUserListHandler.mLoopListView", "'=chatContentWindow'" }, // chat: the conversation list fills the content window
            // chat: the info button shows the channel's info screen
            { "ChatChannelWindow.channelInfoButton", "{m_OnClick:'@ChannelInfo.SetActive'}" },
            { "NotesPopup._noteText", "{OnValueChanged:'@NotesPopup.TrackUserSelection'}" }, // notes: typing "@" opens the user picker
            // notifications: an icon per notification type
            { "NotificationsController.icons", "[{id:'MSG'},{id:'NOTE'},{id:'APPT'},{id:'TASK'},{id:'AREA'},{id:'COMPETITION'}]" },
            // background: a release build checks the server's versions (no test reply)
            { "VersionUpdateController.isTesting", "false" }, { "VersionUpdateController.initialRequestDelay", "2" },
            // dashboard: period choices, dropdowns with a placeholder, the summary's header cells, the counted stats
            // map: the edit container and the pin and area layers span the canvas (1080x1920 units)
            { "MapMover.containerEdit", "{m_SizeDelta:{x:1080,y:1920}}" }, { "ClusterSystem.container", "{m_SizeDelta:{x:1080,y:1920}}" },
            { "AreaSpawner.container", "{m_SizeDelta:{x:1080,y:1920}}" },
            // weather: the search radius (miles) and minimum hail size sliders, the weather types shown
            { "HailTraceController.radius", "{m_MinValue:1,m_MaxValue:20}" }, { "HailTraceController.minHailSize", "{m_MinValue:0.75,m_MaxValue:4}" },
            { "HailTraceController.meteorologistToggle", "{m_IsOn:true}" }, { "HailTraceController.algorithmToggle", "{m_IsOn:true}" },
            { "HailTraceController.windSpeedToggle", "{m_IsOn:true}" }, { "HailTraceController.tornadoToggle", "{m_IsOn:true}" },
            { "HailTraceController.objectsToToggle", "1" }, // the weather mode's panel
            { "WeatherManager.meteorlogistHailSizeColors", Scale(6) }, { "WeatherManager.algorithmHailSizeColors", Scale(14) },
            { "WeatherManager.meteorlogistWindSpeedColors", Scale(10) }, { "WeatherManager.meteorlogistTornadoColors", Scale(3) },
            { "WeatherManager.mapContainer", "{m_SizeDelta:{x:1080,y:1920}}" },
            // areas: the fill colours a new area picks from
            { "Area3d.colors", "[{r:0.18,g:0.53,b:0.87,a:1},{r:0.95,g:0.61,b:0.07,a:1},{r:0.15,g:0.68,b:0.38,a:1},{r:0.56,g:0.27,b:0.68,a:1}]" },
            { "Summary.period", Periods }, { "Summary.periodDropdown", "*" }, { "Summary._labels", "6" }, { "Summary._holders", "6" },
            { "SummaryCanvasRow._labels", "6" }, { "SummaryCanvasRow._holders", "6" },
            { "Statistics.period", Periods }, { "Statistics.periodDropdown", "*" },
            { "Chart.period", Periods }, { "Chart.periodDropdown", "*" },
            { "Comission.period", Periods }, { "Comission.periodDropdown", "*" },
            { "SalesFunnel.period", Periods }, { "SalesFunnel.periodDropdown", "*" },
            { "Goals.period", "[{label:'Day',value:'today'},{label:'Week',value:'week'},{label:'Month',value:'month'},{label:'Year',value:'year'}]" },
            { "ProgressWidgetController.period", Periods }, { "ProgressWidgetController.progressItemIcons", "5" },
            { "CompletionController.period", Periods },
            // appointments: the slot grid's day columns
            { "MainScheduler.dates", "7" }, { "SchedulerRow.slots", "7" }, { "CalendarAvailability.daysToggle", "7" },
            { "OwnerFilterController.filterColors", TimeColors }, // homeowners: one colour per filter
            { "MyDaySchedule.sevenDaysList", "7" }, { "ScheduleItemController.arrayOfColors", TimeColors }, { "DashboardAppointmentsController.arrayOfColors", TimeColors },
            // shifts: a day's first shift row (the template), the custom schedule's week
            { "DayTime.shifts", "1" }, { "KnockingSchedule.customDays", "7" }, { "TodayCardController.toEnable", "4" }, { "TodayCardController.toEnable2", "4" },
            // calendar sync: the OAuth clients and the key of the state sent through the browser
            { "OAuthController.pass", "'calendar-sync'" }, { "OAuthController.salt", "[83,121,115,97,108,105,110,33]" }, { "OAuthController.iterations", "1000" },
            { "OAuthController._googleClientId", "'sysalin-calendar.apps.googleusercontent.com'" }, { "OAuthController._contextPathGoogle", "'/sysalin/addons/gcal/oauth2callback.jsp'" },
            { "OAuthController._googleResponseType", "'code'" }, { "OAuthController._googleScope", "'https://www.googleapis.com/auth/calendar'" },
            { "OAuthController._microsoft365ClientId", "'sysalin-calendar'" }, { "OAuthController._contextPathMicrosoft", "'/sysalin/addons/gcal/office365callback.jsp'" },
            { "OAuthController._microsoft365ResponseType", "'code'" }, { "OAuthController._microsoft365Scope", "'offline_access Calendars.ReadWrite'" },
            // card: the group check-in's dropdowns show their captions
            { "GroupCheckinController.typeDropdown", "*" }, { "GroupCheckinController.modeDropdown", "*" }, { "ActionScreenQuickMenu.checkinDropdown", "*" },
            { "AddProposalPopup.roofTypeDropDown", "{m_Options:[{m_Text:'Please select'},{m_Text:'Shingle'},{m_Text:'Metal'},{m_Text:'Tile'},{m_Text:'Flat'}]}" },
            { "MetricsListVC.period", Periods }, { "MetricsListVC.dateDropDown", "*" },
            { "DashBoardWidgetsController._portraiteModeWidgetContainer", "{mItemPrefabDataList:6}" }, { "WidgetViewManager.toHide", "1" },
            // leaderboard: periods, group-by choices, the three top slots
            { "LeaderboardController.period", Periods }, { "LeaderboardController.periodDropdown", "*" }, { "LeaderboardController.top3ranks", "3" },
            { "LeaderboardController._groupByOptions", "[{label:'User',value:'user'},{label:'Team',value:'team'}]" },
            // gamification and competitions: dropdown choices, the new competition's choices
            { "GoalsWidgetManager.timeFilterDropdown", "{m_Options:[{m_Text:'Daily'},{m_Text:'Weekly'},{m_Text:'Monthly'}]}" },
            { "MetricsContainerPanelManager.timeChangeDropdown", "{m_Options:[{m_Text:'Day'},{m_Text:'Week'},{m_Text:'Month'},{m_Text:'Year'}]}" },
            { "GameplanDataManager.listOfGameplanDataTiles", "6" },
            { "BarGraphsManager.graphTilesList", "[{graphTileType:0},{graphTileType:1},{graphTileType:2},{graphTileType:3},{graphTileType:4},{graphTileType:5},{graphTileType:6}]" },
            { "GraphTileManager.graphsList", "[{graphType:0},{graphType:1},{graphType:2}]" }, { "DataBriefPanelManager.briefTextsList", "5" },
            { "BarsManager.verticalDataManager", "'=../verticalDataManager'" }, { "BarsManager.GraphManager", "'=..'" }, { "HorizontalDataManager.GraphManager", "'=..'" },
            { "GoalsUIManager.uiStatesDropdown", "{m_Options:[{m_Text:'Goals'},{m_Text:'Achievements'},{m_Text:'Badges'}],m_OnValueChanged:'@GoalsUIManager.SwitchUIPanels'}" }, { "GoalsUIManager.goalsPanel", "'=../goalsPanel'" },
            { "CreateCompetitionPanel.stats", "[{label:'Doors knocked',value:'doors'},{label:'Appointments',value:'appt'},{label:'Sits',value:'sits'},{label:'Sales',value:'sales'},{label:'Points',value:'points'}]" },
            { "CreateCompetitionPanel.scope", "[{label:'Public',value:'public'},{label:'Private',value:'private'}]" },
            { "CreateCompetitionPanel.type", "[{label:'Tournament',value:'tournament'},{label:'Challenge',value:'challenge'}]" },
            { "StatManager.stats", "[{statId:'DoorsKnocked',label:'Doors knocked',supportedPinTypes:['all']}," +
                "{statId:'Decision Maker',label:'Decision makers',supportedPinTypes:['NI','CB','LEAD','APPT','SOLD']}," +
                "{statId:'Appointments',label:'Appointments',supportedPinTypes:['APPT']},{statId:'Sits',label:'Sits',supportedPinTypes:[]}," +
                "{statId:'Sales',label:'Sales',supportedPinTypes:['SOLD']},{statId:'Looping',label:'Looping',supportedPinTypes:[]}," +
                "{statId:'DQ',label:'DQ',supportedPinTypes:[]},{statId:'DoorsKnockedGoal',label:'Doors goal',supportedPinTypes:[]}," +
                "{statId:'AppointmentsGoal',label:'Appointments goal',supportedPinTypes:[]}]" },
            // legacy screens: the forms list opens its forms in the form window; the lead list reads the filter panel
            { "SimpleFormsListController.SimpleForms", "'@SysalinForms'" }, { "MainListScreen.FilterWindowReference", "'@FilterControllerr'" },
            // profile: the intro card reads a section's title, text and link from the section popup's own inputs
            { "IntroCardController.bioTitleTextInputField", "'=introCardUI/popupUI/addSectionUI/bioSection/bioTitleINPT'" }, { "IntroCardController.bioDescriptionInputField", "'=introCardUI/popupUI/addSectionUI/bioSection/bioDescriptionINPT'" },
            { "IntroCardController.videoTitleInputField", "'=introCardUI/popupUI/addSectionUI/videoSection/videoTitleINPT'" }, { "IntroCardController.videoLinkURLInputField", "'=introCardUI/popupUI/addSectionUI/videoSection/videoLinkINPT'" },
            { "IntroCardController.slideTitleInputField", "'=introCardUI/popupUI/addSectionUI/slideshowSection/slideTitleINPT'" },
            { "IntroCardController.videoPlayerGameObject", "'=introCardUI/popupUI/addSectionUI/videoSection/videoPlayer'" }, // profile: the video section's player
            { "UndoCardController.undoButton", "{m_OnClick:'@UndoCardController.UndoButton'}" }, // check-in: the undo card's Undo
            { "AreaInteraction.areaSalesEditAlpha", "{$type:'UiFadeAlpha'}" }, { "AreaInteraction.teamEditAlpha", "{$type:'UiFadeAlpha'}" }, // areas: fades
            { "AreaBuilder.minDistBetweenPointsAtZoom21", "0.002" }, { "AreaBuilder.minDistBetweenPointsAtZoom17", "0.015" }, // areas: a lasso corner every few metres (km)
        };

        // My Day rows: future, past and current hour
        const string TimeColors = "[{r:0.2,g:0.5,b:0.9,a:1},{r:0.6,g:0.6,b:0.6,a:1},{r:0.3,g:0.7,b:0.3,a:1}]";

        /// <summary>n colours from yellow to red, a severity scale (JSON).</summary>
        static string Scale(int n) => "[" + string.Join(",", Enumerable.Range(0, n).Select(i => FormattableString.Invariant($"{{r:1,g:{0.9 - 0.9 * i / (n - 1.0):0.##},b:0,a:0.6}}"))) + "]";

        const string Periods = "[{label:'Today',value:'today'},{label:'Yesterday',value:'yesterday'},{label:'This week',value:'week'}," +
            "{label:'Last week',value:'lweek'},{label:'This month',value:'month'},{label:'Last month',value:'lmonth'},{label:'This year',value:'year'}," +
            "{label:'Custom',value:'custom'}]";

        /// <summary>The map scene's UI draws through its camera (Screen Space - Camera): an orthographic main camera in front of
        /// the canvas plane, one canvas unit a pixel, as the scene file sets them.</summary>
        static void MapCamera()
        {
            var cam = UnityEngine.Engine.FindObjectsOfType<UnityEngine.Camera>(true).First(c => c.transform.parent == null);
            cam.tag = "MainCamera";
            cam.orthographic = true;
            cam.orthographicSize = UnityEngine.Screen.height / 2f;
            cam.transform.position = new UnityEngine.Vector3(0, 0, -100);
            foreach (var canvas in UnityEngine.Engine.FindObjectsOfType<UnityEngine.Canvas>(true).Where(c => c.isRootCanvas))
            {
                canvas.renderMode = UnityEngine.RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = cam;
            }
        }

        /// <summary>The modal windows' animator controller asset: an "Open" and a "Close" clip of a third of a second.</summary>
        static void ModalAnimations()
        {
            foreach (var modal in UnityEngine.Engine.FindObjectsOfType<Sysalin.UI.Controllers.UIModalAnimationController>(true))
                modal.GetComponent<UnityEngine.Animator>().runtimeAnimatorController = new UnityEngine.RuntimeAnimatorController
                {
                    animationClips = new[] { new UnityEngine.AnimationClip { name = "Open", length = 0.33f }, new UnityEngine.AnimationClip { name = "Close", length = 0.33f } },
                };
        }

        /// <summary>Registers the scenes in build order: 0 = login, "MapScene", "LMS".</summary>
        public static void Register()
        {
            SceneManager.Register("Login", () => new SceneBuilder(Extras, Parts, Values).Build(Login));
            SceneManager.Register("MapScene", () => { new SceneBuilder(Extras, Parts, Values).Build(Map); MapCamera(); ModalAnimations(); });
            SceneManager.Register("LMS", () => new SceneBuilder(Extras, Parts, Values).Build(Lms));
            // Resources/LoadingCanvas: a prefab asset (built inactive so that it gets no messages) holding the LoadingView.
            var loading = new UnityEngine.GameObject("LoadingCanvas");
            loading.SetActive(false);
            UnityEngine.Resources.Register("LoadingCanvas", loading.AddComponent(SceneBuilder.FindType("UI.LoadingView")));
            loading.SetActive(true);
        }
    }
}
