/*
 * Watches a FrameworkElement owner's DataContext and tells the owner when a new context should be
 * taken as its view model. Setting DataContext through this handler raises a flag, so the
 * element's DataContextChanged event is recognised as one it caused. ShouldHandleNewContext then
 * applies the null and replacement rules before calling the owner's HandleNewDataContext. Dispose
 * unhooks the event and disposes and clears the context, while UnconventionalDispose only unhooks
 * the event.
 */
using System;
using Microsoft.UI.Xaml;
using MvvmCross.Base;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common
{
    /// <summary>
    /// Class which is responsible for operations on a FrameworkElement's DataContext
    /// </summary>
    public sealed class DataContextHandler : IUnconventionalDisposable
    {
        private readonly FrameworkElement _frameworkElementOwner;
        private readonly IDataContextHandlerOwner _owner;

        private bool _internalSettingDataContext = false;
        private object _oldDataContext;


        public DataContextHandler(IDataContextHandlerOwner owner)
        {
            _owner = owner;
            // An owner that is not a FrameworkElement gives null here; DataContext then reads as
            // null, sets are ignored and no event is hooked.
            _frameworkElementOwner = owner as FrameworkElement;
            if (_frameworkElementOwner != null)
            {
                _frameworkElementOwner.DataContextChanged += OnDataContextChanged;
            }
        }

        public DataContextHandler(IDataContextHandlerOwner owner, object dataContext) :
            this(owner)
        {
            DataContext = dataContext;
        }

        /// <summary>
        /// Gets or sets information about null being 
        /// a valid value for DataContext
        /// </summary>
        public bool AllowNullDataContext { get; set; }

        /// <summary>
        /// Gets or sets information about allow replacing a new view model to
        /// the existing on, by default only the first view model can be set
        /// </summary>
        public bool AllowReplacingViewModel { get; set; }

        public object DataContext
        {
            get => _frameworkElementOwner?.DataContext;
            set
            {
                if (_frameworkElementOwner == null)
                {
                    return;
                }

                // Reference comparison on object, so setting the same instance again raises no
                // event and makes no owner callback.
                if (DataContext == value)
                {
                    return;
                }

                // The owner is notified only if DataContextChanged is raised while this flag is
                // set, that is, during the assignment below.
                _internalSettingDataContext = true;
                _frameworkElementOwner.DataContext = value;
                _internalSettingDataContext = false;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        public void UnconventionalDispose()
        {
            Dispose(true, true);
        }

        private void Dispose(
            bool disposing, bool unconventionalDispose = false)
        {
            if (!disposing)
            {
                return;
            }

            if (_frameworkElementOwner == null)
            {
                return;
            }

            _frameworkElementOwner.DataContextChanged -= OnDataContextChanged;
            if (unconventionalDispose)
            {
                return;
            }

            // On a full dispose the current context is disposed if it is disposable and then
            // cleared, so this handler ends the view model's lifetime.
            _frameworkElementOwner.DataContext?.DisposeIfDisposable();
            _frameworkElementOwner.DataContext = null;
        }

        private void OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            if (!ShouldHandleNewContext(args))
            {
                return;
            }

            _owner.HandleNewDataContext();
        }

        private bool ShouldHandleNewContext(DataContextChangedEventArgs args)
        {
            // Changes not made through the DataContext setter, such as contexts set directly on
            // the element, are ignored.
            if (!_internalSettingDataContext)
            {
                return false;
            }

            if (args == null)
            {
                return false;
            }

            if (args.NewValue == null && !AllowNullDataContext)
            {
                return false;
            }

            // With replacement off, later non-null contexts are rejected once one has been
            // accepted. A null can still pass when AllowNullDataContext is set, and it resets
            // _oldDataContext. Example: set A (accepted), set B (rejected), set null with nulls
            // allowed (accepted, old becomes null), set C (accepted).
            if (!AllowReplacingViewModel && (_oldDataContext != null) && args.NewValue != null)
            {
                return false;
            }

            _oldDataContext = args.NewValue;
            return true;
        }
    }
}
