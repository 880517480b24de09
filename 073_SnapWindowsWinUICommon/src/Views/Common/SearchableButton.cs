using System;
using MvvmCross.Converters;
using MvvmCross.ViewModels;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Common;
using Briteza.Access;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Windows.UI;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// A button that provides searching/highlighting capabilities.
    /// </summary>
    public class SearchableButton : AccessibleButton
    {
        /// <summary>
        /// One way bindings from the vm to highlight for search
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SearchableButton, SearchableViewModel>
            SearchableBindingDescription;

        #region Default Properties

        /// <summary>
        /// Boolean value that determines whether this button is highlighted for search results
        /// </summary>
        private bool _highlightedForSearch;
        /// <summary>
        /// Context to binding properties
        /// </summary>
        private SimpleOneWayBindingContext<SearchableButton, SearchableViewModel> _searchableBindingContext;
        /// <summary>
        /// Visual that is used to highlight the search results
        /// </summary>
        private ICompositionVisual _searchVisual;

        #endregion //Default Properties

        /// <summary>
        /// ViewModel for the search button
        /// </summary>
        public SearchableViewModel ViewModel
        {
            // Expose the DataContext property as the typed ViewModel property
            get { return (SearchableViewModel) DataContextHandler.DataContext; }
            // Hides the base property. base.ViewModel calls the overridden InitializeBindings, so
            // both binding contexts are rebuilt. The getter casts the data context, which throws
            // if it holds another non-null type.
            set
            {
                //Set the view model for the accessble button
                base.ViewModel = value;
                //Prepare the data context and bindings
                DataContextHandler.DataContext = value;
            }
        }

        /// <summary>
        /// Determines whether or not the view is highlighted for search queries.
        /// </summary>
        public virtual bool HighlightedForSearch
        {
            get { return _highlightedForSearch; }
            // An unchanged value returns early, so the search animation is not replayed.
            set
            {
                //If the value is the same
                if (value == _highlightedForSearch)
                    return;
                //Set the new value
                _highlightedForSearch = value;
                //Update the highlighting
                UpdateSearchHighlight();
            }
        }

        /// <see cref="AccessibleButton.InitializeBindings" />
        protected override void InitializeBindings(object viewModel)
        {
            //call the base method
            base.InitializeBindings(viewModel);

            //release context from last viewmodel
            _searchableBindingContext?.Dispose();
            // Cleared before the type check, so a non-searchable view model leaves no search
            // binding in place.
            _searchableBindingContext = null;

            //if the view model is not valid
            if (!(viewModel is SearchableViewModel searchableViewModel))
                return;

            //create a new binding context for the new searchable view model with the specified bindings
            _searchableBindingContext =
                new SimpleOneWayBindingContext<SearchableButton, SearchableViewModel>(this,
                    searchableViewModel, SearchableBindingDescription, true);
        }

        /// <summary>
        /// Controls Disposable Pattern preparing for garbage collection and freeing memory
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The search context is released before the base one.
                _searchableBindingContext?.Dispose();
                _searchableBindingContext = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates the visual results of the search results
        /// </summary>
        private void UpdateSearchHighlight()
        {
            //Update the visual if it is highlighted but has no visual yet
            if (_highlightedForSearch && _searchVisual == null && _rootGridVisual != null)
            {
                //Will attempt to find the back color and lighten
                _searchVisual = CompositionHelpers.CreateSearchVisual(this.GetComposition(),
                    _rootGridVisual,
                    new BritezaSize((float) ActualWidth, (float) ActualHeight),
                    ComputerSearchInnerColor(),
                    ComputeSearchOuterColor(),
                    (float) SnapCornerRadius.TopLeft);
            }

            //if the visual exists
            CompositionHelpers.AnimateSearchVisual(_searchVisual?.Visual, _highlightedForSearch);
        }

        /// <summary>
        /// Keeps Berry unless the background is not at least 50 luma brighter than it. For example,
        /// with a Berry luma of 80 and a background luma of 100, 80 &gt; 50 is true, so Berry is
        /// desaturated.
        /// </summary>
        private BritezaColor ComputerSearchInnerColor()
        {
            // Searches from this button, while the access highlight style starts the search at its
            // parent.
            var parentBackColor = this.FindNonTransparentBackgroundColor().ToBritezaColor();

            if (parentBackColor != null && BritezaColors.Berry.Luma() > parentBackColor.Luma() - 50)
            {
                BritezaColors.Berry.ToHSV(out int hue, out int saturation, out int value);
                // Lowers saturation by 60 only when it stays positive: 90 becomes 30, and 60 stays
                // 60.
                if (saturation > 60)
                    saturation -= 60;
                return BritezaColor.FromHSV(hue, saturation, value);
            }

            return BritezaColors.Berry;
        }

        /// <summary>
        /// Keeps white unless the background luma is within 50 of white's, and darkens it in that
        /// case so the outer ring still stands out.
        /// </summary>
        private BritezaColor ComputeSearchOuterColor()
        {
            var parentBackColor = this.FindNonTransparentBackgroundColor().ToBritezaColor();

            if (parentBackColor != null && Math.Abs(BritezaColors.PureWhite.Luma() - parentBackColor.Luma()) < 50)
            {
                BritezaColors.PureWhite.ToHSV(out int hue, out int saturation, out int value);
                // Lowers the value by 80 only when the result stays positive: 100 becomes 20, and
                // 80 stays 80.
                if (value - 80 > 0)
                    value -= 80;
                return BritezaColor.FromHSV(hue, saturation, value);
            }

            return BritezaColors.PureWhite;
        }

        static SearchableButton()
        {
            SearchableBindingDescription =
                new SimpleOneWayBindingDescription<SearchableButton, SearchableViewModel>();
            // The only search binding: the view model's flag drives HighlightedForSearch, which
            // animates the search visual.
            SearchableBindingDescription.Add(v => v.HighlightedForSearch, vm => vm.HighlightedForSearch);
        }
    }
}
