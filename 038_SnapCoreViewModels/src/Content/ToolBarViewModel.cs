/*
 * Page view model for a tool bar that adds nothing of its own and only forwards the page set and
 * page.
 */
using MvvmCross.Commands;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Content
{
  public class ToolBarViewModel : PageViewModel
  {
    public ToolBarViewModel(PageSetViewModel pageSetViewModel, EntityModel.Page page) : base(pageSetViewModel, page)
    {
    }
  }
}
