/*
 * Backs a data-tracking settings screen. It exposes the user's button-usage count options, a date
 * range for the counts, login state and a usage-reports link, all as bindable properties that
 * raise change notifications. The period start and end are stored on the IUser in UTC and shown
 * here in local time. Every change to them re-infers which TimeRangeShortcut matches the dates,
 * and picking a shortcut writes its dates back. Values from IUser and UserSettings reach this
 * object through two binding contexts built from static descriptions, while the setters here write
 * back to those same objects. The constructor starts two fire-and-forget web tasks that share one
 * cancellation token; Dispose cancels them and detaches the event handler and binding contexts.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Briteza.Device;

namespace Snap.Core.ViewModels.DataTracking
{
    public class DataTrackingViewModel : SnapViewModelBase, ILocalizable, IDisposable
    {
        /// <summary>
        /// These descriptions are shared by all instances. Each Add pairs a property of this view
        /// model (first lambda) with a property of the source object (second lambda), and the
        /// per-instance contexts built in the constructor apply those pairs.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<DataTrackingViewModel, UserSettings> UserSettingsBindingDescription;
        private static readonly SimpleOneWayBindingDescription<DataTrackingViewModel, IUser> UserBindingDescription;

        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<DataTrackingViewModel>>();
        private readonly string _deviceName;
        private readonly IPageSet _pageSet;
        private readonly IResourceService _resourceService;
        protected readonly SnapApplication _snapModel;
        private readonly IUser _user;
        /// <summary>
        /// Backing fields of the private binding targets ButtonUsageCountPeriodEnd and
        /// ButtonUsageCountPeriodStart below. The public period properties read _user directly, so
        /// these fields are used only to notice changes.
        /// </summary>
        private DateTime _buttonUsageCountPeriodEnd;
        private DateTime _buttonUsageCountPeriodStart;
        /// <summary>
        /// Cached value behind SelectedTimeRangeShortcut. It is re-inferred whenever either period
        /// bound changes, and is assigned directly there rather than through the property setter,
        /// so inference never triggers the setter's date rewriting.
        /// </summary>
        private TimeRangeShortcut _rangeShortcut;
        private SimpleOneWayBindingContext<DataTrackingViewModel, IUser> _userBindingContext;
        private SimpleOneWayBindingContext<DataTrackingViewModel, UserSettings> _userSettingsBindingContext;
        private bool _showButtonModelingUsageCounts;
        private bool _showButtonUsageCounts;
        /// <summary>
        /// Its token is passed to the startup login and URI tasks, and Dispose cancels it.
        /// LoginUser replaces it with a new source.
        /// </summary>
        protected CancellationTokenSource _webCancellationTokenSource;

        static DataTrackingViewModel()
        {
            var userSettingsBindingDescription = new SimpleOneWayBindingDescription<DataTrackingViewModel, UserSettings>();
            userSettingsBindingDescription.Add(d => d.ShowButtonUsageCounts, s => s.ShowButtonUsageCounts);
            userSettingsBindingDescription.Add(d => d.ShowButtonModelingUsageCounts, s => s.ShowButtonModelingUsageCounts);
            UserSettingsBindingDescription = userSettingsBindingDescription;

            // The user pairs target ViewMode and the private UTC period properties, whose setters
            // raise the local-time properties derived from them.
            var userBindingDescription = new SimpleOneWayBindingDescription<DataTrackingViewModel, IUser>();
            userBindingDescription.Add(d => d.ViewMode, s => s.ButtonUsageCountViewMode);
            userBindingDescription.Add(d => d.ButtonUsageCountPeriodStart, s => s.ButtonUsageCountPeriodStart);
            userBindingDescription.Add(d => d.ButtonUsageCountPeriodEnd, s => s.ButtonUsageCountPeriodEnd);
            UserBindingDescription = userBindingDescription;
        }

        public DataTrackingViewModel(IPageSet pageSet)
        {

            // The user is taken from the page set once; every period, mode and login value below
            // reads or writes this object.
            _pageSet = pageSet;
            _user = _pageSet.User;
            _snapModel = CoreIoc.Provider.Resolve<SnapApplication>();
            _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            _deviceName = CoreIoc.Provider.Resolve<IDevice>().GetInfo().Name;

            // In right-to-left layouts the arrow image points left, so it follows the layout
            // direction.
            ArrowImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft
                                        ? _resourceService.GetImage("arrow_left_teal.emf")
                                        : _resourceService.GetImage("arrow_right_teal.emf");
            DownChevronImage = _resourceService.GetImage("grey_chevron_down.emf");

            // Each press builds a popover from the current localized description; the close
            // callback nulls the property, so the next press creates a fresh popover.
            ShowModelingDescriptionCommand = new MvxCommand(() =>
            {
                ModelingDescriptionPopover = new TextPopoverViewModel(ModelingDescriptionText, () =>
                {
                    ModelingDescriptionPopover = null;
                });
            });

            ShowResetOptionsCommand = new MvxCommand(ShowResetOptions);

            ShowAllCommand = new MvxCommand(() => { ViewMode = ButtonUsageCountViewMode.Lifetime; });
            ShowRangeCommand = new MvxCommand(() => { ViewMode = ButtonUsageCountViewMode.Range; });
            // The second lambda is the can-execute check: the picker command is enabled only while
            // the picker is hidden, and the login command only while not logged in.
            ShowTimeRangePickerCommand = new MvxCommand(() => ShowTimeRangeShortcutPicker = true, () => !ShowTimeRangeShortcutPicker);
            LogInCommand = new MvxAsyncCommand(async () => { IsLoggedIn = await LoginUser(); }, () => !IsLoggedIn);
            // The launch task is discarded, so the command returns without waiting; it uses
            // whatever UsageReportsUri holds at the moment of the press.
            LaunchUsageReportsCommand = new MvxCommand(() => { _ = _snapModel.LaunchStaticUri(UsageReportsUri); });
            // The source has to exist before the two startup tasks so both get its token and
            // Dispose can cancel them; FireAndForget is given the logger for those tasks.
            _webCancellationTokenSource = new CancellationTokenSource();
            InitializeLoginState(_webCancellationTokenSource.Token).FireAndForget(_logger);
            // Later login changes arrive through this event; Dispose removes the handler again.
            _user.LoginStateChanged += OnLoginStateChanged;

            // Both contexts pair this instance with a source using the static descriptions: the
            // user itself and its Settings object. Dispose disposes both.
            _userBindingContext = new SimpleOneWayBindingContext<DataTrackingViewModel, IUser>(this, _user, UserBindingDescription);
            _userSettingsBindingContext =
                new SimpleOneWayBindingContext<DataTrackingViewModel, UserSettings>(this, _user.Settings, UserSettingsBindingDescription);
            InitializeUris(_webCancellationTokenSource.Token).FireAndForget(_logger);
            // The initial shortcut is inferred from the stored period, giving the matching entry
            // or None.
            _rangeShortcut = InferDateRangeShortcut();

            // The picker receives this instance and the name of SelectedTimeRangeShortcut; its
            // callback sets ShowTimeRangeShortcutPicker back to false.
            TimeRangeShortcutPickerViewModel = new TimeRangeShortcutPickerViewModel(this,
                nameof(SelectedTimeRangeShortcut),
                _ => ShowTimeRangeShortcutPicker = false);
            // Localize has to run after the picker is created, because it calls
            // TimeRangeShortcutPickerViewModel.Localize without a null check.
            Localize();
        }

        #region ModelingMode

        private string _modelingText;

        public string ModelingText
        {
            get => _modelingText;
            private set
            {
                // Ordinal comparison: assigning an identical string raises no notification. The
                // other text setters follow the same pattern.
                if (string.Equals(_modelingText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _modelingText = value;
                RaisePropertyChanged(() => ModelingText);
            }
        }

        public bool ModelingMode
        {
            // There is no backing field: the mode lives on the user, so the getter always reflects
            // the user object's current value.
            get => _user.ButtonUsageModelingMode;
            set
            {
                if (ModelingMode == value)
                {
                    return;
                }
                _user.ButtonUsageModelingMode = value;
                RaisePropertyChanged(() => ModelingMode);
            }
        }

        private IBritezaImage _infoImage;

        public IBritezaImage InfoImage
        {
            get => _infoImage;
            private set
            {
                if (Equals(_infoImage, value))
                {
                    return;
                }
                _infoImage = value;
                RaisePropertyChanged(() => InfoImage);
            }
        }

        public IMvxCommand ShowModelingDescriptionCommand { get; }

        private TextPopoverViewModel _modelingDescriptionPopover;

        public TextPopoverViewModel ModelingDescriptionPopover
        {
            get => _modelingDescriptionPopover;
            private set
            {
                if (Equals(_modelingDescriptionPopover, value))
                {
                    return;
                }
                _modelingDescriptionPopover = value;
                RaisePropertyChanged(() => ModelingDescriptionPopover);
            }
        }

        private string _modelingDescriptionText;

        public string ModelingDescriptionText
        {
            get => _modelingDescriptionText;
            private set
            {
                if (string.Equals(_modelingDescriptionText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _modelingDescriptionText = value;
                RaisePropertyChanged(() => ModelingDescriptionText);
            }
        }

        private string _showButtonUsageCountsText;

        public string ShowButtonUsageCountsText
        {
            get => _showButtonUsageCountsText;
            private set
            {
                if (string.Equals(_showButtonUsageCountsText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _showButtonUsageCountsText = value;
                RaisePropertyChanged(() => ShowButtonUsageCountsText);
            }
        }

        public bool ShowButtonUsageCounts
        {
            get => _showButtonUsageCounts;
            set
            {
                if (_showButtonUsageCounts == value)
                {
                    return;
                }
                _showButtonUsageCounts = value;
                // ShowUsageCountSelection depends on both flags, so it is raised whenever either
                // one changes.
                RaisePropertyChanged(() => ShowUsageCountSelection);
                RaisePropertyChanged(() => ShowButtonUsageCounts);
                // Settings are written and saved only when they differ. When the value came in
                // from the settings binding they already match, so no redundant save happens.
                if (_user.Settings.ShowButtonUsageCounts != value)
                {
                    _user.Settings.ShowButtonUsageCounts = value;
                    _user.Settings.Save();
                }
            }
        }

        private string _showButtonModelingUsageCountsText;

        public string ShowButtonModelingUsageCountsText
        {
            get => _showButtonModelingUsageCountsText;
            private set
            {
                if (string.Equals(_showButtonModelingUsageCountsText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _showButtonModelingUsageCountsText = value;
                RaisePropertyChanged(() => ShowButtonModelingUsageCountsText);
            }
        }

        public bool ShowButtonModelingUsageCounts
        {
            get => _showButtonModelingUsageCounts;
            set
            {
                if (_showButtonModelingUsageCounts == value)
                {
                    return;
                }
                _showButtonModelingUsageCounts = value;
                RaisePropertyChanged(() => ShowUsageCountSelection);
                RaisePropertyChanged(() => ShowButtonModelingUsageCounts);
                // Same write-back rule as ShowButtonUsageCounts: save only when the settings hold
                // a different value.
                if (_user.Settings.ShowButtonModelingUsageCounts != value)
                {
                    _user.Settings.ShowButtonModelingUsageCounts = value;
                    _user.Settings.Save();
                }
            }
        }

        #endregion ModelingMode

        /// <summary>
        /// False only when both flags are false; e.g. hiding regular counts while modeling counts
        /// are shown still yields true.
        /// </summary>
        public bool ShowUsageCountSelection => ShowButtonUsageCounts || ShowButtonModelingUsageCounts;

        #region aacMode

        private string _showAllText;

        public string ShowAllText
        {
            get => _showAllText;
            private set
            {
                if (string.Equals(_showAllText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _showAllText = value;
                RaisePropertyChanged(() => ShowAllText);
            }
        }

        private string _showTimeRangeText;

        public string ShowTimeRangeText
        {
            get => _showTimeRangeText;
            private set
            {
                if (string.Equals(_showTimeRangeText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _showTimeRangeText = value;
                RaisePropertyChanged(() => ShowTimeRangeText);
            }
        }

        /// <summary>
        /// DoNotCheckEquality keeps the property-change tooling from adding a guard. Every
        /// assignment, even of the current mode (e.g. ShowAllCommand while already Lifetime),
        /// writes to the user and raises ViewMode.
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        public ButtonUsageCountViewMode ViewMode
        {
            get => _user.ButtonUsageCountViewMode;
            set
            {
                _user.ButtonUsageCountViewMode = value;
                RaisePropertyChanged(() => ViewMode);
            }
        }

        public IMvxCommand ShowAllCommand { get; }
        public IMvxCommand ShowRangeCommand { get; }

        #endregion aacMode

        public IBritezaImage ArrowImage { get; }

        public IBritezaImage DownChevronImage { get; }

        #region DateSelection

        public TimeRangeShortcut SelectedTimeRangeShortcut
        {
            get => _rangeShortcut;
            set
            {
                if (_rangeShortcut == value)
                {
                    return;
                }
                _rangeShortcut = value;
                RaisePropertyChanged(() => SelectedTimeRangeShortcut);
                // None only records the choice. Any other shortcut switches to Range mode and
                // writes that shortcut's dates.
                if (_rangeShortcut != TimeRangeShortcut.None)
                {
                    ViewMode = ButtonUsageCountViewMode.Range;
                    GetShortCutRange(_rangeShortcut, out DateTime start, out DateTime end);
                    // When the new start is before the current end date, start is moved first;
                    // otherwise end is pushed forward first and start follows, so the first write
                    // does not put start past the old end. Each write re-infers the shortcut, so
                    // afterwards _rangeShortcut holds the inferred value. That is the chosen
                    // shortcut unless an earlier enum member covers the same days.
                    if (start < PeriodEndDate)
                    {
                        PeriodStartDateAndTime = start;
                        PeriodEndDateAndTime = end;
                    }
                    else
                    {
                        PeriodEndDateAndTime = end;
                        PeriodStartDateAndTime = start;
                    }
                }
            }
        }

        public IMvxCommand ShowTimeRangePickerCommand { get; }

        private bool _showTimeRangeShortcutPicker;

        public bool ShowTimeRangeShortcutPicker
        {
            get => _showTimeRangeShortcutPicker;
            private set
            {
                if (_showTimeRangeShortcutPicker == value)
                {
                    return;
                }
                _showTimeRangeShortcutPicker = value;
                RaisePropertyChanged(() => ShowTimeRangeShortcutPicker);
            }
        }

        public TimeRangeShortcutPickerViewModel TimeRangeShortcutPickerViewModel { get; }

        /// <summary>
        /// First day of week and language code come from the localizer's current locale rather than
        /// the thread culture.
        /// </summary>
        public DayOfWeek CalendarFirstDayOfWeek => Localizer.Instance.CurrentLocale.DateTimeFormat.FirstDayOfWeek;

        public string CalendarLanguageCode => Localizer.Instance.CurrentLocale.Name;

        /// <summary>
        /// Uppercase H marks a 24-hour hour field in .NET patterns: "HH:mm" gives true, "h:mm tt"
        /// gives false.
        /// </summary>
        public bool Is24HourClockFormat => Localizer.Instance.CurrentLocale.DateTimeFormat.ShortTimePattern.Contains("H");

        private string _startText;

        public string StartText
        {
            get => _startText;
            private set
            {
                if (string.Equals(_startText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _startText = value;
                RaisePropertyChanged(() => StartText);
            }
        }

        /// <summary>
        /// Formatted with the localizer's date format: abbreviated month, two-digit day and
        /// four-digit year.
        /// </summary>
        public string StartDateText => PeriodStartDateAndTime.ToString("MMM dd, yyyy", Localizer.Instance.CurrentLocale.DateTimeFormat);

        public string StartTimeText => PeriodStartDateAndTime.ToShortTimeString();

        public DateTime PeriodStartDateAndTime
        {
            // The user stores UTC; the getter converts to local time for display and editing.
            get => _user.ButtonUsageCountPeriodStart.ToLocalTime();
            set
            {
                if (DateTime.Equals(PeriodStartDateAndTime, value))
                {
                    return;
                }
                // Written back as UTC. This setter does no clamping against the end; the date and
                // time setters below do that.
                _user.ButtonUsageCountPeriodStart = value.ToUniversalTime();
                // The shortcut is re-inferred and raised through SetShortCut rather than the
                // SelectedTimeRangeShortcut setter, which would rewrite the dates it was inferred
                // from.
                SetShortCut(InferDateRangeShortcut(), raisePropertyChanged: true);
                RaisePropertyChanged(() => StartDateText);
                RaisePropertyChanged(() => StartTimeText);
                RaisePropertyChanged(() => PeriodStartDate);
                RaisePropertyChanged(() => PeriodStartTime);
                RaisePropertyChanged(() => PeriodStartDateAndTime);
            }
        }

        /// <summary>
        /// Only used for binding
        /// </summary>
        public DateTime PeriodStartDate
        {
            get => PeriodStartDateAndTime.Date;
            set
            {
                if (DateTime.Equals(PeriodStartDate, value))
                {
                    return;
                }

                // DateTime.MinValue (an empty pick) and a pick on the same day are ignored.
                // Otherwise the new day keeps the current time of day.
                if (value != DateTime.MinValue && value.Date != PeriodStartDateAndTime.Date)
                {
                    var newDateTime = value.Date.Add(PeriodStartTime);
                    // Clamps to the end. Example: end is day 10 at 17:00 and start time is 09:00;
                    // picking day 12 gives day 12 at 09:00, which is later than the end, so start
                    // becomes day 10 at 17:00.
                    if (newDateTime > PeriodEndDateAndTime)
                    {
                        PeriodStartDateAndTime = PeriodEndDateAndTime;
                    }
                    else
                    {
                        PeriodStartDateAndTime = newDateTime;
                    }
                }
                // Raised even when the value was ignored or clamped, so a bound picker is pushed
                // back to the actual date.
                RaisePropertyChanged(() => PeriodStartDate);
            }
        }

        /// <summary>
        /// Only used for binding
        /// </summary>
        public TimeSpan PeriodStartTime
        {
            get => PeriodStartDateAndTime.TimeOfDay;
            set
            {
                if (TimeSpan.Equals(PeriodStartTime, value))
                {
                    return;
                }

                // The current start day is combined with the new time. Example: start and end both
                // on one day, end at 17:00; choosing 18:30 exceeds the end, so start is clamped to
                // 17:00.
                var newDateTime = PeriodStartDate.Add(value);
                if (newDateTime > PeriodEndDateAndTime)
                {
                    PeriodStartDateAndTime = PeriodEndDateAndTime;
                }
                else
                {
                    PeriodStartDateAndTime = newDateTime;
                }
                RaisePropertyChanged(() => PeriodStartTime);
            }
        }

        /// <summary>
        /// Holds the user's utc start date until the user's datamodel is fetched.
        /// Once the datamodel is fetched, this should be equal to the user's
        /// ButtonUsageCountPeriodStart.
        /// </summary>
        private DateTime ButtonUsageCountPeriodStart
        {
            get => _buttonUsageCountPeriodStart;
            // Nothing in this class assigns this property; the user binding description targets
            // it. Its job is to fan out change notifications for every start-derived property and
            // refresh the shortcut.
            set
            {
                if (DateTime.Equals(_buttonUsageCountPeriodStart, value))
                {
                    return;
                }
                _buttonUsageCountPeriodStart = value;
                RaisePropertyChanged(() => ButtonUsageCountPeriodStart);
                RaisePropertyChanged(() => PeriodStartDateAndTime);
                RaisePropertyChanged(() => StartDateText);
                RaisePropertyChanged(() => StartTimeText);
                RaisePropertyChanged(() => PeriodStartDate);
                RaisePropertyChanged(() => PeriodStartTime);
                // The field is assigned directly rather than through the setter, so an incoming
                // value does not switch ViewMode or rewrite the dates.
                _rangeShortcut = InferDateRangeShortcut();
                RaisePropertyChanged(() => SelectedTimeRangeShortcut);
            }
        }

        private string _endText;

        public string EndText
        {
            get => _endText;
            private set
            {
                if (string.Equals(_endText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _endText = value;
                RaisePropertyChanged(() => EndText);
            }
        }

        public string EndDateText => PeriodEndDateAndTime.ToString("MMM dd, yyyy", Localizer.Instance.CurrentLocale.DateTimeFormat);

        public string EndTimeText => PeriodEndDateAndTime.ToShortTimeString();

        public DateTime PeriodEndDateAndTime
        {
            // Stored as UTC on the user and exposed in local time, as on the start side.
            get => _user.ButtonUsageCountPeriodEnd.ToLocalTime();
            set
            {
                if (DateTime.Equals(PeriodEndDateAndTime, value))
                {
                    return;
                }
                // Written back as UTC with no clamping; the shortcut is re-inferred from the new
                // dates before the dependent notifications.
                _user.ButtonUsageCountPeriodEnd = value.ToUniversalTime();
                SetShortCut(InferDateRangeShortcut(), raisePropertyChanged: true);
                RaisePropertyChanged(() => EndDateText);
                RaisePropertyChanged(() => EndTimeText);
                RaisePropertyChanged(() => PeriodEndDate);
                RaisePropertyChanged(() => PeriodEndTime);
                RaisePropertyChanged(() => PeriodEndDateAndTime);
            }
        }

        /// <summary>
        /// Only used for binding
        /// </summary>
        public DateTime PeriodEndDate
        {
            get => PeriodEndDateAndTime.Date;
            set
            {
                if (DateTime.Equals(PeriodEndDate, value))
                {
                    return;
                }

                // Mirrors the start side: an empty or same-day pick is ignored, and otherwise the
                // new day keeps the current end time.
                if (value != DateTime.MinValue && value.Date != PeriodEndDateAndTime.Date)
                {
                    var newDateTime = value.Date.Add(PeriodEndTime);
                    // Clamps up to the start. Example: start is day 5 at 10:00 and the end time is
                    // 08:00; picking day 5 gives 08:00 on day 5, which is before the start, so end
                    // becomes day 5 at 10:00.
                    if (newDateTime < PeriodStartDateAndTime)
                    {
                        PeriodEndDateAndTime = PeriodStartDateAndTime;
                    }
                    else
                    {
                        PeriodEndDateAndTime = newDateTime;
                    }
                }
                // Raised unconditionally so a rejected or clamped pick is reflected back to the
                // view.
                RaisePropertyChanged(() => PeriodEndDate);
            }
        }
        /// <summary>
        /// Only used for binding
        /// </summary>
        public TimeSpan PeriodEndTime
        {
            get => PeriodEndDateAndTime.TimeOfDay;
            set
            {
                if (TimeSpan.Equals(PeriodEndTime, value))
                {
                    return;
                }

                var newDateTime = PeriodEndDate.Add(value);
                // An end time earlier than the start on the same day is raised to the start.
                if (newDateTime < PeriodStartDateAndTime)
                {
                    PeriodEndDateAndTime = PeriodStartDateAndTime;
                }
                else
                {
                    PeriodEndDateAndTime = newDateTime;
                }
                RaisePropertyChanged(() => PeriodEndTime);
            }
        }

        /// <summary>
        /// Holds the user's utc end date until the user's datamodel is fetched.
        /// Once the datamodel is fetched, this should be equal to the user's
        /// ButtonUsageCountPeriodEnd.
        /// </summary>
        private DateTime ButtonUsageCountPeriodEnd
        {
            get => _buttonUsageCountPeriodEnd;
            set
            {
                if (DateTime.Equals(_buttonUsageCountPeriodEnd, value))
                {
                    return;
                }
                // Fans out end-related notifications for a value that arrived through the user
                // binding; the public end properties read _user, not this field.
                _buttonUsageCountPeriodEnd = value;
                RaisePropertyChanged(() => ButtonUsageCountPeriodEnd);
                RaisePropertyChanged(() => PeriodEndDateAndTime);
                RaisePropertyChanged(() => EndDateText);
                RaisePropertyChanged(() => EndTimeText);
                RaisePropertyChanged(() => PeriodEndDate);
                RaisePropertyChanged(() => PeriodEndTime);
                // The field is assigned directly, avoiding the setter's Range switch and date
                // writes.
                _rangeShortcut = InferDateRangeShortcut();
                RaisePropertyChanged(() => SelectedTimeRangeShortcut);
            }
        }

        #endregion DateSelection

        #region MyTobiiPeltemexLogin

        private bool _isLoggedIn;

        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            private set
            {
                if (_isLoggedIn == value)
                {
                    return;
                }
                _isLoggedIn = value;
                RaisePropertyChanged(() => IsLoggedIn);
            }
        }

        private string _logInLinkText;

        public string LogInLinkText
        {
            get => _logInLinkText;
            private set
            {
                if (string.Equals(_logInLinkText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _logInLinkText = value;
                RaisePropertyChanged(() => LogInLinkText);
            }
        }

        public IMvxCommand LogInCommand { get; }

        private string _logInDescriptionText;

        public string LogInDescriptionText
        {
            get => _logInDescriptionText;
            private set
            {
                if (string.Equals(_logInDescriptionText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _logInDescriptionText = value;
                RaisePropertyChanged(() => LogInDescriptionText);
            }
        }

        #endregion MyTobiiPeltemexLogin

        #region MyTobiiPeltemexLogin

        private string _myTobiiPeltemexDescriptionTextPart1;

        public string MyTobiiPeltemexDescriptionTextPart1
        {
            get => _myTobiiPeltemexDescriptionTextPart1;
            private set
            {
                if (string.Equals(_myTobiiPeltemexDescriptionTextPart1, value, StringComparison.Ordinal))
                {
                    return;
                }
                _myTobiiPeltemexDescriptionTextPart1 = value;
                RaisePropertyChanged(() => MyTobiiPeltemexDescriptionTextPart1);
            }
        }

        private string _usageReportsLinkText;
        public string UsageReportsLinkText
        {
            get => _usageReportsLinkText;
            private set
            {
                if (string.Equals(_usageReportsLinkText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _usageReportsLinkText = value;
                RaisePropertyChanged(() => UsageReportsLinkText);
            }
        }

        private string _myTobiiPeltemexDescriptionTextPart2;

        public string MyTobiiPeltemexDescriptionTextPart2
        {
            get => _myTobiiPeltemexDescriptionTextPart2;
            private set
            {
                if (string.Equals(_myTobiiPeltemexDescriptionTextPart2, value, StringComparison.Ordinal))
                {
                    return;
                }
                _myTobiiPeltemexDescriptionTextPart2 = value;
                RaisePropertyChanged(() => MyTobiiPeltemexDescriptionTextPart2);
            }
        }

        public IMvxCommand LaunchUsageReportsCommand { get; }

        private ApplicationUri _usageReportsUri;

        public ApplicationUri UsageReportsUri
        {
            get => _usageReportsUri;
            private set
            {
                if (Equals(_usageReportsUri, value))
                {
                    return;
                }
                _usageReportsUri = value;
                RaisePropertyChanged(() => UsageReportsUri);
            }
        }

        #endregion MyTobiiPeltemexLogin

        private string _manageDataText;

        public string ManageDataText
        {
            get => _manageDataText;
            private set
            {
                if (string.Equals(_manageDataText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _manageDataText = value;
                RaisePropertyChanged(() => ManageDataText);
            }
        }

        private DataTrackingResetOptionsViewModel _dataTrackingResetOptionsViewModel;

        public DataTrackingResetOptionsViewModel DataTrackingResetOptionsViewModel
        {
            get => _dataTrackingResetOptionsViewModel;
            protected set
            {
                if (Equals(_dataTrackingResetOptionsViewModel, value))
                {
                    return;
                }
                _dataTrackingResetOptionsViewModel = value;
                RaisePropertyChanged(() => DataTrackingResetOptionsViewModel);
            }
        }

        public IMvxCommand ShowResetOptionsCommand { get; }

        #region IDisposable

        public void Dispose()
        {
            // Pending startup and login calls are cancelled before the source is disposed. The
            // null checks and nulled fields let Dispose run more than once without touching
            // disposed objects.
            _webCancellationTokenSource?.Cancel();
            _webCancellationTokenSource?.Dispose();
            _webCancellationTokenSource = null;
            _user.LoginStateChanged -= OnLoginStateChanged;
            _userBindingContext?.Dispose();
            _userBindingContext = null;
            _userSettingsBindingContext?.Dispose();
            _userSettingsBindingContext = null;
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable

        #region ILocalizable

        public virtual void Localize()
        {
            // Every displayed string is reassigned from the resource strings, so calling this
            // after a language change refreshes the whole screen.
            ModelingText = Strings.ModelingMode;
            ModelingDescriptionText = Strings.ModelingModeInfoText;

            ShowButtonUsageCountsText = Strings.ShowButtonUsageCounts;
            ShowButtonModelingUsageCountsText = Strings.ShowButtonModelingUsageCounts;
            ShowAllText = Strings.All;
            ShowTimeRangeText = Strings.TimeRange;
            StartText = Strings.Start;
            EndText = Strings.End;
            LogInLinkText = Strings.Login;
            LogInDescriptionText = Strings.DataTrackingLoginDescription;
            MyTobiiPeltemexDescriptionTextPart1 = Strings.DataTrackingMoreVisualizationsDescription_Part1;
            // Spaces in the device name become non-breaking spaces, so a name like "My Device" is
            // not split across lines when the sentence wraps.
            MyTobiiPeltemexDescriptionTextPart2 = string.Format(Strings.DataTrackingMoreVisualizationsDescription_Part2, WithNonBreakingSpaces(_deviceName));
            UsageReportsLinkText = Strings.MyTobiiPeltemexLink;
            ManageDataText = Strings.ManageData;
            // The reset options child exists only while shown, so it may be null; the picker child
            // always exists after construction.
            DataTrackingResetOptionsViewModel?.Localize();
            TimeRangeShortcutPickerViewModel.Localize();

            // The two-letter language code of the string culture selects the Arabic question-mark
            // image for "ar" and the default image otherwise.
            InfoImage = Strings.Culture.TwoLetterISOLanguageName == "ar"
                ? _resourceService.GetImage("question_mark_arabic.emf")
                : _resourceService.GetImage("question_mark.emf");

            string WithNonBreakingSpaces(string text)
            {
                return text.Replace(' ', '\u00A0');
            }
        }

        #endregion ILocalizable

        public virtual void ShowResetOptions()
        {
            // Each call builds a new child for the page set; its close callback sets the property
            // back to null.
            DataTrackingResetOptionsViewModel = new DataTrackingResetOptionsViewModel(_pageSet, () => { DataTrackingResetOptionsViewModel = null; });
        }

        /// <summary>
        /// Updates the cached shortcut without the SelectedTimeRangeShortcut setter. That setter's
        /// side effects (Range mode, date writes) must not run when the dates themselves produced
        /// the value.
        /// </summary>
        private void SetShortCut(TimeRangeShortcut shortcut, bool raisePropertyChanged)
        {
            _rangeShortcut = shortcut;
            if (raisePropertyChanged)
            {
                RaisePropertyChanged(() => SelectedTimeRangeShortcut);
            }
        }

        private async Task InitializeLoginState(CancellationToken cancellationToken = default)
        {
            try
            {
                QuadaDorLoginToken loginToken = await _user.GetQuadaDorTokenAsync(cancellationToken);
                // A null token counts as logged out.
                IsLoggedIn = loginToken?.IsLoggedIn ?? false;
            }
            catch (Exception)
            {
                // Any failure, including cancellation from Dispose, leaves the state as logged
                // out.
                IsLoggedIn = false;
            }
        }

        private async Task<bool> LoginUser()
        {
            IUser user = _user;
            // The lambda reads the field when TryOperation invokes it, so it receives the source
            // created here. LogInCommand stores the returned Value in IsLoggedIn.
            _webCancellationTokenSource = new CancellationTokenSource();
            return (await QuadaDor.TryOperation(() => user.EnsureUserLoggedIn(_webCancellationTokenSource.Token))).Value;
        }

        private TimeRangeShortcut InferDateRangeShortcut()
        {
            // Enum declaration order decides ties. Only calendar days are compared, so the time of
            // day on the stored bounds does not matter. Example: if the stored start and end fall
            // on the same days as the ThisMonth range, ThisMonth is returned even with a 09:00
            // start, provided no earlier member covers those days.
            foreach (TimeRangeShortcut timeRangeShortcut in Enum.GetValues(typeof(TimeRangeShortcut)).Cast<TimeRangeShortcut>()) //In the case multiple time ranges meet the criteria, the first item in the enum will be selected
            {
                GetShortCutRange(timeRangeShortcut, out DateTime start, out DateTime end);
                if (PeriodStartDate.Date == start.Date)
                {
                    if (PeriodEndDate.Date == end.Date)
                    {
                        return timeRangeShortcut;
                    }
                }
            }
            // Members with no case in GetShortCutRange, None among them, yield MinValue bounds and
            // match only a period on that day; anything else unmatched returns None.
            return TimeRangeShortcut.None;
        }

        private async Task InitializeUris(CancellationToken cancellationToken = default)
        {
            UsageReportsUri = await _snapModel.GetStaticUri(SnapStaticUri.DataReports, cancellationToken);
        }

        private static void GetShortCutRange(TimeRangeShortcut shortcut, out DateTime start, out DateTime end)
        {
            // Both bounds start at MinValue, and any shortcut without a case keeps that value.
            end = start = DateTime.MinValue;
            // Ranges are relative to the local current date, so the same shortcut gives different
            // dates on different days.
            DateTime today = DateTime.Today;
            switch (shortcut)
            {
                default:
                    break;

                case TimeRangeShortcut.Today:
                    start = today;
                    end = today.EndOfDay();
                    break;

                case TimeRangeShortcut.Yesterday:
                    // Today is already at midnight; stepping back one day and taking its end of
                    // day gives the whole previous day.
                    var yesterday = today.Date;
                    start = yesterday.AddDays(-1);
                    end = start.EndOfDay();
                    break;

                case TimeRangeShortcut.ThisWeek:
                    start = today.BeginningOfWeek();
                    end = today.EndOfWeek();
                    break;

                case TimeRangeShortcut.LastWeek:
                    var beginningOfCurrentWeek = today.BeginningOfWeek();
                    // Last week starts seven days before the start of the current week, and its
                    // end comes from EndOfWeek applied to that start.
                    start = beginningOfCurrentWeek.AddDays(-7);
                    end = start.EndOfWeek();
                    break;

                case TimeRangeShortcut.ThisMonth:
                    start = today.BeginningOfMonth();
                    end = start.EndOfMonth();
                    break;

                case TimeRangeShortcut.LastMonth:
                    var beginningOfCurrentMonth = today.BeginningOfMonth();
                    // AddMonths(-1) on the first of the current month always lands on the first of
                    // the previous month, so day-of-month overflow cannot occur; EndOfMonth then
                    // closes that month.
                    start = beginningOfCurrentMonth.AddMonths(-1);
                    end = start.EndOfMonth();
                    break;
            }
        }

        private void OnLoginStateChanged(IUser user, QuadaDorLoginToken loginToken)
        {
            // In this handler any non-null token counts as logged in.
            var isLoggedIn = loginToken != null;
            // The comparison happens before dispatching, so an unchanged state posts nothing. The
            // assignment runs through InvokeOnMainThread, so the change notification is raised
            // there.
            if (isLoggedIn != IsLoggedIn)
            {
                InvokeOnMainThread(() =>
                {
                    IsLoggedIn = isLoggedIn;
                });
            }
        }
    }
}
