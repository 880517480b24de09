/*
 * Abstract base for a button inside a grid element: it holds the element's model and its parent,
 * and reaches the grid, page layout, page and page set through that parent chain. The constructor
 * only stores the parent and model. Initialize must run before the button is used: it creates the
 * tap commands, copies the page set, and starts a one-way binding to the grid for Mode and
 * background color. Subclasses supply the single-tap action and can override the can-tap checks,
 * the double-tap action, the change hooks and OnInitializeBindings. Dispose releases the grid
 * binding.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;

using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;

using Briteza.Access;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Content
{
    public abstract class ButtonViewModelBase<TModel> : SearchableViewModel, IButtonElementViewModel, IElementViewModel<TModel>
        where TModel : class, IElement
    {
        #region fields
        /// <summary>
        /// CornerRadius returns this value for every button.
        /// </summary>
        private static readonly int DefaultCornerRadius = 10;
        /// <summary>
        /// Pairs the button's Mode with the grid's Mode, and the button's PageBackgroundColor with
        /// the grid's BackgroundColor; one static description is shared by every instance of each
        /// closed generic type.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonViewModelBase<TModel>, GridViewModel> GridBindingDescription =
            new SimpleOneWayBindingDescription<ButtonViewModelBase<TModel>, GridViewModel>()
                .Add(vm => vm.Mode, vm => vm.Mode)
                .Add(vm => vm.PageBackgroundColor, vm => vm.BackgroundColor);

        /// <summary>
        /// The command dictionary is built on the first read of Commands, so buttons that never use
        /// it do not allocate one.
        /// </summary>
        private readonly Lazy<CommandDictionary> _commands = new Lazy<CommandDictionary>(() => new CommandDictionary());
        /// <summary>
        /// Null until Initialize runs, and set back to null by Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<ButtonViewModelBase<TModel>, GridViewModel> _gridBindingContext;
        #endregion fields

        protected ButtonViewModelBase(GridElementViewModel parent, TModel model)
        {
            Parent = parent;
            Model = model;
        }

        #region IButtonElementVeiwmModel
        private PageSetMode _mode;
        private BritezaColor _backgroundColor;
        private ICommand _doubleTapped;

        public abstract bool CanMove { get; }
        public int CornerRadius => DefaultCornerRadius;

        /// <summary>
        /// Returns SingleTappedCommand, which Initialize assigns.
        /// </summary>
        public ICommand Tapped => SingleTappedCommand;

        public ICommand DoubleTapped
        {
            // Null until Initialize assigns the command.
            get => _doubleTapped;
            private set
            {
                if (Equals(_doubleTapped, value))
                {
                    return;
                }

                _doubleTapped = value;
                RaisePropertyChanged(PropertyChangedArgs.DoubleTapped);
            }
        }

        public TModel Model { get; }

        IElement IElementViewModel.Model => Model;

        public PageSetMode Mode
        {
            get => _mode;
            set
            {
                // Returning on an equal value means that assigning the same mode again neither
                // calls OnModeChanged nor raises a notification.
                if (_mode == value)
                {
                    return;
                }

                _mode = value;
                // The hook runs before the notification, so listeners see any state the subclass
                // updated for the new mode.
                OnModeChanged();
                RaisePropertyChanged(PropertyChangedArgs.Mode);
            }
        }

        public BritezaColor PageBackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (Equals(_backgroundColor, value))
                {
                    return;
                }

                _backgroundColor = value;
                // As with Mode, the subclass hook runs before PropertyChanged is raised.
                OnPageBackgroundColorChanged();
                RaisePropertyChanged(PropertyChangedArgs.PageBackgroundColor);
            }
        }

        protected GridElementViewModel Parent { get; }
        /// <summary>
        /// The grid view model is the parent element's own parent, so every derived property below
        /// depends on Parent being non-null.
        /// </summary>
        protected GridViewModel GridViewModel => Parent.Parent;
        protected CommandDictionary Commands => _commands.Value;
        protected PageSetViewModel PageSetViewModel => GridViewModel.PageSetViewModel;
        protected Page Page => GridViewModel.PageLayout.Page;
        protected PageLayout PageLayout => GridViewModel.PageLayout;
        protected GridPosition GridPosition => Parent.GridPosition;
        protected GridSpan GridSpan => Parent.GridSpan;
        public IGridLayoutValues GridLayoutValues => GridViewModel.GridLayoutValues;

        /// <summary>
        /// Order matters: the commands exist before the subclass hook runs, and PageSet is taken
        /// from the grid's page before the binding context starts. OnInitializeBindings runs last,
        /// so a subclass adds its own bindings after the grid binding is in place.
        /// </summary>
        public void Initialize()
        {
            SingleTappedCommand = new BritezaCommand(OnSingleTap, CanSingleTap);
            DoubleTapped = new BritezaCommand(OnDoubleTap, CanDoubleTap);
            PageSet = Page.PageSet;
            _gridBindingContext = new SimpleOneWayBindingContext<ButtonViewModelBase<TModel>, GridViewModel>(this, GridViewModel, GridBindingDescription, true);
            OnInitializeBindings();
        }

        protected abstract void OnSingleTap();

        #endregion IButtonElementVeiwmModel

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null-conditional covers a view model that is disposed without Initialize
                // having been called; clearing the field makes a second Dispose do nothing.
                _gridBindingContext?.Dispose();
                _gridBindingContext = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Empty by default, so subclasses without extra bindings need no override.
        /// </summary>
        protected virtual void OnInitializeBindings()
        {
        }

        #region methods
        /// <summary>
        /// By default double tap is always allowed and does nothing.
        /// </summary>
        protected virtual bool CanDoubleTap() => true;
        protected virtual void OnDoubleTap()
        {
        }

        /// <summary>
        /// Single tap is allowed by default; the action itself is abstract.
        /// </summary>
        protected virtual bool CanSingleTap() => true;
        protected virtual void OnModeChanged()
        {
        }

        protected virtual void OnPageBackgroundColorChanged()
        {
        }
        #endregion

        /// <summary>
        /// Raises PropertyChanged with a shared change notification, through the reflection-based
        /// SafeRaisePropertyChanged, since the event is declared on a base class.
        /// </summary>
        protected void RaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            this.SafeRaisePropertyChanged(changedArgs.PropertyName);
        }

        /// <summary>
        /// The change notifications this view model raises, one shared instance per property.
        /// </summary>
        private static class PropertyChangedArgs
        {
            public static readonly System.ComponentModel.PropertyChangedEventArgs DoubleTapped = new System.ComponentModel.PropertyChangedEventArgs(nameof(DoubleTapped));
            public static readonly System.ComponentModel.PropertyChangedEventArgs Mode = new System.ComponentModel.PropertyChangedEventArgs(nameof(Mode));
            public static readonly System.ComponentModel.PropertyChangedEventArgs PageBackgroundColor = new System.ComponentModel.PropertyChangedEventArgs(nameof(PageBackgroundColor));
        }
    }
}
