/*
 * Opens an activity file through MpsManager and builds the per-activity object graph for it, then
 * forwards page, project, property and mode requests to that graph. LoadActivity opens the file
 * and hands the manager to LoadActivityFromManager. That method replaces the Autofac child scope,
 * registers the freshly built context, page manager and window host in it, and resolves the editor
 * interfaces from it. Most later calls read those fields or resolve services from the current
 * scope, so they expect a loaded activity first. Dispose tears the scope and window down and
 * closes the file last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using PelteMex.AppManager;
using PelteMex.AseAtom;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Activities.ActivityBrowser;
using PelteMex.Rubicon.Activities.Helpers;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.AtomScripts;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Images;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Input.DragHandlers;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.RichText;
using PelteMex.Rubicon.Settings;
using ProjectSys;

namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// Front object for one loaded activity at a time. Loading another activity replaces the scope
    /// and every interface field below, so references taken from an earlier getter belong to the
    /// previous activity.
    /// </summary>
    [RubiconObjectProxyable]
    public class ActivityManager
    {
#region Fields

        /// <summary>
        /// Static, so each construction of this class overwrites the value seen by every instance.
        /// </summary>
        private static AppMngr _appMngr;
        private readonly IActivityTreeNodeBuilder _activityTreeNodeBuilder;
        /// <summary>
        /// Parent container; every activity scope is started from it.
        /// </summary>
        private readonly ILifetimeScope _rootScope;
        /// <summary>
        /// Child scope holding the current activity's objects. It is null until the first load, and
        /// disposing it releases the project context, which runs StopAll on it.
        /// </summary>
        private ILifetimeScope _currentActivityScope;
        /// <summary>
        /// Kept across loads: a later LoadActivity closes and reopens this same instance rather
        /// than creating a new one.
        /// </summary>
        private MpsManager _manager;
        private MainWindowHost _mainWindowHost;
        /// <summary>
        /// These fields are rebuilt by each LoadActivityFromManager call and refer to the activity
        /// that is loaded now.
        /// </summary>
        private MpsContext _projectContext;
        private OpenPageManager _openPageManager;
        private ActivityDrawingSurfaceInterface _drawingSurfaceInterface;
        private DesignerInterface _designerInterface;
        private AtomScriptInterface _atomScriptInterface;
        private SymbolEditorInterface _symbolEditorInterface;
        private IInputInterface _inputInterface;
        private ActivityConverterInterface _activityConverterInterface;

#endregion

#region Constructors

        // Should only be constructed via Autofac registration
        public ActivityManager(AppMngr appMngr, IActivityTreeNodeBuilder activityTreeNodeBuilder, ILifetimeScope rootScope)
        {
            // Construction only stores dependencies and subscribes to the AppUI exit events; no
            // activity exists until a load call is made.
            _appMngr = appMngr;
            _activityTreeNodeBuilder = activityTreeNodeBuilder;
            _rootScope = rootScope;

            // Both handlers only turn the AppUI callback into an ExitRequest event; Dispose
            // unsubscribes them.
            _appMngr.AppUI.OnTryExitRun += AppUI_OnTryExitRun;
            _appMngr.AppUI.OnExitApp += AppUI_OnExitApp;
        }

#endregion

#region Events

        /// <summary>
        /// Raised with Exit or TryExit when the app asks to exit, depending on the alwaysExit flag,
        /// and with TryExitRun when the app asks to leave run mode.
        /// </summary>
        public event Action<ExitRequestType> ExitRequest;

#endregion

#region Methods

        /// <summary>
        /// Cached getters such as this one return null before the first load, while the resolving
        /// getters below throw because the scope is still null.
        /// </summary>
        public ActivityDrawingSurfaceInterface GetDrawingSurfaceInterface()
        {
            return _drawingSurfaceInterface;
        }

        public DesignerInterface GetDesignerInterface()
        {
            return _designerInterface;
        }

        public AtomScriptInterface GetAtomScriptInterface()
        {
            return _atomScriptInterface;
        }

        /// <summary>
        /// Resolved fresh from the current scope on every call rather than cached, so it always
        /// belongs to the activity loaded now.
        /// </summary>
        public ProjectVariableInterface GetProjectVariableInterface()
        {
            return _currentActivityScope.Resolve<ProjectVariableInterface>();
        }

        public SymbolEditorInterface GetSymbolEditorInterface()
        {
            return _symbolEditorInterface;
        }

        /// <summary>
        /// Also resolved per call from the current scope, like the project variable interface.
        /// </summary>
        public RichTextEditorInterface GetRichTextEditorInterface()
        {
            return _currentActivityScope.Resolve<RichTextEditorInterface>();
        }

        public IInputInterface GetInputInterface()
        {
            return _inputInterface;
        }

        public ActivityConverterInterface GetActivityConverterInterface()
        {
            return _activityConverterInterface;
        }

        /// <summary>
        /// The editable flag controls both file access and component copying; a read-only open
        /// never copies components.
        /// </summary>
        public void LoadActivity(string fileName, ApplicationMode mode, bool editable = true)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // The first load creates the manager. Later loads close the previously opened file on
            // the same instance before opening the new one.
            if (_manager == null)
            {
                _manager = new MpsManager();
            }
            else
            {
                _manager.Close();
            }

            var access = editable ? FileAccess.ReadWrite : FileAccess.Read;
            // Components are copied only for an editable file opened in Design mode, e.g.
            // editable=true with Run mode gives false.
            var copyComponents = editable && mode == ApplicationMode.Design;
            // A false result from Open becomes a generic exception carrying the file name, and the
            // scope and window are left as they were.
            if (!_manager.Open(fileName, access, copyComponents))
            {
                throw new Exception("Could not load activity " + fileName);
            }

            LoadActivityFromManager(_manager, mode);
            stopWatch.Stop();
        }

        /// <summary>
        /// Can also be called directly with a manager that is already open. Any earlier window is
        /// removed from the app's open windows and the earlier scope is disposed before the new
        /// graph is built.
        /// </summary>
        public void LoadActivityFromManager(MpsManager manager, ApplicationMode mode)
        {
            _manager = manager;

            if (_mainWindowHost != null)
            {
                _appMngr.AppUI.OpenWindows.Remove(_mainWindowHost);
            }

            // Disposing the old scope releases its project context and runs StopAll on it before
            // the replacement context is created.
            _currentActivityScope?.Dispose();
            // The configuration callback runs while the scope is being built, so the context, page
            // manager and host are constructed here and registered as ready instances rather than
            // types.
            _currentActivityScope = _rootScope.BeginLifetimeScope(builder =>
            {
                _projectContext = new MpsContext(_manager, _appMngr.ScriptEngine);
                _openPageManager = new OpenPageManager(_manager);

                _mainWindowHost = new MainWindowHost(
                    _manager,
                    _appMngr,
                    _appMngr.DesignManager,
                    _openPageManager,
                    _rootScope.Resolve<ITranslationService>());

                // Each mode handler the host owns is registered under its own concrete type, so
                // services in this scope can take a specific mode as a dependency.
                foreach (var pair in _mainWindowHost.AppModeHandlers)
                {
                    builder.RegisterInstance(pair.Value).AsSelf().SingleInstance();
                }

                builder.RegisterInstance(_manager).AsSelf().SingleInstance();

                // OnRelease ties StopAll on the context to disposal of this scope.
                builder.RegisterInstance(_projectContext).AsSelf().SingleInstance()
                        .OnRelease(r => r.StopAll());

                // The host is exposed under its own type, its interface and its base class, so any
                // of the three resolves to this one instance.
                builder.RegisterInstance(_mainWindowHost).AsSelf().As<IMainWindowHost>().As<MainWindowHostBase>()
                        .SingleInstance();

                builder.RegisterInstance(_openPageManager).AsSelf().SingleInstance();
                builder.RegisterInstance(_manager.MediaManager).AsSelf().SingleInstance();

                // Registered as a type and not an instance, so the container constructs it and can
                // inject the scoped instances above.
                builder.RegisterType<ActivityConverterInterface>();
            });

            // These resolves must come after the scope is built, because the interfaces depend on
            // the instances registered in it.
            _drawingSurfaceInterface = _currentActivityScope.Resolve<ActivityDrawingSurfaceInterface>();
            _designerInterface = _currentActivityScope.Resolve<DesignerInterface>();
            _atomScriptInterface = _currentActivityScope.Resolve<AtomScriptInterface>();
            _symbolEditorInterface = _currentActivityScope.Resolve<SymbolEditorInterface>();
            _activityConverterInterface = _currentActivityScope.Resolve<ActivityConverterInterface>();

            // this line is a bad hack to inject the IAtomCommander into the InputHelper class because Rubicon can't do it on
            // its own for the MainWindow
            InputHelper.AtomCommander = _currentActivityScope.Resolve<IAtomCommander>();
            // The input commander comes from the process-wide factory, not from the scope.
            InputHelper.InputCommander = InputManagerFactory.Instance();

            // The main window has to exist before the drawing surface is notified and before the
            // input interface is built, because both work on the host's window.
            _mainWindowHost.CreateMainWindow(_projectContext, _currentActivityScope.Resolve<ITextMeasurementService>(),
                                             _currentActivityScope.Resolve<IAtomCommander>(), mode);
            _drawingSurfaceInterface.OnMainWindowCreated();

            // Built by hand from the host and the trackers resolved from this scope; every
            // registered drag item handler is passed in as an enumerable.
            _inputInterface = new InputInterface(
                _mainWindowHost,
                _currentActivityScope.Resolve<IKeyboardStateTracker>(),
                _currentActivityScope.Resolve<IMouseStateTracker>(),
                _currentActivityScope.Resolve <IEnumerable<IDragItemHandler>>());

            // so both sides have a reference to each other
            InputManagerFactory.Instance().InputInterface = _inputInterface;

            // The window becomes current first, then the page is fitted, and only then is the host
            // added to the open windows.
            _appMngr.AppUI.CurrentWindow = _mainWindowHost;

            _mainWindowHost.MainWindow.FitCurrentPage();
            _appMngr.AppUI.OpenWindows.Add(_mainWindowHost);
            // The lambda reads the field when it runs, so the printer always comes from whichever
            // activity scope is current at that moment, not from the one present at registration.
            ScriptAtomPrinterFactory.Register(() => _currentActivityScope.Resolve<IScriptAtomPrinter>());
        }

        /// <summary>
        /// Switches modes in place without reloading the file; the optional page id opens that page
        /// once the new mode is active.
        /// </summary>
        public void SetApplicationMode(ApplicationMode mode, int? changeToPageId = null)
        {
            try
            {
                // Pending async tasks are cancelled only when a tracker is registered in the
                // scope; otherwise this step is skipped.
                if (_currentActivityScope.TryResolve(out IAsyncTaskTracker taskTracker))
                {
                    taskTracker.CancelPendingTasks();
                }
                // Drawing stays suspended while the old window state is shut down and the mode and
                // page change, so intermediate states are not drawn.
                using (_mainWindowHost.MainWindow.DoSuspendDrawing(false))
                {
                    // Shutdown happens before the mode change, so the ProjectClose script event
                    // (raised only when leaving Run mode) still sees the old mode.
                    ShutdownMainWindow();
                    _mainWindowHost.ChangeApplicationMode(mode);

                    if (changeToPageId != null)
                    {
                        // Uses the internal open, which does not reload input, unlike the public
                        // OpenPage.
                        OpenPageInternal(changeToPageId.Value);
                    }
                }
            }
            finally
            {
                // Resumes repeatedly until the window reports drawing is no longer suspended. This
                // clears any suspension still active after the body, including after an exception.
                while (_mainWindowHost.MainWindow.IsDrawingSuspended())
                {
                    _mainWindowHost.MainWindow.ResumeDrawing(false);
                }
            }
        }

        public string GetFileName()
        {
            // These three members read the root project and file of the current manager, so they
            // need a loaded activity.
            return _manager.FullPath;
        }

        public string GetName()
        {
            return _manager.RootProject.Name;
        }

        public bool Rename(string newName)
        {
            return _manager.RootProject.Rename(newName);
        }

        /// <summary>
        /// Builds the tree from the context's root project with tags always left out; only
        /// thumbnails can be switched off by the caller.
        /// </summary>
        public ActivityTreeNode GetActivityTree(bool includeThumbnails = true)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            var result = _activityTreeNodeBuilder.BuildTree(
                _projectContext.RootProject,
                includeTags: false,
                includeThumbnails);

            stopWatch.Stop();

            return result;
        }

        // options.sourcePath, options.destinationFolderId, options.reassignMediaIDs, options.annotation 
        public int ImportActivity(ActivityImportOptions options)
        {
            // Importers and record services are resolved from the current scope on each call, so
            // they act on the activity loaded now.
            var projectImporter = _currentActivityScope.Resolve<IProjectImporter>();
            return projectImporter.ImportActivity(options);
        }

        public void RemoveProject(int projectId)
        {
            var pageRecordService = _currentActivityScope.Resolve<IPageRecordService>();
            pageRecordService.RemoveProject(projectId);
        }

        public int DuplicateProject(int projectId)
        {
            var projectRecordService = _currentActivityScope.Resolve<IProjectRecordService>();
            return projectRecordService.DuplicateProject(projectId);
        }

        public bool RenameProject(int folderId, string newName)
        {
            // The project looked up by folder id is used directly; the result of Rename is
            // returned as-is.
            MpsProject project = _projectContext.GetProject(folderId);
            return project.Rename(newName);
        }

        // options.sourcePath, options.destinationFolderId, options.reassignMediaIDs, options.annotation 
        public int ImportPage(PageImportOptions options)
        {
            var projectImporter = _currentActivityScope.Resolve<IProjectImporter>();
            return projectImporter.ImportPage(options);
        }

        /// <summary>
        /// Returns false when the page manager yields no page. Drawing is suspended during the
        /// switch, and the input method and injected screen model items are reloaded afterwards.
        /// </summary>
        public bool OpenPage(int pageId)
        {
            try
            {
                using (_mainWindowHost.MainWindow.DoSuspendDrawing(true))
                {
                    var stopWatch = new Stopwatch();
                    stopWatch.Start();

                    var success = OpenPageInternal(pageId) != null;

                    stopWatch.Stop();

                    _mainWindowHost.ReloadInputMethod();
                    InputManagerFactory.Instance().ReloadInjectedScreenModelItems();

                    return success;
                }
            }
            catch (Exception)
            {
                // On failure, drawing is resumed until the window no longer reports suspension,
                // and the original exception is rethrown unchanged.
                while (_mainWindowHost.MainWindow.IsDrawingSuspended())
                {
                    _mainWindowHost.MainWindow.ResumeDrawing(true);
                }
                throw;
            }
        }

        // Restricting visibility because this method does NOT reset mouse state. It
        // should only be called from tests as a quick way of opening a page without
        // simulating mouse clicks.
        internal Page OpenPageInternal(int pageId)
        {
            // The page is returned even when it is already current; in that case no page change or
            // selection happens.
            var page = _openPageManager.OpenPage(_mainWindowHost.MainWindow, pageId);
            if (page != null && page != _mainWindowHost.MainWindow.CurrentPage)
            {
                _mainWindowHost.MainWindow.ChangePage(page);
                (_mainWindowHost.CurrentModeHandler as DesignMode)?.SelectionAdd(page);
            }

            return page;
        }

        /// <summary>
        /// Returns the new page's id, or null when the record service creates nothing. A created
        /// page is opened through the public OpenPage, so input is reloaded as well.
        /// </summary>
        public int? AddPage(string name, int width, int height)
        {
            var pageRecordService = _currentActivityScope.Resolve<IPageRecordService>();
            var page = pageRecordService.AddPage(_mainWindowHost.MainWindow, name, width, height);
            if (page != null)
            {
                OpenPage(page.PageId);
            }

            return page?.PageId;
        }

        public void ClosePage()
        {
            // Closes the window's current page; the page id is not needed.
            _mainWindowHost.MainWindow.PageClose();
        }

        public bool RemovePage(int pageId)
        {
            var pageRecordService = _currentActivityScope.Resolve<IPageRecordService>();
            // Deletion goes through the record service; the open-page bookkeeping in this class is
            // left untouched.
            return pageRecordService.DeletePage(pageId);
        }

        public bool RenamePage(int pageId, string newName)
        {
            // An unknown id returns false rather than throwing.
            MpsPage page = _projectContext.GetPage(pageId);
            if (page == null)
            {
                return false;
            }

            return page.Rename(newName);
        }

        public bool DuplicatePage(int pageId, string name)
        {
            var pageRecordService = _currentActivityScope.Resolve<IPageRecordService>();
            // Success means the record service returned a page; the copy is not opened.
            return pageRecordService.DuplicatePage(_mainWindowHost.MainWindow, pageId, name) != null;
        }

        public bool MovePageUp(int pageId, int beforePageId)
        {
            // The Up and Down entry points differ only in the forward flag passed to SetOrderOf:
            // false for Up, true for Down.
            return MovePage(pageId, beforePageId, moveDown: false);
        }

        public bool MovePageDown(int pageId, int afterPageId)
        {
            return MovePage(pageId, afterPageId, moveDown: true);
        }

        /// <summary>
        /// Returns false if either id is unknown. A page in another folder is first moved into the
        /// target page's folder, so the reorder then happens within one folder.
        /// </summary>
        private bool MovePage(int pageId, int targetPageId, bool moveDown)
        {
            var page = _projectContext.GetPage(pageId);
            var targetPage = _projectContext.GetPage(targetPageId);

            if (page == null || targetPage == null)
            {
                return false;
            }

            // FirstParent is used as the folder, so only the page's first parent is compared and
            // reordered.
            var sourceFolder = page.FirstParent;
            var targetFolder = targetPage.FirstParent;
            if (sourceFolder != targetFolder)
            {
                page.MoveTo(targetFolder);
            }

            // For example, moving page 7 down relative to page 3 in another folder: page 7 is
            // moved into page 3's folder, then ordered with forward set to true.
            return targetFolder.SetOrderOf(page, targetPage, forward: moveDown);
        }

        public bool MovePageToFolder(int pageId, int folderId)
        {
            // The folder id is looked up as a project, and a null result for either lookup returns
            // false before anything is moved.
            var page = _projectContext.GetPage(pageId);
            var targetFolder = _projectContext.GetProject(folderId);

            if (page == null || targetFolder == null)
            {
                return false;
            }

            page.MoveTo(targetFolder);

            // "After" in this case will simply move the page to the front of the new folder's page list.
            return targetFolder.SetOrderOf(page, targetFolder.FirstPage(), forward: false);
        }

        public void SavePersistentState()
        {
            // Persistent variables are saved only while the host is in Run mode; in other modes
            // the call does nothing.
            if (_mainWindowHost.Mode == ApplicationMode.Run)
            {
                _projectContext.SaveAllPersistentVariables();
            }
        }

        public string PreviewThumbnailUrl(int pageId)
        {
            // Only an open page with unsaved changes gets a fresh thumbnail; a clean or closed
            // page yields an empty string.
            var page = _openPageManager.GetOpenPages().FirstOrDefault(p => p.IsDirty && p.PageId == pageId);
            if (page != null)
            {
                // Dirtiness is overridden so the generator renders the in-memory page state.
                var previewPageThumbnail = ThumbnailGeneratorFactory.Create().GenerateThumbnail(page, overridePageDirtyness: true);
                return previewPageThumbnail.ToImageDataUrl();
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies the root project's string properties into a new object. Date fields become null
        /// when their stored text is empty, and are parsed with the current culture otherwise.
        /// </summary>
        public ActivityProperties LoadProperties()
        {
            ActivityProperties activityProperties = new ActivityProperties();
            activityProperties.FileName = Path.GetFileName(_manager.FullPath);
            activityProperties.Target = _manager.RootProject.Properties[ContentPropertyList.Type.Target];
            activityProperties.CreatedAt = _manager.RootProject.Properties[ContentPropertyList.Type.CreatedAt].Length > 0 ? Convert.ToDateTime(_manager.RootProject.Properties[ContentPropertyList.Type.CreatedAt]) : (DateTime?)null;
            activityProperties.CreatedBy = _manager.RootProject.Properties[ContentPropertyList.Type.CreatedBy];
            activityProperties.CreatedWith = _manager.RootProject.Properties[ContentPropertyList.Type.CreatedWith];
            activityProperties.ModifiedAt = _manager.RootProject.Properties[ContentPropertyList.Type.ModifiedAt].Length > 0 ? Convert.ToDateTime(_manager.RootProject.Properties[ContentPropertyList.Type.ModifiedAt]) : (DateTime?)null;
            activityProperties.ModifiedWith = _manager.RootProject.Properties[ContentPropertyList.Type.ModifiedWith];
            activityProperties.Description = _manager.RootProject.Properties[ContentPropertyList.Type.Description];
            activityProperties.DeveloperKey = _manager.RootProject.Properties[ContentPropertyList.Type.DeveloperKey];
            activityProperties.Tags = _manager.RootProject.Properties[ContentPropertyList.Type.Tags];
            activityProperties.ProjectFileType = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectFileType];
            activityProperties.ProjectOpenAction = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenAction];
            activityProperties.ProjectOpenActionWhen = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenActionWhen];
            activityProperties.ProjectOpenPage = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenPage];
            activityProperties.HelpText = _manager.RootProject.Properties[ContentPropertyList.Type.HelpText];
            activityProperties.ProjectOwner = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOwner];
            activityProperties.ProjectSku = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectSku];
            activityProperties.Version = _manager.RootProject.Properties[ContentPropertyList.Type.Version];
            activityProperties.FromVersion = _manager.RootProject.Properties[ContentPropertyList.Type.FromVersion];
            activityProperties.FromFile = _manager.RootProject.Properties[ContentPropertyList.Type.FromFile];
            // Flags compare case-insensitively against TRUE, so "True" and "true" are set and any
            // other text, including empty, is false.
            activityProperties.NonAccessible = _manager.RootProject.Properties[ContentPropertyList.Type.NonAccessible].ToUpper() == "TRUE";
            activityProperties.ContentVersion = _manager.RootProject.Properties[ContentPropertyList.Type.ContentVersion];
            activityProperties.ProductId = _manager.RootProject.Properties[ContentPropertyList.Type.ProductId];
            activityProperties.HasCompletion = _manager.RootProject.Properties[ContentPropertyList.Type.HasCompletion].ToUpper() == "TRUE";
            activityProperties.HasScore = _manager.RootProject.Properties[ContentPropertyList.Type.HasScore].ToUpper() == "TRUE";
            activityProperties.HasPerfEvents = _manager.RootProject.Properties[ContentPropertyList.Type.HasPerfEvents].ToUpper() == "TRUE";
            activityProperties.EmbedSymbols = _manager.RootProject.Properties[ContentPropertyList.Type.EmbedSymbols].ToUpper() == "TRUE";
            activityProperties.SmallPageThumbnails = _manager.RootProject.Properties[ContentPropertyList.Type.SmallPageThumbnails].ToUpper() == "TRUE";
            // The stored thumbnail is always converted to a data URL, while HasThumbnail records
            // separately whether one exists.
            activityProperties.ThumbnailUrl = _manager.RootProject.LoadThumbnailRaw().ToImageDataUrl();

            activityProperties.ContentType = DetermineActivityContentType(_manager.RootProject.Properties[ContentPropertyList.Type.ContentType]);

            // The comma-separated categories text is split into category and subcategory pairs by
            // GetCategories.
            activityProperties.Categories = GetCategories(_manager.RootProject.Properties[ContentPropertyList.Type.Categories]);

            activityProperties.HasThumbnail = _manager.RootProject.HasThumbnail();

            return activityProperties;
        }

        /// <summary>
        /// Null string fields leave the stored value unchanged, while every boolean is always
        /// written as "True" or "False". The project is saved at the end.
        /// </summary>
        public void SaveProperties(ActivityProperties activityProperties)
        {
            if (activityProperties.Target != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.Target] = activityProperties.Target;
            }
            if (activityProperties.CreatedAt != null)
            {
                // The date is written with its default ToString, and LoadProperties parses it back
                // with Convert.ToDateTime, so both sides use the current culture.
                _manager.RootProject.Properties[ContentPropertyList.Type.CreatedAt] = activityProperties.CreatedAt.ToString();
            }
            if (activityProperties.CreatedBy != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.CreatedBy] = activityProperties.CreatedBy;
            }
            if (activityProperties.CreatedWith != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.CreatedWith] = activityProperties.CreatedWith;
            }
            if (activityProperties.ModifiedAt != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ModifiedAt] = activityProperties.ModifiedAt.ToString();
            }
            if (activityProperties.ModifiedWith != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ModifiedWith] = activityProperties.ModifiedWith;
            }
            if (activityProperties.Description != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.Description] = activityProperties.Description;
            }
            if (activityProperties.DeveloperKey != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.DeveloperKey] = activityProperties.DeveloperKey;
            }
            if (activityProperties.Tags != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.Tags] = activityProperties.Tags;
            }
            if (activityProperties.ProjectFileType != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectFileType] = activityProperties.ProjectFileType;
            }
            if (activityProperties.ProjectOpenAction != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenAction] = activityProperties.ProjectOpenAction;
            }
            if (activityProperties.ProjectOpenActionWhen != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenActionWhen] = activityProperties.ProjectOpenActionWhen;
            }
            if (activityProperties.ProjectOpenPage != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenPage] = activityProperties.ProjectOpenPage;
            }
            if (activityProperties.HelpText != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HelpText] = activityProperties.HelpText;
            }
            if (activityProperties.ProjectOwner != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOwner] = activityProperties.ProjectOwner;
            }
            if (activityProperties.ProjectSku != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectSku] = activityProperties.ProjectSku;
            }
            if (activityProperties.Version != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.Version] = activityProperties.Version;
            }
            if (activityProperties.FromVersion != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.FromVersion] = activityProperties.FromVersion;
            }
            if (activityProperties.FromFile != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.FromFile] = activityProperties.FromFile;
            }
            if (activityProperties.NonAccessible)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.NonAccessible] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.NonAccessible] = "False";
            }
            if (activityProperties.ContentVersion != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ContentVersion] = activityProperties.ContentVersion;
            }
            if (activityProperties.ProductId != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProductId] = activityProperties.ProductId;
            }
            if (activityProperties.ProductUrl != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProductUrl] = activityProperties.ProductUrl;
            }
            if (activityProperties.HasCompletion)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasCompletion] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasCompletion] = "False";
            }
            if (activityProperties.HasScore)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasScore] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasScore] = "False";
            }
            if (activityProperties.HasPerfEvents)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasPerfEvents] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasPerfEvents] = "False";
            }
            if (activityProperties.EmbedSymbols)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.EmbedSymbols] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.EmbedSymbols] = "False";
            }
            if (activityProperties.SmallPageThumbnails)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.SmallPageThumbnails] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.SmallPageThumbnails] = "False";
            }
            // A thumbnail is stored only when it is flagged and a URL is given; in every other
            // case the stored thumbnail is cleared.
            if (activityProperties.HasThumbnail && activityProperties.ThumbnailUrl != null)
            {
                // The PNG data URL prefix is stripped and the rest is decoded as Base64. Text that
                // is not valid Base64 makes Convert throw a FormatException before anything is
                // saved.
                var stream = Convert.FromBase64String(activityProperties.ThumbnailUrl.Replace("data:image/png;base64,", ""));
                _manager.RootProject.SaveThumbnail(stream);
            }
            else
            {
                _manager.RootProject.ClearThumbnail();
            }

            // The content type is written even when it is NotSet, as that enum name.
            _manager.RootProject.Properties[ContentPropertyList.Type.ContentType] = activityProperties.ContentType.ToString();
            _manager.RootProject.Save();
        }

        private ActivityContentType DetermineActivityContentType(string contentTypeString)
        {
            // The match is exact and case-sensitive; for example "onscreen" or an empty string
            // gives NotSet.
            switch (contentTypeString)
            {
                case "Onscreen":
                    return ActivityContentType.Onscreen;
                case "Print":
                    return ActivityContentType.Print;
                default:
                    return ActivityContentType.NotSet;
            }
        }

        /// <summary>
        /// Splits on commas, then on the first backslash. For example "Math\Algebra\Linear,Art"
        /// gives Math with subcategory Algebra\Linear, and Art with no subcategory.
        /// </summary>
        private List<ActivityCategory> GetCategories(string categoryString)
        {
            List<ActivityCategory> categories = new List<ActivityCategory>();
            // An empty input still yields one element, so the list then holds a single category
            // with an empty name.
            foreach (var category in categoryString.Split(','))
            {
                string majorCategory = string.Empty;
                string minorCategory = string.Empty;
                if (category.Contains("\\"))
                {
                    majorCategory = category.Split('\\')[0];
                    // Taking the rest of the text after the first backslash keeps any further
                    // backslashes inside the subcategory.
                    minorCategory = category.Substring(majorCategory.Length + 1);
                    categories.Add(new ActivityCategory { Category = majorCategory, SubCategory = minorCategory });
                }
                else
                {
                    categories.Add(new ActivityCategory { Category = category });
                }
            }
            return categories;
        }

        /// <summary>
        /// Does nothing when no window exists. Otherwise AtomSystem handles the exit, with the
        /// confirm flag passed through.
        /// </summary>
        public async Task ExitRunMode(bool confirm)
        {
            var mainWindow = _mainWindowHost?.MainWindow;
            if (mainWindow == null)
            {
                return;
            }

            await AtomSystem.ExitApplication(mainWindow, confirm, false);
        }

        private void AppUI_OnExitApp(bool alwaysExit)
        {
            ExitRequest?.Invoke(alwaysExit ? ExitRequestType.Exit : ExitRequestType.TryExit);
        }

        private void AppUI_OnTryExitRun()
        {
            ExitRequest?.Invoke(ExitRequestType.TryExitRun);
        }

        /// <summary>
        /// The current page record is captured before Shutdown so it can still be passed to the
        /// ProjectClose event afterwards. That event runs only when the host is in Run mode.
        /// </summary>
        private void ShutdownMainWindow()
        {
            var currentPageRecord = _mainWindowHost?.MainWindow?.CurrentPage?.PageRecord;
            _mainWindowHost?.MainWindow?.Shutdown();
            if (_mainWindowHost?.Mode == ApplicationMode.Run)
            {
                _mainWindowHost?.MainWindow?.ExecuteProjectEvent(ScriptEventType.ProjectClose, currentPageRecord);
            }
        }

        /// <summary>
        /// Order matters here. Input is detached and the window removed first, then the surface and
        /// window are shut down, and the scope is disposed after the host.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Clearing the factory's reference means input reaching the shared factory no
                // longer points at this activity's interface.
                InputManagerFactory.Instance().InputInterface = null;
                _appMngr.AppUI.OpenWindows.Remove(_mainWindowHost);

                _drawingSurfaceInterface?.Dispose();
                ShutdownMainWindow();
                _mainWindowHost?.Dispose();

                // Disposing the scope releases the registered project context, which stops it
                // through its OnRelease handler.
                _currentActivityScope?.Dispose();

                _drawingSurfaceInterface = null;
                _projectContext = null;
                _mainWindowHost = null;

                _appMngr.AppUI.OnTryExitRun -= AppUI_OnTryExitRun;
                _appMngr.AppUI.OnExitApp -= AppUI_OnExitApp;
                _appMngr.AppUI.CurrentWindow = null;
                // The converter is disposed directly here, even though the scope also built it.
                _activityConverterInterface?.Dispose();
            }
            finally
            {
                // The activity file is closed in finally, so it is released even when an earlier
                // teardown step throws.
                _manager?.Close();
            }
        }

#endregion
    }
}
