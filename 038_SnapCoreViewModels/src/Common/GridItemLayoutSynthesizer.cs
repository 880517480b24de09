/*
 * Lays out a page set's grid items in either reading direction. The abstract base keeps the page
 * set and two scroll callbacks and resolves the resource service when it is built. Each subclass
 * calls the matching left-to-right or right-to-left GridLayoutHelper routine. When navigation
 * buttons are requested, the subclass also passes the two factory methods, so the helper can
 * create scroll buttons as it needs them. Each factory call returns a new
 * GridAlignedButtonViewModel whose tap runs the matching callback.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;

using System;
using System.Collections.Generic;

using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Common {
	public abstract class GridItemLayoutSynthesizer : IGridItemLayoutSynthesizer {
		private readonly PageSet _pageSet;
		private readonly IResourceService _resourceService;
		private readonly Action _scrollDown;
		private readonly Action _scrollUp;

		protected GridItemLayoutSynthesizer(PageSet pageSet, Action scrollUp, Action scrollDown) {
			_pageSet = pageSet;
			_scrollUp = scrollUp;
			_scrollDown = scrollDown;
			// Resolved once through CoreIoc.Provider, so a resource service must be registered
			// before any synthesizer is constructed.
			_resourceService = CoreIoc.Provider.Resolve<IResourceService>();
		}

		public abstract IEnumerable<IGridItem> LayoutGridItems(
			IEnumerable<IGridItem> sourceItems,
			GridDimension gridDimensionConstraint,
			bool useNavigationButtons
		);

		/// <summary>
		/// Builds a new button on each call, with a tap command that runs the scroll-down callback.
		/// WillChangeScreen is set on it, and it belongs to this page set.
		/// </summary>
		protected IGridItem FactoryScrollDownButton() => new GridAlignedButtonViewModel {
			Image = _resourceService.GetImage("scroll_down_chevron_dark.emf"),
			SingleTappedCommand = new BritezaCommand(_scrollDown),
			PageSet = _pageSet,
			WillChangeScreen = true
		};

		/// <summary>
		/// Mirror of the scroll-down factory, wired to the scroll-up callback.
		/// </summary>
		protected IGridItem FactoryScrollUpButton() => new GridAlignedButtonViewModel {
			Image = _resourceService.GetImage("scroll_up_chevron_dark.emf"),
			SingleTappedCommand = new BritezaCommand(_scrollUp),
			PageSet = _pageSet,
			WillChangeScreen = true
		};
	}

	public class LeftToRightGridItemLayoutSynthesizer : GridItemLayoutSynthesizer {
		public LeftToRightGridItemLayoutSynthesizer(PageSet pageSet, Action scrollUp, Action scrollDown)
			: base(pageSet, scrollUp, scrollDown) {
		}

		public override IEnumerable<IGridItem> LayoutGridItems(
			IEnumerable<IGridItem> sourceItems,
			GridDimension gridDimensionConstraint,
			bool useNavigationButtons
		) {
			if (useNavigationButtons) {
				// The factories are passed as method groups, so the helper decides how many
				// buttons to create and where to place them.
				return GridLayoutHelper.LayoutLeftToRightWithNavigationButtons(
					sourceItems,
					gridDimensionConstraint,
					FactoryScrollDownButton,
					FactoryScrollUpButton
				);
			}

			// Without navigation buttons, the helper gets only the items and the dimension
			// constraint.
			return GridLayoutHelper.LayoutLeftToRight(sourceItems, gridDimensionConstraint);
		}
	}

	public class RightToLeftGridItemLayoutSynthesizer : GridItemLayoutSynthesizer {
		public RightToLeftGridItemLayoutSynthesizer(PageSet pageSet, Action scrollUp, Action scrollDown)
			: base(pageSet, scrollUp, scrollDown) {
		}

		public override IEnumerable<IGridItem> LayoutGridItems(
			IEnumerable<IGridItem> sourceItems,
			GridDimension gridDimensionConstraint,
			bool useNavigationButtons
		) {
			if (useNavigationButtons) {
				// The same choice as the left-to-right layout, using the right-to-left helper
				// routines.
				return GridLayoutHelper.LayoutRightToLeftWithNavigationButtons(
					sourceItems,
					gridDimensionConstraint,
					FactoryScrollDownButton,
					FactoryScrollUpButton
				);
			}

			return GridLayoutHelper.LayoutRightToLeft(sourceItems, gridDimensionConstraint);
		}
	}
}
