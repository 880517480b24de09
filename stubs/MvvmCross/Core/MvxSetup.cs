// Replacement of MvvmCross written for this build from the program's calls.
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Plugin;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Core
{
    /// <summary>
    /// Start-up of the framework in two phases. InitializePrimary builds the container, logging,
    /// the first-chance registrations and the view dispatcher; InitializeSecondary creates and
    /// initializes the application, then the views container, the name mapping and the last-chance
    /// registrations. Each part a platform supplies comes from one overridable member.
    /// </summary>
    public abstract class MvxSetup
    {
        private IMvxIoCProvider _iocProvider;
        private IMvxApplication _application;

        public virtual void InitializePrimary()
        {
            // The container comes first: a platform's CreateLogFactory may already register in it.
            _iocProvider = InitializeIoC();
            InitializeLoggingServices(_iocProvider);
            InitializeFirstChance(_iocProvider);
            InitializeViewDispatcher(_iocProvider);
        }

        public virtual void InitializeSecondary()
        {
            var pluginManager = new MvxPluginManager();
            _iocProvider.RegisterSingleton<IMvxPluginManager>(pluginManager);

            _application = CreateApp(_iocProvider);
            _iocProvider.RegisterSingleton(_application);
            _application.LoadPlugins(pluginManager);
            _application.Initialize();

            IMvxViewsContainer viewsContainer = CreateViewsContainer(_iocProvider);
            _iocProvider.RegisterSingleton(viewsContainer);
            _iocProvider.RegisterSingleton<IMvxViewFinder>(viewsContainer);
            _iocProvider.RegisterSingleton(CreateViewToViewModelNaming());

            InitializeLastChance(_iocProvider);
        }

        protected abstract IMvxApplication CreateApp(IMvxIoCProvider iocProvider);

        protected abstract IMvxViewDispatcher CreateViewDispatcher();

        protected abstract IMvxNameMapping CreateViewToViewModelNaming();

        protected abstract IMvxViewsContainer CreateViewsContainer(IMvxIoCProvider iocProvider);

        protected abstract ILoggerFactory CreateLogFactory();

        /// <summary>
        /// A provider returned here is added to the factory from CreateLogFactory; null adds none.
        /// </summary>
        protected abstract ILoggerProvider CreateLogProvider();

        /// <summary>
        /// Creates the container, registers it as IMvxIoCProvider and makes it Mvx.IoCProvider.
        /// </summary>
        protected virtual IMvxIoCProvider InitializeIoC()
        {
            var iocProvider = new MvxIoCProvider();
            iocProvider.RegisterSingleton<IMvxIoCProvider>(iocProvider);
            Mvx.IoCProvider = iocProvider;
            return iocProvider;
        }

        protected virtual void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
        }

        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
        }

        /// <summary>
        /// Registers the dispatcher from CreateViewDispatcher under its three dispatcher interfaces.
        /// </summary>
        protected virtual void InitializeViewDispatcher(IMvxIoCProvider iocProvider)
        {
            IMvxViewDispatcher dispatcher = CreateViewDispatcher();
            iocProvider.RegisterSingleton(dispatcher);
            iocProvider.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(dispatcher);
            iocProvider.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);
        }

        /// <summary>
        /// The application's assembly; call after InitializeSecondary has created the application.
        /// </summary>
        protected virtual IEnumerable<Assembly> GetViewModelAssemblies()
        {
            return new[] { _application.GetType().Assembly };
        }

        /// <summary>
        /// The assembly of the platform's setup class, which holds its views.
        /// </summary>
        protected virtual IEnumerable<Assembly> GetViewAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        private void InitializeLoggingServices(IMvxIoCProvider iocProvider)
        {
            ILoggerFactory loggerFactory = CreateLogFactory();
            ILoggerProvider loggerProvider = CreateLogProvider();
            if (loggerFactory == null)
            {
                return;
            }

            if (loggerProvider != null)
            {
                loggerFactory.AddProvider(loggerProvider);
            }

            iocProvider.RegisterSingleton(loggerFactory);
            MvxLogHost.Factory = loggerFactory;
        }
    }
}
