/*
 * A control bound to the view model passed to its constructor, which reports a maximum size of 150
 * by 45 and places itself through SetFrame each time Frame is assigned.
 */
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Content;

public sealed partial class ShareOtherButtonView : DataContextControl, IFrameView
{
    BritezaRect _frame;

    public ShareOtherButtonView(ShareOtherButtonViewModel viewModel)
    {
        InitializeComponent();
        DataContextHandler.DataContext = viewModel;
    }

    /// <summary>
    /// The cast assumes DataContext still holds a ShareOtherButtonViewModel, so replacing it with
    /// another type makes this getter throw.
    /// </summary>
    public ShareOtherButtonViewModel ViewModel => (ShareOtherButtonViewModel)DataContextHandler.DataContext!;

    public float MaxWidthValue => 150;
    public float MaxHeightValue => 45;

    public BritezaRect Frame
    {
        get => _frame;
        set
        {
            _frame = value;
            this.SetFrame(_frame);
        }
    }
}
