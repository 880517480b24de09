using System;
using Snap.Core.Common;
using Briteza.Access;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// Describes how a modal is presented. Subclasses add placement data.
    /// </summary>
    public abstract class DialogInfo : IDialogInfo
    {
        protected DialogInfo(ModalViewModel dialog, Func<bool> canSoftDismissCallback)
        {
            Dialog = dialog;
            // May be null. FullScreenDialogInfo always passes null.
            CanSoftDismissCallback = canSoftDismissCallback;
        }

        public ModalViewModel Dialog { get; }

        /// <summary>
        /// A callback that indicates whether the dialog can be soft dismissed (via tap on canvas, 
        /// b button press or scan scroll press).
        /// </summary>
        public Func<bool> CanSoftDismissCallback { get; }

        /// <summary>
        /// Returns a value indicating whether the associated dialog is accessible
        /// (and therefore takes on the default access mode look and feel).
        /// </summary>
        public bool IsAccessible => Dialog is IAccessibilityItem;
    }

    public class StandardDialogInfo : DialogInfo
    {
        public StandardDialogInfo(ModalViewModel dialog, Func<bool> canSoftDismissCallback = null)
            : base(dialog, canSoftDismissCallback)
        {
        }
    }

    /// <summary>
    /// Any type of dialog that can dim the background
    /// </summary>
    public abstract class DimmableDialogInfo : DialogInfo
    {
        /// <summary>
        /// Dimming defaults to on.
        /// </summary>
        protected DimmableDialogInfo(ModalViewModel dialog, Func<bool> canSoftDismissCallback = null, bool dimBackground = true)
            : base(dialog, canSoftDismissCallback)
        {
            DimBackground = dimBackground;
        }
        public bool DimBackground { get; }
    }

    public class PositionedDialogInfo : DimmableDialogInfo
    {
        public PositionedDialogInfo(ModalViewModel dialog, Func<BritezaPoint> getPositionCallback, Func<bool> canSoftDismissCallback = null, bool dimBackground = true)
            : base(dialog, canSoftDismissCallback, dimBackground)
        {
            GetDialogPositionCallback = getPositionCallback;
        }

        /// <summary>
        /// A callback that returns the position of the given dialog.
        /// The position returned is expected to be the center of the dialog (not the top left corner).
        /// </summary>
        public Func<BritezaPoint> GetDialogPositionCallback { get; }
    }

    public class PopoverDialogInfo : DimmableDialogInfo
    {
        public PopoverDialogInfo(ModalViewModel dialog, Func<PopoverDialogSource> getDialogSourceCallback, Func<bool> canSoftDismissCallback = null, bool dimBackground = true)
            : base(dialog, canSoftDismissCallback, dimBackground)
        {
            GetDialogSourceCallback = getDialogSourceCallback;
        }

        /// <summary>
        /// A callback that returns the <see cref="PopoverDialogSource"/> of the given dialog.
        /// </summary>
        public Func<PopoverDialogSource> GetDialogSourceCallback { get; }
    }

    /// <summary>
    /// A default instance has a null SourceView and a default SourceRect.
    /// </summary>
    public struct PopoverDialogSource
    {
        public PopoverDialogSource(object sourceView, BritezaRect sourceRect)
        {
            SourceView = sourceView;
            SourceRect = sourceRect;
        }

        public PopoverDialogSource(object sourceView)
        {
            SourceView = sourceView;
            // An empty rect means the dialog points at SourceView itself.
            SourceRect = BritezaRect.Empty;
        }

        public PopoverDialogSource(BritezaRect sourceRect)
        {
            // With no view, SourceRect alone positions the dialog.
            SourceView = null;
            SourceRect = sourceRect;
        }

        /// <summary>
        /// The view whose bounds will be used and the point of the view that the dialog will point to.
        /// If set to null, SourceRect must be provided. Typically, this means SourceRect is in Page coordinate.
        /// To refer to the whole page, BritezaRect.Empty should be provided.
        /// </summary>
        public object SourceView { get; }

        /// <summary>
        /// The rectangle that the dialog will point to. Can be empty. If so, SourceView must be specified.
        /// </summary>
        public BritezaRect SourceRect { get; }
    }

    public class FullScreenDialogInfo : DialogInfo
    {
        public FullScreenDialogInfo(ModalViewModel dialog) : base(dialog, null)
        {
        }
    }
}
