/*
 * Provides an abstract UserControl base that hands its data-context work to a DataContextHandler,
 * created in the constructor with the control as its owner. AllowNullDataContext reads and writes
 * the handler's flag. Both Dispose and UnconventionalDispose go through the protected
 * Dispose(bool, bool), which passes the unconventional flag on to the handler.
 */
using Microsoft.UI.Xaml;
using System;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public abstract class DataContextControl : UserControl, IDataContextHandlerOwner, IUnconventionalDisposable
    {
        public static DependencyProperty AllowNullDataContextProperty = DependencyPropertyHelper.CreateDependencyProperty<DataContextControl>(nameof(AllowNullDataContext));

        protected DataContextControl()
        {
            DataContextHandler = new DataContextHandler(this);
        }

        public bool AllowNullDataContext
        {
            get => DataContextHandler.AllowNullDataContext;
            set => DataContextHandler.AllowNullDataContext = value;
        }

        /// <summary>
        /// The setter is protected, so subclasses can swap the handler; the null-conditional call
        /// in Dispose tolerates a null handler.
        /// </summary>
        public DataContextHandler DataContextHandler { get; protected set; }

        /// <summary>
        /// Empty hook for subclasses to override; the base class does nothing here.
        /// </summary>
        public virtual void HandleNewDataContext()
        {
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

        /// <summary>
        /// Dispose() reaches this with unconventionalDispose left at false, while
        /// UnconventionalDispose passes true; overrides should call this base version so the
        /// handler still gets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing, bool unconventionalDispose = false)
        {
            if (disposing)
            {
                DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
            }
        }
    }
}
