/*
 * Sets up the MvvmCross application layer: Initialize registers the core services as singletons,
 * including this instance, before calling the base initialization. When CoreIoc raises
 * TypeRegistrationCompleted, a one-shot handler runs every registered IAsyncStartupAction at once
 * and waits for all of them. A failing action is logged, not rethrown. The other IMvxApplication
 * members do nothing, and view model locator lookup returns null.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin;
using MvvmCross.ViewModels;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;
using Snap.Core.ViewModels.Converters;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Editor;
using Snap.Core.ViewModels.Common;
using Snap.Core.Utilities;
using Snap.Core.Services;
using Snap.Core.Ioc;
using Microsoft.Extensions.Logging;
using Snap.Core.Tts;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace Snap.Core.ViewModels
{
    /// <summary>
    /// Represents the MvxApplication layer for the Snap Application.
    /// </summary>
    public sealed class SnapApplication : SnapModel, IMvxApplication
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SnapApplication"/> class.
        /// </summary>
        /// <param name="appIdentitiesDelegate">
        /// An <see cref="ISnapAppIdentitiesDelegate"/> instance that specifies platform-specific
        /// information.
        /// </param>
        public SnapApplication(ISnapAppIdentitiesDelegate appIdentitiesDelegate) : base(appIdentitiesDelegate, new Lazy<IGlobalSettings>(GlobalSettings.Factory))
        {
            // The handler is attached at construction, so it is in place before type registration
            // completes.
            CoreIoc.TypeRegistrationCompleted += OnTypeRegistrationCompleted;
        }

        #endregion

        #region Methods

        private void OnTypeRegistrationCompleted(object sender, System.EventArgs e)
        {
            // The handler detaches itself first, so a later raise of the event cannot run the
            // startup actions a second time.
            CoreIoc.TypeRegistrationCompleted -= OnTypeRegistrationCompleted;
            // The actions start on the thread pool instead of the thread that raised the event,
            // and the handler waits for all of them to finish.
            Task.Run(ExecuteStartupActionsAsync).WaitUnwrapped();
        }

        /// <summary>
        /// Initialize the Snap application.
        /// </summary>
        /// <remarks>It is suitable to put all registrations here.</remarks>
        public override void Initialize()
        {
            CoreIoc.Provider.RegisterSingleton<IValueConverterLookup, ValueConverterLookup>();
            CoreIoc.Provider.RegisterSingleton<IElevenLabsSpeechErrorAnalyzer, ElevenLabsSpeechErrorAnalyzer>();
            CoreIoc.Provider.RegisterSingleton<IElevenLabsCredentialsDelegate, ElevenLabsCredentialsDelegate>();
            CoreIoc.Provider.RegisterSingleton<SnapViewModel>();
            // The factory returns the SnapViewModel singleton, so IEulaDialogHelper and
            // SnapViewModel resolve to one shared instance.
            CoreIoc.Provider.RegisterSingleton<IEulaDialogHelper>(p => p.GetRequiredService<SnapViewModel>());
            CoreIoc.Provider.RegisterSingleton<IDialogPresenter, DialogPresenter>();
            CoreIoc.Provider.RegisterSingleton<ISnapMessageAlert, SnapMessageAlert>();
            CoreIoc.Provider.RegisterSingleton(this);

            base.Initialize();
        }

        /// <inheritdoc />
        void IMvxApplication.LoadPlugins(IMvxPluginManager pluginManager)
        {
        }

        /// <inheritdoc />
        Task IMvxApplication.Startup()
        {
            // No startup work happens here; it runs from OnTypeRegistrationCompleted instead.
            return Task.CompletedTask;
        }

        private Task ExecuteStartupActionsAsync()
        {
            var logger = CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger<SnapApplication>();

            logger.LogInformation("Executing Startup Actions");
            // Select starts every action at once, and each wrapper catches its own exceptions, so
            // the combined task does not fault because of an action. With no registered actions,
            // WhenAll completes at once and only the trace is logged.
            return Task.WhenAll(CoreIoc.Provider.ResolveAll<IAsyncStartupAction>()
                .Select(async action =>
                {
                    try
                    {
                        logger.LogDebug("Executing Startup Action: " + action.GetType().FullName);
                        // The call is inside the try, so an exception thrown before
                        // DoActionAsync's first await is caught and logged as well.
                        await action.DoActionAsync().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, "Error resolving app startup action: " + action.GetType().FullName);
                    }
                })).ContinueWith(t => logger.LogTrace("Startup Actions Executed"));
        }

        /// <inheritdoc/>
        void IMvxApplication.Reset()
        {
        }

        IMvxViewModelLocator IMvxViewModelLocatorCollection.FindViewModelLocator(
            MvxViewModelRequest request)
        {
            // A null result means this application supplies no view model locator for any request.
            return null;
        }

        #endregion
    }
}
