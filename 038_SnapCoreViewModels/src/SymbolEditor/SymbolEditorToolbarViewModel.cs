using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.SymbolEditor;
using Snap.Core.SymbolEditor.Models.Tools;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.SymbolEditor
{
    /// <summary>
    /// The symbol editor's toolbar view model.
    /// </summary>
    public class SymbolEditorToolbarViewModel: SnapViewModelBase
    {
        private static readonly SimpleOneWayBindingDescription<SymbolEditorToolbarViewModel, Snap.Core.SymbolEditor.Editor>
            _bindingDescription;

        private readonly SimpleOneWayBindingContext<SymbolEditorToolbarViewModel, Snap.Core.SymbolEditor.Editor>
            _bindingContext;

        private readonly Snap.Core.SymbolEditor.Editor _editor;
        private readonly string _eraseButtonActiveImageKey;
        private readonly string _eraseButtonInactiveImageKey;
        private readonly string _fillButtonActiveImageKey;
        private readonly string _fillButtonInactiveImageKey;
        private readonly IResourceService _resourceService;
        private readonly string _selectButtonActiveImageKey;
        private readonly string _selectButtonInactiveImageKey;
        private BritezaCommand _selectCommand;
        private BritezaCommand _fillCommand;
        private BritezaCommand _eraseCommand;

        /// <summary>
        /// Sets bindings.
        /// </summary>
        static SymbolEditorToolbarViewModel()
        {
            // Only CurrentTool is mirrored from the editor. The Active flags and the button images
            // are derived from it.
            var bd = new SimpleOneWayBindingDescription<SymbolEditorToolbarViewModel, Snap.Core.SymbolEditor.Editor>();
            bd.Add(v => v.CurrentTool, vm => vm.CurrentTool);

            _bindingDescription = bd;
        }

        /// <summary>
        /// Initializes the <see cref="SymbolEditorToolbarViewModel"/> instance.
        /// </summary>
        /// <param name="editor">The symbol editor.</param>
        public SymbolEditorToolbarViewModel(Snap.Core.SymbolEditor.Editor editor)
        {
            // Each tool has an active and an inactive image key. The button image switches between
            // them based on the current tool type.
            _eraseButtonActiveImageKey = "erase_teal.emf";
            _eraseButtonInactiveImageKey = "erase.emf";
            _fillButtonActiveImageKey = "fill_teal.emf";
            _fillButtonInactiveImageKey = "fill.emf";
            _selectButtonActiveImageKey = "select_teal.emf";
            _selectButtonInactiveImageKey = "select.emf";
            _editor = editor;
            _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            SelectCommand = new BritezaCommand(_editor.ActivateSelectionTool);
            FillCommand = new BritezaCommand(_editor.ActivateFillTool);
            EraseCommand = new BritezaCommand(_editor.ActivateEraseTool);

            _bindingContext
                = new SimpleOneWayBindingContext<SymbolEditorToolbarViewModel, Snap.Core.SymbolEditor.Editor>(this,
                    _editor, _bindingDescription);
        }

        /// <summary>
        /// Gets the <see cref="BritezaCommand"/> for the <see cref="SeView"/> to use when <see cref="SelectToolViewModel"/> is taped
        /// and spawned in an <see cref="Snap.Core.ViewModels.Common.PopoverDialogInfo"/>.
        /// </summary>
        public BritezaCommand SelectCommand
        {
            get => _selectCommand;
            private set
            {
                if (Equals(_selectCommand, value))
                {
                    return;
                }

                _selectCommand = value;
                RaisePropertyChanged(() => SelectCommand);
            }
        }

        /// <summary>
        /// Gets the <see cref="BritezaCommand"/> for the <see cref="SeView"/> to use when <see cref="FillToolViewModel"/> is taped
        /// and spawned in an <see cref="Snap.Core.ViewModels.Common.PopoverDialogInfo"/>.
        /// </summary>
        public BritezaCommand FillCommand
        {
            get => _fillCommand;
            private set
            {
                if (Equals(_fillCommand, value))
                {
                    return;
                }

                _fillCommand = value;
                RaisePropertyChanged(() => FillCommand);
            }
        }

        /// <summary>
        /// Gets the <see cref="BritezaCommand"/> for the <see cref="SeView"/> to use when <see cref="EraseToolViewModel"/> is taped
        /// and spawned in an <see cref="Snap.Core.ViewModels.Common.PopoverDialogInfo"/>.
        /// </summary>
        public BritezaCommand EraseCommand
        {
            get => _eraseCommand;
            private set
            {
                if (Equals(_eraseCommand, value))
                {
                    return;
                }

                _eraseCommand = value;
                RaisePropertyChanged(() => EraseCommand);
            }
        }

        /// <summary>
        /// Gets the image for the Select tool button in the <see cref="SeView"/>.
        /// </summary>
        public IBritezaImage SelectButtonImage =>
            _resourceService.GetImage(
                SelectToolActive ? _selectButtonActiveImageKey : _selectButtonInactiveImageKey);

        /// <summary>
        /// Gets the image for the Fill tool button in the <see cref="SeView"/>.
        /// </summary>
        public IBritezaImage FillButtonImage =>
            _resourceService.GetImage(FillToolActive
                ? _fillButtonActiveImageKey
                : _fillButtonInactiveImageKey);

        /// <summary>
        /// Gets the image for the Erase tool button in the <see cref="SeView"/>.
        /// </summary>
        public IBritezaImage EraseButtonImage =>
            _resourceService.GetImage(EraserToolActive
                ? _eraseButtonActiveImageKey
                : _eraseButtonInactiveImageKey);

        /// <summary>
        /// Gets whether or not the current tool is the Select tool.
        /// </summary>
        public bool SelectToolActive => CurrentTool?.ToolType == EditorToolType.Select;

        /// <summary>
        /// Gets whether or not the current tool is the Fill tool.
        /// </summary>
        public bool FillToolActive => CurrentTool?.ToolType == EditorToolType.Fill;

        /// <summary>
        /// Gets whether or not the current tool is the Erase tool.
        /// </summary>
        public bool EraserToolActive => CurrentTool?.ToolType == EditorToolType.Erase;

        /// <summary>
        /// Gets or sets the current <see cref="Tool"/> the ToolbarViewModel is pointing to.
        /// </summary>
        public Snap.Core.SymbolEditor.Models.Tools.EditorTool CurrentTool
        {
            // There is no backing field, because the editor holds the tool. The getter and the
            // Active flags therefore always reflect the editor's current tool.
            get => _editor.CurrentTool;
            set
            {
                // Skipping the write when the tool is the same keeps a value pushed in from the
                // editor from being written back to it.
                if (!ReferenceEquals(_editor.CurrentTool, value))
                {
                    _editor.CurrentTool = value;
                }

                // These fire even when the tool did not change, so the flags and images refresh on
                // every set. The images are computed on each read, so the view only shows a new
                // image after these notifications. A null tool makes all three flags false.
                RaisePropertyChanged(() => SelectToolActive);
                RaisePropertyChanged(() => SelectButtonImage);
                RaisePropertyChanged(() => FillToolActive);
                RaisePropertyChanged(() => FillButtonImage);
                RaisePropertyChanged(() => EraserToolActive);
                RaisePropertyChanged(() => EraseButtonImage);
                RaisePropertyChanged(() => CurrentTool);
            }
        }
    }
}
