/*
 * Loads the student center activities that a command editor lets the user choose from, and holds
 * the editor's localized labels and inputs. On construction, a background task first tries to
 * fetch the activities from the QuadaDor API and save them as JSON under the user data folder. It
 * then reads that file, or a bundled copy from read-only app data when no user file exists. The
 * activities are turned into items sorted by name and published as ActivityItems. ShowSpinner is
 * on for the whole load and drives ShowActivities and ShowNoActivities. The derived parameter
 * editor redirects ActivityName and LaunchActivity to a LaunchStudentCenter command, so edits are
 * stored on that command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Microsoft.Extensions.Logging;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    /// <summary>
    /// An immutable row for one activity: its title, its thumbnail URI string and the shared
    /// checkmark image, all fixed by the constructor.
    /// </summary>
    public class StudentCenterActivityItem
    {
        public StudentCenterActivityItem(string name, string thumbnailUriString, IBritezaImage checkmarkImage)
        {
            ActivityName = name;
            ActivityThumbnailUriString = thumbnailUriString;
            CheckmarkImage = checkmarkImage;
        }

        public string ActivityName { get; }
        public string ActivityThumbnailUriString { get; }
        public IBritezaImage CheckmarkImage { get; }
    }

    public class LaunchStudentCenterEditorViewModel : SnapViewModelBase, IDisposable
    {
        /// <summary>
        /// The same file name and directory are joined under both the user data and the read-only
        /// app data folders. This lets the bundled copy land at exactly the path that
        /// PopulateActivities reads.
        /// </summary>
        private const string StudentCenterActivityListFilename = "StudentCenterActivities.json";
        private const string StudentCenterDirectoryName = "StudentCenter";

        private readonly IBritezaImage _checkmarkImage;
        private readonly CancellationTokenSource _cts;
        private readonly QuadaDorApi _quadaDorApi;
        /// <summary>
        /// Initialized before the constructor body runs, so the logger is ready when it is passed
        /// to FireAndForget.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<LaunchStudentCenterEditorViewModel>>();
        /// <summary>
        /// Set while a fetch is in progress. A second MaybeCacheStudentCenterActivities call made
        /// meanwhile returns false at once instead of fetching again.
        /// </summary>
        private bool _inActivityCache;
        private bool _launchActivity;
        private ObservableCollection<StudentCenterActivityItem> _activityItems;
        private bool _showSpinner;
        private string _launchActivityTitle;
        private string _activitiesTitle;
        private string _activityNameTitleText;
        private string _activityName;
        private string _noActivitiesTitle;
        private string _activityNamePlaceholder;

        public LaunchStudentCenterEditorViewModel()
        {
            _quadaDorApi = CoreIoc.Provider.Resolve<QuadaDorApi>();
            _cts = new CancellationTokenSource();
            _checkmarkImage = CoreIoc.Provider.Resolve<IResourceService>().GetImage("Selected_TwoColors.emf");

            // Labels are set before loading starts. The load is not awaited, so the constructor
            // returns while activities are still being fetched.
            Localize();
            PopulateActivities().FireAndForget(_logger);
        }

        public ObservableCollection<StudentCenterActivityItem> ActivityItems
        {
            get => _activityItems;
            private set
            {
                // ObservableCollection compares by reference here. Each load assigns a new
                // collection, so a completed load always raises change notifications.
                if (Equals(_activityItems, value))
                    return;
                _activityItems = value;
                // ShowNoActivities is computed from ActivityItems, so the view must be told it may
                // have changed too.
                RaisePropertyChanged(() => ShowNoActivities);
                RaisePropertyChanged(() => ActivityItems);
            }
        }

        public bool ShowSpinner
        {
            get => _showSpinner;
            private set
            {
                if (_showSpinner == value)
                    return;
                _showSpinner = value;
                // Both computed flags depend on ShowSpinner and are re-raised with it.
                RaisePropertyChanged(() => ShowActivities);
                RaisePropertyChanged(() => ShowNoActivities);
                RaisePropertyChanged(() => ShowSpinner);
            }
        }

        public bool ShowActivities => !ShowSpinner;
        /// <summary>
        /// Example: with the spinner off and ActivityItems null or empty, this is true. While the
        /// spinner is on, it is false whatever the items are.
        /// </summary>
        public bool ShowNoActivities => (ActivityItems == null || ActivityItems.Count == 0) && !ShowSpinner;

        public string LaunchActivityTitle
        {
            get => _launchActivityTitle;
            private set
            {
                if (string.Equals(_launchActivityTitle, value, StringComparison.Ordinal))
                    return;
                _launchActivityTitle = value;
                RaisePropertyChanged(() => LaunchActivityTitle);
            }
        }

        public virtual bool LaunchActivity
        {
            get => _launchActivity;
            set
            {
                if (_launchActivity == value)
                    return;
                _launchActivity = value;
                RaisePropertyChanged(() => LaunchActivity);
                // Switching launch mode on or off always clears the typed activity name through
                // the ActivityName setter.
                ActivityName = string.Empty;
            }
        }

        public string ActivitiesTitle
        {
            get => _activitiesTitle;
            private set
            {
                if (string.Equals(_activitiesTitle, value, StringComparison.Ordinal))
                    return;
                _activitiesTitle = value;
                RaisePropertyChanged(() => ActivitiesTitle);
            }
        }

        public string ActivityNameTitleText
        {
            get => _activityNameTitleText;
            private set
            {
                if (string.Equals(_activityNameTitleText, value, StringComparison.Ordinal))
                    return;
                _activityNameTitleText = value;
                RaisePropertyChanged(() => ActivityNameTitleText);
            }
        }

        public virtual string ActivityName
        {
            get => _activityName;
            set
            {
                // Uses an ordinal comparison, so assigning an identical string raises no event.
                if (string.Equals(_activityName, value, StringComparison.Ordinal))
                    return;
                _activityName = value;
                RaisePropertyChanged(() => ActivityName);
            }
        }

        public string NoActivitiesTitle
        {
            get => _noActivitiesTitle;
            private set
            {
                if (string.Equals(_noActivitiesTitle, value, StringComparison.Ordinal))
                    return;
                _noActivitiesTitle = value;
                RaisePropertyChanged(() => NoActivitiesTitle);
            }
        }

        public string ActivityNamePlaceholder
        {
            get => _activityNamePlaceholder;
            private set
            {
                if (string.Equals(_activityNamePlaceholder, value, StringComparison.Ordinal))
                    return;
                _activityNamePlaceholder = value;
                RaisePropertyChanged(() => ActivityNamePlaceholder);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancels before disposing the token source, since a disposed source can no longer be
        /// cancelled.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cts.Cancel();
                _cts.Dispose();
            }
        }

        /// <summary>
        /// This is private and separate from the derived class's Localize. Each constructor calls
        /// its own version.
        /// </summary>
        private void Localize()
        {
            LaunchActivityTitle = Strings.LaunchSCActivity;
            ActivitiesTitle = Strings.Activities;
            ActivityNameTitleText = Strings.ActivityNameTitleKey;
            NoActivitiesTitle = Strings.NoActivities;
            ActivityNamePlaceholder = Strings.ActivityNamePlaceholder;
        }

        private async Task PopulateActivities(CancellationToken token = default)
        {
            // The spinner goes on before the download attempt. A successful download is written to
            // disk before the file below is read, and a failed one leaves any existing file in
            // place.
            ShowSpinner = true;
            await MaybeCacheStudentCenterActivities(token);

            var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();

            // Check if folder has the activity list json, if not copy it over from the readonly app data folder
            var studentCenterDir = Path.Combine(appPaths.UserDataDir, StudentCenterDirectoryName);
            var studentCenterActivityListJson = Path.Combine(studentCenterDir, StudentCenterActivityListFilename);
            // When no user copy exists, the folder is created and the bundled list is copied in.
            // If the copy fails, the spinner stops and ActivityItems stays unset, so
            // ShowNoActivities becomes true.
            if (!fileStore.Exists(studentCenterActivityListJson))
            {
                var sourceClassListJson = Path.Combine(appPaths.ReadonlyAppDataDir,
                    StudentCenterDirectoryName, StudentCenterActivityListFilename);

                fileStore.EnsureFolderExists(studentCenterDir);
                if (!fileStore.TryCopy(sourceClassListJson, studentCenterActivityListJson))
                {
                    ShowSpinner = false;
                    return;
                }
            }

            // Read the json 
            fileStore.TryReadTextFile(studentCenterActivityListJson, out var json);
            IReadOnlyList<StudentCenterActivity> studentCenterActivities;
            // A JSON parse failure is caught. The spinner is hidden and ActivityItems keeps its
            // previous value.
            try
            {
                studentCenterActivities = JsonConvert.DeserializeObject<IReadOnlyList<StudentCenterActivity>>(json);
            }
            catch (Exception)
            {
                ShowSpinner = false;
                return;
            }

            // Builds the rows in file order, then publishes a name-sorted copy in one assignment,
            // so only one change notification fires. For example, titles "Zoo" then "Art" are
            // shown as "Art", "Zoo".
            var activityItems = new ObservableCollection<StudentCenterActivityItem>();
            foreach (var studentCenterActivity in studentCenterActivities)
            {
                var activityItem = new StudentCenterActivityItem(
                    studentCenterActivity.Title,
                    studentCenterActivity.ThumbnailUriString,
                    _checkmarkImage);
                activityItems.Add(activityItem);
            }

            ActivityItems = new ObservableCollection<StudentCenterActivityItem>(activityItems.OrderBy(arg => arg.ActivityName));
            // Turned off after the items are assigned, so ShowNoActivities is re-evaluated against
            // the new collection.
            ShowSpinner = false;
        }

        /// <summary>
        /// Returns true only when the API call succeeded and its result was written to the user
        /// data file.
        /// </summary>
        private async Task<bool> MaybeCacheStudentCenterActivities(CancellationToken token = default)
        {
            if (_inActivityCache)
                return false;

            _inActivityCache = true;

            // If the call does not succeed, the flag is reset so a later attempt can run. The JSON
            // file is left untouched.
            var result = await QuadaDor.TryOperation(() => _quadaDorApi.GetStudentCenterActivitiesAsync(token));
            if (!result.Success)
            {
                _inActivityCache = false;
                return false;
            }

            // Cache activity list to json
            var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            var studentCenterDir = Path.Combine(appPaths.UserDataDir, StudentCenterDirectoryName);
            fileStore.EnsureFolderExists(studentCenterDir);

            var studentCenterActivityListJson = Path.Combine(studentCenterDir, StudentCenterActivityListFilename);
            // Serializes the whole fetched result and overwrites the user copy that
            // PopulateActivities reads next.
            var json = JsonConvert.SerializeObject(result.Value);
            fileStore.WriteFile(studentCenterActivityListJson, json);

            // Cleared on success as well, so future calls can refresh the cache.
            _inActivityCache = false;

            return true;
        }
    }

    /// <summary>
    /// Reads and writes ActivityName and LaunchActivity on the command. The overridden setters
    /// store into the command and raise change events.
    /// </summary>
    public class LaunchStudentCenterParameterEditorViewModel : LaunchStudentCenterEditorViewModel,
        ICommandParametersEditorViewModel
    {
        /// <summary>
        /// The command being edited. ActivityName and LaunchActivity read and write this object
        /// directly.
        /// </summary>
        private readonly LaunchStudentCenter _actualCommand;
        /// <summary>
        /// A localization key, resolved into ParentTitle by Localize.
        /// </summary>
        private readonly string _parentTitleKey;
        private string _parentTitle;
        private string _pageTitleText;

        public LaunchStudentCenterParameterEditorViewModel(LaunchStudentCenter command, string parentTitleKey)
        {
            _actualCommand = command;
            _parentTitleKey = parentTitleKey;
            // The base constructor has already set the base labels and started loading activities.
            // This call adds the parent and page titles.
            Localize();
        }

        public string ParentTitle
        {
            get => _parentTitle;
            private set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                    return;
                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }

        /// <summary>
        /// Reads and writes the command's value instead of the base backing field, which this type
        /// never uses.
        /// </summary>
        public override string ActivityName
        {
            get => _actualCommand.ActivityName;
            set
            {
                if (string.Equals(_actualCommand.ActivityName, value, StringComparison.Ordinal))
                    return;
                _actualCommand.ActivityName = value;
                RaisePropertyChanged(() => ActivityName);
            }
        }

        public override bool LaunchActivity
        {
            get => _actualCommand.LaunchActivity;
            set
            {
                if (_actualCommand.LaunchActivity == value)
                    return;
                _actualCommand.LaunchActivity = value;
                RaisePropertyChanged(() => LaunchActivity);
                // Clearing the name goes through the overridden ActivityName, so the empty string
                // is written into the command.
                ActivityName = string.Empty;
            }
        }

        /// <summary>
        /// Reports the concrete editor type, not the declared base type.
        /// </summary>
        public Type ActualViewModelType => typeof(LaunchStudentCenterParameterEditorViewModel);

        /// <summary>
        /// Exposes the same command instance this editor modifies.
        /// </summary>
        public CommandHandler Command => _actualCommand;

        public string PageTitleText
        {
            get => _pageTitleText;
            private set
            {
                if (string.Equals(_pageTitleText, value, StringComparison.Ordinal))
                    return;
                _pageTitleText = value;
                RaisePropertyChanged(() => PageTitleText);
            }
        }

        private void Localize()
        {
            // Resolves the key passed at construction using the culture currently set on Strings.
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            PageTitleText = Strings.LaunchSCCmdNameKey;
        }
    }
}
