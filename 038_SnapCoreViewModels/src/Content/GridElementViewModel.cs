using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using JetBrains.Annotations;
using PropertyChanged;
using Briteza.Access;
using Briteza.DataStructures;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// Represents an <see cref="IElement"/> as it is placed on a <see cref="Page"/> on a page set screen,
    /// including (derived) location and edit/operation state.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063")]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    [AddINotifyPropertyChangedInterface]
    public sealed class GridElementViewModel : IUnconventionalDisposableViewModel
    {
        private static readonly BritezaAccessRect EmptyAccessRect = new BritezaAccessRect();
        private readonly ElementViewModelFactory _viewModelFactory;
        /// <summary>
        /// Resolved when the field is initialised, so CoreIoc must be set up before any instance is
        /// built.
        /// </summary>
        private readonly IResourceService _resourceService = CoreIoc.Provider.Resolve<IResourceService>();

        private IElement _element;

        private SimpleOneWayBindingContext<GridElementViewModel, ElementPlacement> _elementPlacementBinding;

        /// <summary>
        /// One-way copy from the placement: Visible, Selected, GridSpan and Element flow into the
        /// private setters. GridPosition is not bound and is set from outside.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<GridElementViewModel, ElementPlacement> ElementPlacementBindingDescription =
            new SimpleOneWayBindingDescription<GridElementViewModel, ElementPlacement>
            {
                { vm => vm.Visible, m => m.Visible },
                { vm => vm.SelectedForEditing, m => m.Selected },
                { vm => vm.GridSpan, m => m.GridSpan },
                { vm => vm.Element, m => m.Element }
            };

        private ElementPlacement _model;

        /// <summary>
        /// All Grid Element View Models need a reference to their parent grid element view model.
        /// </summary>
        /// <param name="parent">The parent <see cref="GridViewModel" /> or <see cref="ScrollingListViewModel" />.</param>
        /// <param name="model">The associated <see cref="ElementPlacement" />.</param>
        /// <param name="viewModelFactory">Represents a method that creates a <see cref="IElementViewModel" /> from a given <see cref="Element" />.</param>
        public GridElementViewModel(GridViewModel parent, ElementPlacement model, ElementViewModelFactory viewModelFactory)
        {
            // The factory is required. Parent and model are not checked here.
            _viewModelFactory = viewModelFactory ?? throw new ArgumentNullException(nameof(viewModelFactory));
            Parent = parent;
            ElementPlacement = model;
        }

        /// <summary>
        /// Interface to the parent grid view model, which holds/manipulates collections
        /// and knows how to utilize these 'element' view models appropriately.
        /// </summary>
        public GridViewModel Parent { get; }

        /// <summary>
        /// Represents the <see cref="PersistedElementPlacement"/> placements/groups that can be edited by the user.
        /// </summary>
        public ElementPlacement ElementPlacement
        {
            get => _model;
            private set
            {
                // Assigning the same placement again keeps the existing binding.
                if (_model == value)
                {
                    return;
                }

                if (_model != null)
                {
                    // The old binding is disposed first so the previous placement stops pushing
                    // values into this view model.
                    _elementPlacementBinding.Dispose();
                    _elementPlacementBinding = null;
                }

                if (value == null)
                {
                    return;
                }

                _model = value;
                this.SafeRaisePropertyChanged(nameof(ElementPlacement));
                // The binding is created only after _model holds the new placement and the
                // notification has been raised.
                _elementPlacementBinding = new SimpleOneWayBindingContext<GridElementViewModel, ElementPlacement>(this, _model, ElementPlacementBindingDescription);
            }
        }

        /// <summary>
        /// True if the placement is selected for edit.
        /// </summary>
        public bool SelectedForEditing { get; private set; }

        /// <summary>
        /// The position of this <see cref="GridElementViewModel" />.
        /// </summary>
        public GridPosition GridPosition { get; set; }

        /// <summary>
        /// The span of this <see cref="GridElementViewModel" />.
        /// </summary>
        public GridSpan GridSpan { get; private set; } = GridSpan.Unit;

        /// <summary>
        /// True if the <see cref="ElementPlacement">placement</see> or <see cref="ElementPlacement.Element">element</see> is visible.
        /// </summary>
        /// <remarks>
        /// Placements are visible unless hidden, or hidden in the current mode.
        /// Placements in pages scened for multiple pagesets may be hidden in one pageset and visible in another.
        /// Elements may be visible within one placement but not within another
        /// regardless of whether one placement is visible/hidden.
        /// Similarly, placements of all kind in all pages scened within all pagesets
        /// will hide whenever the owning element is hidden.
        /// </remarks>
        /// <example>
        /// A group may be hidden in one grid (such that its own view model will
        /// never appear) while visible in another grid (where it appears to the
        /// user and its view model appears once in the other grid).
        /// </example>
        public bool Visible { get; private set; }

        /// <summary>
        /// The <see cref="ElementViewModel"/> tied to the '<see cref="Element"/>' in the view.
        /// </summary>
        public IElementViewModel ElementViewModel { get; private set; }

        /// <summary>
        /// True if the underlying <see cref="ElementViewModel"/> can be moved.
        /// </summary>
        public bool CanMove => ElementViewModel?.CanMove ?? false;

        /// <summary>
        /// Gets the <see cref="SelectedForEditingImageInstance"/>
        /// of this <see cref="GridElementViewModel"/>.
        /// </summary>
        public IBritezaImage SelectedForEditingImage => SelectedForEditingImageInstance;

        /// <summary>
        /// The <see cref="BritezaAccessRect" /> of this <see cref="GridElementViewModel" />
        /// to be forwarded onto a <see cref="ScanCursor" /> highlight.
        /// </summary>
        public BritezaAccessRect AccessibilityBounds
        {
            // With no element view model, reads return the shared empty rect and writes only raise
            // the notification.
            get => ElementViewModel?.AccessibilityBounds ?? EmptyAccessRect;
            set
            {
                // Equal values return early to avoid redundant change notifications.
                if (EqualityComparer<BritezaAccessRect>.Default.Equals(AccessibilityBounds, value))
                {
                    return;
                }

                if(ElementViewModel != null)
                {
                    ElementViewModel.AccessibilityBounds = value;
                }

                this.SafeRaisePropertyChanged(nameof(AccessibilityBounds));
            }
        }

        /// <summary>
        /// Resolved through the resource service on every read, not cached.
        /// </summary>
        private IBritezaImage SelectedForEditingImageInstance => _resourceService.GetImage("Selected_TwoColors.emf");

        private IElement Element
        {
            get => _element;
            set
            {
                // An equal element keeps its existing view model instead of rebuilding it.
                if (Equals(_element, value))
                {
                    return;
                }

                // The old element view model is disposed and cleared before the new one is built,
                // so two never exist at once.
                ElementViewModel?.Dispose();
                ElementViewModel = null;

                if (value == null)
                {
                    _element = null;
                    return;
                }

                _element = value;
                this.SafeRaisePropertyChanged(nameof(Element));
                // The factory may return null. Then ElementViewModel stays null, CanMove is false
                // and the bounds are empty.
                var elementViewModel = _viewModelFactory(this, _element);
                // Initialised before it is assigned, so anything bound to ElementViewModel only
                // sees an initialised instance.
                elementViewModel?.Initialize();
                ElementViewModel = elementViewModel;
            }
        }

        /// <summary>
        /// Implements <see cref="IDisposable.Dispose"/>.
        /// </summary>
        public void Dispose()
        {
            // Plain Dispose only drops the placement binding. Only UnconventionalDispose also
            // disposes the element view model.
            Dispose(true, false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of this object and signals to the view model of disposal,
        /// meaning events and references will be cleaned up.
        /// </summary>
        public void UnconventionalDispose()
        {
            Dispose(true, true);
        }

        public bool UnconventionalDisposing { get; private set; }

        /// <summary>
        /// Toggles this <see cref="GridElementViewModel" /> as selected for edit.
        /// </summary>
        /// <seealso cref="ElementPlacement.Selected" />
        public void SelectForEditing()
        {
            // ToggleSelection flips the selection. The view scrolls to the placement only when the
            // toggle leaves it selected.
            ElementPlacement.PageLayout.Page.PageSet.Editor.ToggleSelection(ElementPlacement);
            if (ElementPlacement.Selected)
            {
                Parent.PageSetViewModel.MakeGridPositionsVisible(ElementPlacement.PageLayout, ElementPlacement.GridRect);
            }
        }

        /// <summary>
        /// Computes the <see cref="BritezaRect"/> for the <see cref="SelectedForEditingImage"/>
        /// of this <see cref="GridElementViewModel"/>.
        /// </summary>
        /// <returns>The <see cref="BritezaRect"/></returns>
        public BritezaRect ComputeSelectedForEditingFrame()
        {
            return ComputeSelectedForEditingFrame(0, 0);
        }

        /// <summary>
        /// Computes the <see cref="BritezaRect"/> for the <see cref="SelectedForEditingImage"/>
        /// of this <see cref="GridElementViewModel"/>.
        /// </summary>
        /// <param name="left">Left of this element view model bounds.</param>
        /// <param name="top">Top of this element view model bounds.</param>
        /// <returns>The <see cref="BritezaRect"/></returns>
        public BritezaRect ComputeSelectedForEditingFrame(float left, float top)
        {
            var marginFactor = Parent.GridLayoutValues.ComputeMarginFactor();
            var nominalSize = Parent.GridLayoutValues.NominalSize;
            // The thickness is the margin factor, unless three times that exceeds the nominal
            // width or height. Then it is a quarter of the smaller side. For example, margin 10
            // and nominal 100×25: 30 > 25, so thickness is 6.25 and the frame is a 12.5 square
            // offset by 3.125.
            float thickness = marginFactor * 3 > nominalSize.Width || marginFactor * 3 > nominalSize.Height ? Math.Min(nominalSize.Width, nominalSize.Height) * 0.25f : marginFactor;
            return new BritezaRect(left + thickness * 0.5f, top + thickness * 0.5f, thickness * 2f, thickness * 2f);
        }

        private void Dispose(bool disposing, bool unconventionalDispose)
        {
            if (!disposing)
            {
                return;
            }

            _elementPlacementBinding?.Dispose();
            _elementPlacementBinding = null;

            if (!unconventionalDispose)
            {
                return;
            }

            // True only while the element view model is being disposed, so that code can tell this
            // kind of disposal apart.
            UnconventionalDisposing = true;
            ElementViewModel?.Dispose();
            ElementViewModel = null;
            UnconventionalDisposing = false;
        }
    }
}
