/*
 * Provides a base content view whose composition container visual is sized by its parent
 * GridElementView. The constructor creates the root visual. CreateVisualTree hands the actual
 * building to the derived OnCreateVisualTree through a VisualCreatorTracker. Only after the
 * tracker reports completion is HasRendered set, and that flag gates OnLayoutSubVisuals on later
 * size changes. Setting Frame resizes the root, refreshes Bounds and raises a UI Automation
 * bounding-rectangle change when a listener exists. Disposal releases either the visuals alone or
 * the visuals plus the view model.
 */
using System;
using System.Numerics;

using Windows.Foundation;

using Microsoft.UI.Composition;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;

using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;

using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Content
{
	public abstract class ElementViewBase<TViewModel> :
		IElementView<TViewModel>,
		IVisualCreator
		where TViewModel : class, IElementViewModel
	{
		#region Data
		private AutomationPeer _automationPeer;

		#endregion // Data

		#region Abstracts

		public abstract bool PointerPressed( Point position );
		public abstract bool PointerMoved( Point position );
		public abstract bool PointerReleased( Point position );
		public abstract void PointerCancelled();

		/// <param name="animate">
		/// True if the creation should take place 
		/// as a result of a data-value animation.
		/// </param>
		protected abstract IVisualCreator OnCreateVisualTree( bool animate );


		protected abstract void OnLayoutSubVisuals();

		protected abstract AutomationPeer OnCreateAutomationPeer();

		/// <summary>
		/// Local rectangle at the origin with the frame's width and height; it stays Empty until a
		/// frame with a different size has been set.
		/// </summary>
		protected BritezaRect Bounds { get; private set; } = BritezaRect.Empty;

		#endregion //Abstracts

		#region Construction

		protected ElementViewBase(
			ICompositionFactory composition,
			GridElementView parent,
			TViewModel viewModel )
		{
			Composition = composition;
			Parent      = parent;
			ViewModel   = viewModel;

			// The root exists from construction onward, so Visual and Frame are usable before any
			// tree is built; view disposal later sets it to null.
			Root = Composition.Compositor.CreateContainerVisual();
		}

		#endregion // Construction

		#region Protected Properties

		protected ICompositionFactory Composition { get; }
		protected GridElementView     Parent      { get; }

		/// <summary>
		/// Provides a reference to the top-most GridView that
		/// drives everything.
		/// </summary>
		protected GridView GridView => Parent.Parent;

		/// <summary>
		/// Returns a reference to the IGridLayoutValues instance 
		/// of the GridView that drives everything.
		/// </summary>
		protected IGridLayoutValues GridLayoutValues => this.GridView.ViewModel.GridLayoutValues;

		#endregion // Protected Properties

		#region Internal Protected Properties

		protected ContainerVisual Root { get; private set; }
		protected bool HasRendered { get; private set; }

		#endregion // Internal Properties

		#region IElementView

		#region Construction and Disposal

		public void Dispose()
		{
			this.Dispose( true, true );
			System.GC.SuppressFinalize( this ); 
		}

		/// <summary>
		/// Releases the visuals but leaves the view model undisposed and finalization unsuppressed,
		/// so the caller keeps ownership of the view model.
		/// </summary>
		public void UnconventionalDispose()
		{
			this.Dispose( true, false );
		}

		// Enable normal-convention disposal in derived types
		protected virtual void Dispose( bool views, bool viewmodels )
		{
			if (views)
			{
				// Children are detached before the root itself is disposed, and the null checks
				// let disposal run more than once.
				this.Root?.Children.RemoveAll();
				this.Root?.Dispose();
				this.Root = null;
			}

			if (viewmodels)
			{
				this.ViewModel?.Dispose();
				this.ViewModel = default;
			}

			// Resetting the flag means later frame changes skip OnLayoutSubVisuals until a visual
			// tree is created again.
			this.HasRendered = false;
		}

		#endregion // Construction and Disposal

		#region Public Properties

		public TViewModel ViewModel { get; private set; }

		IElementViewModel IElementView.ViewModel => this.ViewModel;

		public Microsoft.UI.Composition.Visual Visual => this.Root;

		public BritezaRect Frame
		{
			get => this.Root.GetFrame();
			set
			{
				// It is judged that "offsetting" the ElementView proper currently serves no known purpose.
				if (value.Left != 0 || value.Top != 0)
				{
					throw new ArgumentException("Offsetting an ElementViewBase from its parent GridElementView is not currently supported.");
				}

				// NOTE: Must be before the new frame is assigned.
				var oldFrame = this.Frame;
				// Only a zero-origin frame reaches this point, so the comparisons below decide
				// whether anything changed.
				var newFrame = value;

				if (oldFrame.Equals( newFrame ))
				{
					return;
				}

				// For example, going from (0,0,100,50) to (0,0,120,50) sets the root frame, makes
				// Bounds (0,0,120,50) and lays out sub-visuals if the tree has rendered.
				this.Root.SetFrame( newFrame );

				// Frame changes that don't actually change the size of the View are ignored.
				if (newFrame.Size.Equals( oldFrame.Size ))
				{
					return;
				}

				this.Bounds = new BritezaRect( 0f, 0f, newFrame.Width, newFrame.Height );

				if (this.HasRendered)
				{
					this.OnLayoutSubVisuals();
				}

				if (AutomationPeer.ListenerExists( AutomationEvents.PropertyChanged ))
				{
					// Reading AutomationPeer here may create the peer on demand, and the event
					// reports both the old and new frame as the bounding rectangle.
					AutomationPeer.RaisePropertyChangedEvent( AutomationElementIdentifiers.BoundingRectangleProperty,
						oldFrame, newFrame );
				}
			}
		}

		public AutomationPeer AutomationPeer
		{
			get
			{
				// The peer is created on first access and cached; disposal does not clear it.
				if (this._automationPeer == null)
				{
					this._automationPeer = this.OnCreateAutomationPeer();
				}

				return this._automationPeer;
			}
		}

		#endregion // Public Properties

		#region Public Methods

		public IVisualCreator CreateVisualTree( bool animate )
		{
			var creator =
				new VisualCreatorTracker(
					this.OnCreateVisualTree,
					creationFinishedAction: () =>
					{
						// The flag is set before OnVisualTreeCreated runs, so overrides already
						// see it as true.
						this.HasRendered = true;
						this.OnVisualTreeCreated();
					} );

			return creator.CreateVisualTree( animate );
		}

		public virtual void InitializeBindings() { }

		public virtual bool DoubleTapped( Point position )
		{
			return false;
		}

		#endregion // Public Methods

		#region IGridCellDragDropMoveHelper

		public virtual void DidBeginDragMoving() { }

		public virtual void DidEndDragMoving( bool cancelled ) { }

		#endregion //IGridCellDragDropMoveHelper

		#region Protected Methods

		protected virtual void OnVisualTreeCreated() { }

		protected CompositionAnimation FactoryScaleAnimation( float scaleX, float scaleY )
		{
			var animations = this.Composition.Compositor.CreateVector3KeyFrameAnimation();

			// A single keyframe at progress 1 animates linearly over 0.1 seconds from the current
			// value to (scaleX, scaleY, 1); the caller must start it on a target property.
			animations.InsertKeyFrame( 1, new Vector3( scaleX, scaleY, 1 ), this.Composition.Compositor.CreateLinearEasingFunction() );
			animations.Duration = TimeSpan.FromSeconds( 0.1 );
			return animations;
		}

		#endregion // Protected Methods
		#endregion // IElementView
	}
}
