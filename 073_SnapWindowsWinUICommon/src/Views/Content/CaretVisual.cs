/*
 * Draws a text caret and selection highlight as composition visuals under one container root.
 * Update clears the previous selection rectangles, then asks the character-region delegate for
 * geometry: overtype gets a box over one character, a selection gets one rectangle per distinct
 * region plus a 1-unit caret bar, and a collapsed caret gets just the bar. The root is placed with
 * SetFrame and children are framed relative to it. Selection visuals are pooled and reused across
 * updates, and a blink animation on root opacity runs only for a collapsed caret.
 */
using System;
using System.Collections.Generic;
using Snap;
using Windows.Foundation;
using Microsoft.Extensions.Logging;
using Windows.UI;
using Snap.Windows.WinUI.Common;
using Microsoft.UI;
using SkiaSharp;
using Windows.Storage;
using Microsoft.UI.Composition;
using Snap.Windows.WinUI.Common.Views.Common;
using System.Linq;
using SkiaSharp.Views.Windows;
using Microsoft.UI.Xaml.Input;
using Briteza.DataStructures;
using Snap.Core.Common;
using static Snap.Core.DataModel.Impl.MessageWindow;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.Content;

public class CaretVisual
{
	/// <summary>
	/// Opacity keyframes 1, 0, 1 over 1200 ms, so the caret shows for 600 ms and hides for 600 ms,
	/// repeating after an initial 400 ms delay.
	/// </summary>
	private readonly ScalarKeyFrameAnimation _animator;
	private readonly CompositionRoundRectVisual _caretVisual;
	private readonly ICompositionFactory _composition;
	private readonly ICharacterRegionDelegate _delegate;
	private readonly ContainerVisual _root;
	/// <summary>
	/// Pool of selection rectangles that only grows; only the entries reinserted during the current
	/// Update are attached to the root.
	/// </summary>
	private readonly List<CompositionRoundRectVisual> _selectionVisuals;
	private BritezaColor _caretColor;
	private BritezaColor _selectionColor;

	public bool AnimateSingleEnabled { get; set; } = true;

	public CaretVisual(ICompositionFactory composition, ICharacterRegionDelegate ddelegate)
	{
		_composition = composition ?? throw new ArgumentNullException(nameof(composition));
		_delegate = ddelegate ?? throw new ArgumentNullException(nameof(ddelegate));
		_root = _composition.Compositor.CreateContainerVisual();
		_selectionVisuals = new List<CompositionRoundRectVisual>();
		_caretColor = BritezaColors.PureBlack;
		_selectionColor = new BritezaColor(128, 128, 128, 128);
		// _caretColor is already assigned above, so the CaretColor getter yields black here.
		_caretVisual = new CompositionRoundRectVisual(_composition, BritezaRect.Empty, 0, CaretColor);
		_caretVisual.Visual.BorderMode = CompositionBorderMode.Hard;
		_root.Children.InsertAtTop(_caretVisual.Visual);
		// A one-step easing makes opacity jump between keyframe values instead of fading.
		var easing = _composition.Compositor.CreateStepEasingFunction(1);
		_animator = _composition.Compositor.CreateScalarKeyFrameAnimation();
		_animator.InsertKeyFrame(0, 1, easing);
		_animator.InsertKeyFrame(0.5f, 0, easing);
		_animator.InsertKeyFrame(1, 1, easing);
		_animator.Duration = TimeSpan.FromMilliseconds(1200);
		_animator.DelayTime = TimeSpan.FromMilliseconds(400);
		_animator.DelayBehavior = AnimationDelayBehavior.SetInitialValueAfterDelay;
		_animator.IterationBehavior = AnimationIterationBehavior.Forever;
		_animator.StopBehavior = AnimationStopBehavior.LeaveCurrentValue;
		_animator.Direction = AnimationDirection.Normal;
	}

	public Microsoft.UI.Composition.Visual Visual => _root;

	public BritezaColor CaretColor
	{
		get => _caretColor;
		set
		{
			_caretColor = value;
			_caretVisual.BackgroundColor = _caretColor;
		}
	}

	public BritezaColor SelectionColor
	{
		get => _selectionColor;
		set
		{
			_selectionColor = value;
			foreach (var visual in _selectionVisuals) visual.BackgroundColor = _selectionColor;
		}
	}

	public AnimationController TryGetAnimationController()
	{
		return _root.TryGetAnimationController(nameof(Microsoft.UI.Composition.Visual.Opacity));
	}

	public void Update(TextCaret textCaret, bool restartAnimation)
	{
		var single = textCaret.Position.Length == 0;
		var overtype = single && textCaret.Overtype;
		// Detaches every pooled rectangle; UpdateFrameForPositions reattaches only as many as the
		// new selection needs.
		foreach (var visual in _selectionVisuals) visual.Visual.Parent?.Children.Remove(visual.Visual);
		if (overtype) UpdateFrameForOvertype(textCaret.EffectiveIndex);
		else
		{
			var (leadIndex, trailIndex) = textCaret.GetOrderedIndices();
			if (!single) UpdateFrameForPositions(leadIndex, trailIndex);
			UpdateCaretFrameForPosition(textCaret.EffectiveIndex, single);
		}
		var animate = single && AnimateSingleEnabled;
		// When not blinking, or when restarting, opacity is forced to 1 so the caret is visible
		// right after it moves.
		if (!animate || restartAnimation)
		{
			_root.StopAnimation(nameof(Microsoft.UI.Composition.Visual.Opacity));
			_root.Opacity = 1.0f;

		}
		// Without restartAnimation a running blink keeps its phase.
		if (animate && restartAnimation)
			_root.StartAnimation(nameof(Microsoft.UI.Composition.Visual.Opacity), _animator);
	}

	/// <summary>
	/// A collapsed caret moves the root itself to the caret. For a selection the root already spans
	/// the selection bounds, so the caret is converted to root-relative coordinates: root offset
	/// (100,20) and caret at (130,40) give a frame at (30,20).
	/// </summary>
	private void UpdateCaretFrameForPosition(int codePointIndex, bool isSingle)
	{
		var region = GetRegionForPosition(codePointIndex, false);
		var x = region.Location.X;
		var y = region.Location.Y;
		var h = region.Size.Y;
		var w = 1.0f;
		if (isSingle)
		{
			_root.SetFrame(new BritezaRect(x, y, w, h));
			_caretVisual.Frame = new BritezaRect(0, 0, w, h);
		}
		else
		{
			x -= _root.Offset.X;
			y -= _root.Offset.Y;
			_caretVisual.Frame = new BritezaRect(x, y, w, h);
		}
	}

	private void UpdateFrameForOvertype(int codePointIndex)
	{
		var leadingRegion = GetRegionForPosition(codePointIndex, false);
		var trailingRegion = GetRegionForPosition(codePointIndex, true);
		var x = leadingRegion.Location.X;
		var y = trailingRegion.Location.Y;
		// The absolute distance between the two edges is used as the width, never less than 1.
		var w = Math.Max(Math.Abs(trailingRegion.Location.X - x), 1);
		var h = Math.Max(leadingRegion.Size.Y, trailingRegion.Size.Y);
		_root.SetFrame(new BritezaRect(x, y, w, h));
		_caretVisual.Frame = new BritezaRect(0, 0, w, h);
	}

	private void UpdateFrameForPositions(int leadCodePointIndex, int trailCodePointIndex)
	{
		// The range length is trail minus lead; Distinct drops repeated regions so no rectangle is
		// drawn twice.
		var regions = GetRegionsForPositions(leadCodePointIndex, trailCodePointIndex - leadCodePointIndex).Distinct().ToList();
		var l = regions.Min((CharacterRegion r) => r.Location.X);
		var t = regions.Min((CharacterRegion r) => r.Location.Y);
		var r = regions.Max((CharacterRegion r) => r.Location.X + r.Size.X);
		var b = regions.Max((CharacterRegion r) => r.Location.Y + r.Size.Y);
		// The root spans the union of the regions, at least 1×1. Regions (10,0,30,12) and
		// (0,12,20,12) give l=0, t=0, r=40, b=24, so a 40×24 frame at (0,0).
		_root.SetFrame(new global::Windows.Foundation.Rect(l, t, Math.Max(1, r - l), Math.Max(1, b - t)).ToBritezaRect());
		var offsetX = l;
		var offsetY = t;
		// Pooled rectangles are reframed and reattached for the first regions.
		for (var i = 0; i < _selectionVisuals.Count && i < regions.Count; i++)
		{
			var visual = _selectionVisuals[i];
			var region = regions[i];
			visual.Frame = new BritezaRect(region.Location.X - offsetX, region.Location.Y - offsetY, region.Size.X, region.Size.Y);
			_root.Children.InsertAtTop(visual.Visual);
		}

		// Only regions beyond the pool size get new rectangles; with fewer regions than the pool,
		// the extras stay detached.
		for (var i = _selectionVisuals.Count; i < regions.Count; i++)
		{
			var region = regions[i];
			var visual = new CompositionRoundRectVisual(_composition, new BritezaRect(region.Location.X - offsetX, region.Location.Y - offsetY, region.Size.X, region.Size.Y), 0, SelectionColor);
			visual.Visual.BorderMode = CompositionBorderMode.Hard;
			_selectionVisuals.Add(visual);
			_root.Children.InsertAtTop(visual.Visual);
		}
	}

	/// <summary>
	/// trailingSideOfCharacter selects which edge of the character the delegate reports.
	/// </summary>
	private CharacterRegion GetRegionForPosition(int codePointIndex, bool trailingSideOfCharacter)
	{
		return _delegate.GetCharacterRegion(codePointIndex, trailingSideOfCharacter);
	}

	private CharacterRegion[] GetRegionsForPositions(int codePointIndex, int codePointLength)
	{
		return _delegate.GetCharacterRegions(new BritezaRange<int>(codePointIndex, codePointLength));
	}
}
