/*
 * View models for commands that move to another screen, each showing a link or visit icon. The
 * generic base resolves IResourceService at construction, picks the image from the isVisit
 * callback each subclass supplies, and picks it again whenever the command raises a property
 * change, so toggling IsVisit updates the icon. LinkCommandViewModel names the target page in its
 * summary, while the dashboard and keyboard view models add their own parameter editors.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    /// <summary>
    /// T is bound to CommandHandler; each subclass supplies a callback that reads the visit flag
    /// from its own command.
    /// </summary>
    public class LinkingCommandViewModel<T> : CommandViewModel<T>
        where T : CommandHandler
    {
        /// <summary>
        /// Read on construction and after each command property change, so it must reflect the
        /// command's current state.
        /// </summary>
        private readonly Func<bool> _isVisitCallback;
        private readonly IResourceService _resourceService;

        private IBritezaImage _image;

        public LinkingCommandViewModel(T command, Func<bool> isVisitCallback, IPageSetEditor editor = null)
            : base(command, editor)
        {
            _isVisitCallback = isVisitCallback;
            // Resolved before GetImage runs on the next line, because GetImage uses it.
            _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            Image = GetImage(_isVisitCallback.Invoke());
        }

        public override bool HasImage => true;

        public override IBritezaImage Image
        {
            get
            {
                return _image;
            }
            protected set
            {
                // Setting the same image again raises no PropertyChanged.
                if (Equals(_image, value))
                {
                    return;
                }

                _image = value;
                RaisePropertyChanged(() => Image);
            }
        }

        protected override void OnCommandPropertyChanged(object sender, EventArgs e)
        {
            // The base handling runs first, then the icon is recomputed from the current visit
            // flag.
            base.OnCommandPropertyChanged(sender, e);
            Image = GetImage(_isVisitCallback.Invoke());
        }

        private IBritezaImage GetImage(bool isVisit)
        {
            // The layout direction is read on every call, so right-to-left layouts get mirrored
            // icon files; for example, a visit in RTL loads "visit_black_rtl.emf".
            bool isRtl = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft;
            string linkIconName = isRtl ? "link_black_rtl.emf" : "link_black.emf";
            string visitIconName = isRtl ? "visit_black_rtl.emf" : "visit_black.emf";
            return isVisit ? _resourceService.GetImage(visitIconName) : _resourceService.GetImage(linkIconName);
        }
    }

    public class LinkCommandViewModel : LinkingCommandViewModel<Link>
    {
        public LinkCommandViewModel(Link linkCommand, IPageSetEditor editor)
            : base(linkCommand, () => linkCommand.IsVisit, editor)
        {
        }

        protected override string GetDescriptionText()
        {
            // The summary is the page set's name for the page with LinkedPageId.
            return _editor.PageSet.GetPageName(Command.LinkedPageId);
        }

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new LinkParametersViewModel(GetCommandCopy(), _editor, languageModel, parentTitleKey);
        } 
    }

    /// <summary>
    /// Does not override GetDescriptionText; it only adds its own parameter editor and turns off
    /// AutoPushToParameterViewModel, as OpenKeyboardCommandViewModel does below.
    /// </summary>
    public class OpenDashboardCommandViewModel : LinkingCommandViewModel<OpenDashboard>
    {
        public OpenDashboardCommandViewModel(OpenDashboard openDashboardCommand, IPageSetEditor editor)
            : base(openDashboardCommand, () => openDashboardCommand.IsVisit, editor)
        {
        }

        public override bool AutoPushToParameterViewModel => false;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new OpenDashboardParametersViewModel(GetCommandCopy(), parentTitleKey);
        } 
    }

    public class OpenKeyboardCommandViewModel : LinkingCommandViewModel<OpenKeyboard>
    {
        public OpenKeyboardCommandViewModel(OpenKeyboard openKeyboardCommand, IPageSetEditor editor)
            : base(openKeyboardCommand, () => openKeyboardCommand.IsVisit, editor)
        {
        }

        public override bool AutoPushToParameterViewModel => false;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new OpenKeyboardParametersViewModel(GetCommandCopy(), parentTitleKey);
        }
    }
}
