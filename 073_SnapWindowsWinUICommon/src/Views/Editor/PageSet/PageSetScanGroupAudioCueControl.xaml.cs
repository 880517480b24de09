/*
 * Shows a scan group's audio cue as a text-or-sound view in column 1 of the Root grid, and
 * animates that view's width between 0 and 300 to expand or collapse it. Setting ViewModel passes
 * the value to the data-context handler as its data context. HandleNewDataContext then builds a
 * one-way binding context that maps the view model's AudioCueViewModel and AudioCueExpanded onto
 * the control properties of the same names. The first setter rebuilds the child view and drops the
 * cached storyboards. The second starts the expand or collapse storyboard, which is created lazily
 * against the current view.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Views.Common;
using System;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet;
public sealed partial class PageSetScanGroupAudioCueControl : DataContextControl
{
    public static readonly DependencyProperty ViewModelProperty = DependencyPropertyHelper.CreateDependencyProperty<PageSetScanGroupAudioCueControl>(
        nameof(ViewModel), OnViewModelChanged);

    /// <summary>
    /// Pairs each control property with the view-model property it mirrors. It holds only selectors
    /// and no instance state, so all instances can share it.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<PageSetScanGroupAudioCueControl, PageSetScanGroupInfo> BindingDescription =
        new()
        {
            {
                v => v.AudioCueViewModel,
                vm => vm.AudioCueViewModel
            },
            {
                v => v.AudioCueExpanded,
                vm => vm.AudioCueExpanded
            }
        };

    private bool _audioCueExpanded;

    /// <summary>
    /// Width of the cue view when expanded; both storyboards animate between this value and 0.
    /// </summary>
    private static readonly double ExpandedAudioCueWidth = 300;
    private static readonly Duration ExpandCollapseDuration = new(TimeSpan.FromMilliseconds(300));

    private TextOrSoundView _audioCueView;

    private SimpleOneWayBindingContext<PageSetScanGroupAudioCueControl, PageSetScanGroupInfo> _bindingContext;
    private Storyboard _collapseAudioCueStoryboard;

    private Storyboard _expandAudioCueStoryboard;

    public PageSetScanGroupAudioCueControl()
    {
        InitializeComponent();
        DataContextHandler.AllowReplacingViewModel = true;
    }

    public TextOrSoundViewModel AudioCueViewModel
    {
        get => ViewModel.AudioCueViewModel;
        set
        {
            // The old view is torn down first. The cached storyboards target that view, so they
            // are stopped and cleared here and rebuilt later for the new view.
            if (_audioCueView != null)
            {
                _expandAudioCueStoryboard?.Stop();
                _expandAudioCueStoryboard = null;
                _collapseAudioCueStoryboard?.Stop();
                _collapseAudioCueStoryboard = null;
                Root.Children.Remove(_audioCueView);
                _audioCueView?.UnconventionalDispose();
                _audioCueView = null;
            }

            // A null cue leaves the column without a view.
            if (value == null)
            {
                return;
            }

            _audioCueView = new TextOrSoundView(value);
            _audioCueView.SetValue(Grid.ColumnProperty, 1);
            // The starting width matches the current expanded flag, so a new view appears at 300
            // or 0 without animating.
            _audioCueView.Width = ViewModel.AudioCueExpanded ? ExpandedAudioCueWidth : 0;
            Root.Children.Add(_audioCueView);
        }
    }


    public bool AudioCueExpanded
    {
        get => _audioCueExpanded;
        set
        {
            // The flag is kept even when there is no view. A view created later reads
            // ViewModel.AudioCueExpanded for its starting width, not this field.
            _audioCueExpanded = value;
            if (_audioCueView == null)
            {
                return;
            }

            if (_audioCueExpanded)
            {
                GetExpandStoryboard(_audioCueView).Begin();
            }
            else
            {
                GetCollapseStoryboard(_audioCueView).Begin();
            }
        }
    }

    public PageSetScanGroupInfo ViewModel
    {
        get => (PageSetScanGroupInfo)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    public override void HandleNewDataContext()
    {
        base.HandleNewDataContext();

        // The previous binding context is disposed before a new one is made, so only the current
        // view model stays bound. When there is no view model, no binding context remains.
        _bindingContext?.Dispose();
        _bindingContext = null;
        if (ViewModel is not { } vm)
        {
            return;
        }

        _bindingContext = new SimpleOneWayBindingContext<PageSetScanGroupAudioCueControl, PageSetScanGroupInfo>(this, vm, BindingDescription, true);
    }

    /// <summary>
    /// Builds the collapse storyboard once per cue view and reuses it until the AudioCueViewModel
    /// setter or Dispose clears it.
    /// </summary>
    private Storyboard GetCollapseStoryboard(TextOrSoundView audioCueView)
    {
        if (_collapseAudioCueStoryboard != null)
        {
            return _collapseAudioCueStoryboard;
        }

        _collapseAudioCueStoryboard = new();
        // From is fixed at 300, so a collapse always starts from full width.
        // EnableDependentAnimation is needed because WinUI does not run Width animations without
        // it.
        DoubleAnimation collapse = new() { From = ExpandedAudioCueWidth, To = 0, Duration = ExpandCollapseDuration, EnableDependentAnimation = true };
        Storyboard.SetTarget(collapse, audioCueView);
        Storyboard.SetTargetProperty(collapse, "Width");
        _collapseAudioCueStoryboard.Children.Add(collapse);
        return _collapseAudioCueStoryboard;
    }

    private Storyboard GetExpandStoryboard(TextOrSoundView audioCueView)
    {
        if (_expandAudioCueStoryboard != null)
        {
            return _expandAudioCueStoryboard;
        }

        _expandAudioCueStoryboard = new();
        // Mirrors the collapse animation: it goes from 0 to 300 over the same 300 ms.
        DoubleAnimation expand = new() { From = 0, To = ExpandedAudioCueWidth, Duration = ExpandCollapseDuration, EnableDependentAnimation = true };
        Storyboard.SetTarget(expand, audioCueView);
        Storyboard.SetTargetProperty(expand, "Width");
        _expandAudioCueStoryboard.Children.Add(expand);
        return _expandAudioCueStoryboard;
    }

    protected override void Dispose(bool disposing, bool unconventionalDispose = false)
    {
        // When disposing is false, nothing is released.
        if (!disposing)
        {
            return;
        }

        // The binding context is released first, then the storyboards are stopped, then the cue
        // view they target is disposed, and the data-context handler goes last. The
        // unconventionalDispose flag is passed on to both the view and the handler.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _expandAudioCueStoryboard?.Stop();
        _expandAudioCueStoryboard = null;
        _collapseAudioCueStoryboard?.Stop();
        _collapseAudioCueStoryboard = null;
        _audioCueView?.MaybeUnconventionalDispose(unconventionalDispose);
        _audioCueView = null;
        DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
    }

    private static void OnViewModelChanged(PageSetScanGroupAudioCueControl control, DependencyPropertyChangedEventArgs args)
    {
        // Sends each new ViewModel value to the data-context handler as its data context.
        control.DataContextHandler.DataContext = args.NewValue;
    }
}
