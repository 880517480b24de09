/*
 * Presents an Atlas activity as an accessible modal dialog. It builds an AtlasActivityViewModel
 * for the page's model and closes with Ok when the activity asks to exit, or with Cancel when it
 * reports an error. A one-way binding copies the model's Activity into Activity, which also
 * refreshes ActivityName. Localisation and part of the accessibility model are delegated to the
 * activity view model, and disposal releases the binding.
 */
namespace Snap.Core.ViewModels.Atlas
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using Snap.Core.Atlas.Interfaces;
    using Snap.Core.Atlas.Interfaces.Internal;
    using Snap.Core.Common;
    using Snap.Core.EntityModel;
    using Snap.Core.EntityModel.Atlas;
    using Snap.Core.Locale;
    using Snap.Core.Services;
    using Snap.Core.ViewModels.Common;
    using Snap.Core.ViewModels.Content;
    using Briteza.Access;
    using Briteza.DataStructures;

    public class AtlasUtilityPageViewModel : AccessibleDialogViewModelBase, ILocalizable, IDisposable
    {
        /// <summary>
        /// Copies AtlasActivityModel.Activity into Activity; the context created in the constructor
        /// applies it, and Dispose(bool) releases it.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<AtlasUtilityPageViewModel, AtlasActivityModel> AtlasActivityModelBindingDescription =
            new SimpleOneWayBindingDescription<AtlasUtilityPageViewModel, AtlasActivityModel>()
                .Add(vm => vm.Activity, m => m.Activity);

        private SimpleOneWayBindingContext<AtlasUtilityPageViewModel, AtlasActivityModel> _atlasActivityModelBindingContext;

        public AtlasUtilityPageViewModel(AtlasUtilityPage page,
                                         PageSetViewModel pageSetViewModel,
                                         Action<ModalResult> resultAction)
        : base(pageSetViewModel.PageSet, resultAction, page.Model.LanguageModel.CultureInfo)
        {
            PageSetViewModel = pageSetViewModel;
            // The activity is drawn on a clear background, while this dialog reports Silver as its
            // own BackgroundColor.
            ActivityViewModel = new AtlasActivityViewModel(page.Model,
                                                           pageSetViewModel,
                                                           OnExitRequest,
                                                           OnAtlasError,
                                                           BritezaColors.Clear);
            _atlasActivityModelBindingContext = new SimpleOneWayBindingContext<AtlasUtilityPageViewModel, AtlasActivityModel>(this,
                page.Model,
                AtlasActivityModelBindingDescription,
                true);
        }

        public AtlasActivityViewModel ActivityViewModel { get; }

        public PageSetViewModel PageSetViewModel { get; }

        public IAtlasLibraryActivity Activity
        {
            get => _activity;
            private set
            {
                if (Equals(_activity, value))
                {
                    return;
                }

                _activity = value;
                // ActivityName is derived from Activity, so its change is raised together with
                // Activity's change.
                RaisePropertyChanged(nameof(ActivityName));
                RaisePropertyChanged(nameof(Activity));
            }
        }
        private IAtlasLibraryActivity _activity;

        /// <summary>
        /// Gets the activity name.
        /// </summary>
        public string ActivityName
        {
            // Null when no activity is set or when the activity is not an
            // IAtlasLibraryItemDescriptor.
            get => (Activity as IAtlasLibraryItemDescriptor)?.Name;
        }

        /// <summary>
        /// Gets or sets the maximum size of the input view.
        /// </summary>
        public BritezaSize MaxSize
        {
            get => _maxSize;
            set
            {
                // Compared with the default equality comparer, so assigning an equal size raises
                // no notification.
                if (EqualityComparer<BritezaSize>.Default.Equals(_maxSize, value))
                {
                    return;
                }

                _maxSize = value;
                RaisePropertyChanged(nameof(MaxSize));
            }
        }
        private BritezaSize _maxSize;

        /// <summary>
        /// Gets the value that indicates the background color of the activity.
        /// </summary>
        public BritezaColor BackgroundColor => BritezaColors.Silver;

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Members

        #region ILocalizsable Members
        /// <inheritdoc />
        public virtual void Localize()
        {
            ActivityViewModel?.Localize();
        }
        #endregion ILocalizsable Members

        #region Overrides
        public override void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
        {
            // The grouped flag is not passed on: dialog items and then activity items are always
            // added flat, and activity items only while the activity view model reports Active.
            base.BuildAccessibilityModel(model, false);
            if (ActivityViewModel?.AccessibilityState == AccessibilityState.Active)
            {
                ActivityViewModel.BuildAccessibilityModel(model, false);
            }
        }
        #endregion Overrides

        #region Methods
        private void OnExitRequest()
        {
            Close(ModalResult.Ok);
        }

        /// <summary>
        /// Any error closes the dialog with Cancel; the error itself is not inspected.
        /// </summary>
        private void OnAtlasError(BritezaError error)
        {
            Close(ModalResult.Cancel);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the binding and clears the field, so a repeated call finds null and
                // does nothing.
                _atlasActivityModelBindingContext?.Dispose();
                _atlasActivityModelBindingContext = null;
            }
        }
        #endregion Methods
    }
}
