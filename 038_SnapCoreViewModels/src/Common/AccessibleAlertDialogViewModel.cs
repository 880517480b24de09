/*
 * Builds an accessible alert as a small grid of five buttons (exit, title, message, OK, cancel)
 * placed over the content area. A one-way binding copies the layout's ContentAreaLayoutValues into
 * GridLayoutValues. Each new value recomputes the dialog's cell rectangle and button placement,
 * then the dialog grid values, the button frames, and finally DialogFrame and
 * GridFrameRelativeToDialog. The constructor creates the grid items before it creates the binding
 * and calls Localize, because both reach the buttons through null-forgiving access. OK and cancel
 * close the dialog, and disposing releases the layout binding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Common;
using Briteza.Access;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Common
{
    public class AccessibleAlertDialogViewModel : AccessibleDialogViewModelBase, ILocalizable, IDisposable
    {
        #region Fields

        /// <summary>
        /// Extra space added around the grid-aligned rectangle by InflateGridAlignedDialogRect.
        /// </summary>
        private const float DialogPadding = 20;

        /// <summary>
        /// Built once in the static constructor and shared by every instance.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<AccessibleAlertDialogViewModel, ISnapLayout> LayoutBindingDescription;

        private readonly string _cancelButtonKey;
        private readonly string _messageKey;
        private readonly IBritezaImage? _okButtonImage;
        private readonly string _okButtonKey;
        private readonly string _titleKey;
        /// <summary>
        /// The smallest size a corner button (exit, OK, cancel) should cover; UpdateGridLayout
        /// turns it into a cell count per axis.
        /// </summary>
        private readonly BritezaSize MinButtonSize = new BritezaSize(100, 60);

        private GridAlignedButtonViewModel? _cancelButton;
        private IGridLayoutValues? _dialogGridLayoutValues;
        /// <summary>
        /// Written by UpdateGridLayout and read right after it in the GridLayoutValues setter, so
        /// that call must come first.
        /// </summary>
        private GridRect _dialogGridRect;
        private IGridLayoutValues? _gridLayoutValues;
        private SimpleOneWayBindingContext<AccessibleAlertDialogViewModel, ISnapLayout>? _layoutBinding;
        private GridAlignedButtonViewModel? _messageButton;
        private GridAlignedButtonViewModel? _okButton;
        private GridAlignedButtonViewModel? _titleButton;
        private BritezaRect _gridFrameRelativeToDialog;
        private BritezaRect _dialogFrame;
        #endregion


        #region Constructors

        static AccessibleAlertDialogViewModel()
        {
            var layoutBindingDescription = new SimpleOneWayBindingDescription<AccessibleAlertDialogViewModel, ISnapLayout>();
            // Maps the layout's ContentAreaLayoutValues onto the private GridLayoutValues
            // property; its setter drives all layout work.
            layoutBindingDescription.Add(vm => vm.GridLayoutValues, m => m.ContentAreaLayoutValues);
            LayoutBindingDescription = layoutBindingDescription;
        }

        public AccessibleAlertDialogViewModel(PageSetViewModel pageSetViewModel, string titleKey, string messageKey,
            string okButtonKey, string cancelButtonKey, Action<ModalResult> resultAction, IBritezaImage? okButtonImage = null,
            CultureInfo? localizationCulture = null)
            : base(pageSetViewModel.PageSet, resultAction, localizationCulture)
        {
            PageSetViewModel = pageSetViewModel;
            _titleKey = titleKey;
            _messageKey = messageKey;
            _okButtonKey = okButtonKey;
            _cancelButtonKey = cancelButtonKey;
            _okButtonImage = okButtonImage;

            GridViewModel = new SinglePageGridViewModel(PageSetViewModel.NotifyPageUiStateChanged, false);
            // This must run before the binding and Localize below, which both expect the button
            // fields to be set.
            InitializeGridItems();

            _layoutBinding = new SimpleOneWayBindingContext<AccessibleAlertDialogViewModel, ISnapLayout>(this,
                PageSetViewModel.SnapLayout, LayoutBindingDescription, true);
            Localize();
        }

        #endregion


        #region Properties

        public PageSetViewModel PageSetViewModel { get; }

        public BritezaRect GridFrameRelativeToDialog
        {
            get => _gridFrameRelativeToDialog;
            private set
            {
                if (EqualityComparer<BritezaRect>.Default.Equals(_gridFrameRelativeToDialog, value)) return;

                _gridFrameRelativeToDialog = value;
                RaisePropertyChanged(() => GridFrameRelativeToDialog);
            }
        }

        public BritezaRect DialogFrame
        {
            get => _dialogFrame;
            private set
            {
                if (EqualityComparer<BritezaRect>.Default.Equals(_dialogFrame, value)) return;

                _dialogFrame = value;
                RaisePropertyChanged(() => DialogFrame);
            }
        }
        public SinglePageGridViewModel GridViewModel { get; }

        /// <summary>
        /// Private and written only through the layout binding; a null value is stored but triggers
        /// no layout update.
        /// </summary>
        IGridLayoutValues? GridLayoutValues
        {
            get => _gridLayoutValues;
            set
            {
                if (Equals(_gridLayoutValues, value)) return;
                _gridLayoutValues = value;
                RaisePropertyChanged(() => GridLayoutValues);

                if (_gridLayoutValues != null)
                {
                    // This must run first: it sets _dialogGridRect and may substitute 3x3 layout
                    // values, and the calls below use both.
                    var adjustedGridLayoutValues = UpdateGridLayout(_gridLayoutValues);
                    _dialogGridLayoutValues = GridLayoutHelper.GetDialogGridLayoutValues(
                        adjustedGridLayoutValues,
                        PageSetViewModel.SnapLayout.ContentAreaGridDimension,
                        _dialogGridRect.GridPosition);
                    // Frames are updated from the dialog's own grid values, not from the content
                    // area's.
                    UpdateFrames(_dialogGridLayoutValues);
                    UpdateDialogRect(
                        adjustedGridLayoutValues,
                        _dialogGridLayoutValues,
                        _dialogGridRect);
                }
            }
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Methods

        public void Localize()
        {
            // The null-forgiving access relies on InitializeGridItems having run in the
            // constructor.
            _titleButton!.Label = Localizer.Instance.Localize(_titleKey, LocalizationCulture);
            _messageButton!.Label = Localizer.Instance.Localize(_messageKey, LocalizationCulture);
            _okButton!.Label = Localizer.Instance.Localize(_okButtonKey, LocalizationCulture);
            _cancelButton!.Label = Localizer.Instance.Localize(_cancelButtonKey, LocalizationCulture);
        }

        public override void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
        {
            // Hands everything to the grid and does not call the base implementation.
            GridViewModel.BuildAccessibilityModel(model, grouped);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Nulling the field makes a second Dispose call do nothing.
                _layoutBinding?.Dispose();
                _layoutBinding = null;
            }
        }

        void InitializeGridItems()
        {
            bool rtl = LocalizationCulture.TextInfo.IsRightToLeft;

            // The exit button is added first, ahead of the other grid items.
            GridViewModel.AddGridItem(ExitButtonData);

            _titleButton = new GridAlignedButtonViewModel
            {
                PageSet = PageSetViewModel.PageSet,
                SmartSymLayout = SmartSymLayout.TextOnly,
                GrammarIsRightToLeft = rtl,
                SingleTappedCommand = new BritezaCommand(() => { }, () => PageSet?.User?.Settings.GetUseAudioFeedback() ?? false),
                XHighlightScale = 0,
                YHighlightScale = 0
            };
            GridViewModel.AddGridItem(_titleButton);

            _messageButton = new GridAlignedButtonViewModel
            {
                PageSet = PageSetViewModel.PageSet,
                SmartSymLayout = SmartSymLayout.TextOnly,
                GrammarIsRightToLeft = rtl,
                SingleTappedCommand = new BritezaCommand(() => { }, () => PageSet?.User?.Settings.GetUseAudioFeedback() ?? false),
                XHighlightScale = 0,
                YHighlightScale = 0
            };
            GridViewModel.AddGridItem(_messageButton);

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();

            _okButton = new GridAlignedButtonViewModel
            {
                GrammarIsRightToLeft = rtl,
                BackgroundColor = BritezaColors.Frost,
                LabelColor = BritezaColors.Space,
                SingleTappedCommand = new BritezaCommand(() => Close(ModalResult.Ok)),
                Image = _okButtonImage ?? resourceService.GetImage("checkmark_black_padding.emf"),
                PageSet = PageSetViewModel.PageSet,
                WillChangeScreen = true,
            };
            GridViewModel.AddGridItem(_okButton);

            _cancelButton = new GridAlignedButtonViewModel
            {
                GrammarIsRightToLeft = rtl,
                BackgroundColor = BritezaColors.Frost,
                LabelColor = BritezaColors.Space,
                SingleTappedCommand = new BritezaCommand(() => Close(ModalResult.Cancel)),
                Image = resourceService.GetImage("exit_black_padding.emf"),
                PageSet = PageSetViewModel.PageSet,
                WillChangeScreen = true
            };
            GridViewModel.AddGridItem(_cancelButton);
        }

        /// <summary>
        /// Example: with nominal cells 80x80, margin 10 and a 7x5 grid, X gives ceil(110/90)=2
        /// cells and Y gives ceil(70/90)=1. That makes a 5x3 dialog at offset (1,1). In
        /// left-to-right order: exit (3,0,2,1), title (0,0,3,1), message (0,1,5,1), OK (0,2,2,1),
        /// cancel (3,2,2,1).
        /// </summary>
        IGridLayoutValues UpdateGridLayout(IGridLayoutValues contentAreaLayoutValues)
        {
            var dimension = PageSetViewModel.SnapLayout.ContentAreaGridDimension;
            // A content grid under 3 cells in either direction is replaced by a 3x3 layout
            // computed from the content rectangle, so the dialog can still be 3x3.
            if (PageSetViewModel.SnapLayout.ContentAreaGridDimension.Columns < 3 ||
                PageSetViewModel.SnapLayout.ContentAreaGridDimension.Rows < 3)
            {
                dimension = new GridDimension(3, 3);
                contentAreaLayoutValues = GridLayoutHelper.GetGridLayoutValues(
                    PageSetViewModel.SnapLayout.ContentAreaRect.Size,
                    3,
                    3,
                    PageSetViewModel.SnapLayout.MarginFactor,
                    SnapLayout.OUTER_MARGIN_FACTOR);
            }

            // This counts how many cells, each with its margin, cover the minimum button width
            // plus one margin.
            var numCellsX = (int)Math.Ceiling(
                (MinButtonSize.Width + contentAreaLayoutValues.Margin) /
                (contentAreaLayoutValues.NominalSize.Width + contentAreaLayoutValues.Margin));
            var numCellsY = (int)Math.Ceiling(
                (MinButtonSize.Height + contentAreaLayoutValues.Margin) /
                (contentAreaLayoutValues.NominalSize.Height + contentAreaLayoutValues.Margin));
            // The cap keeps both corner buttons plus a middle column inside the grid; for example,
            // 3 columns allow at most 1 cell each.
            numCellsX = Math.Min(numCellsX, (dimension.Columns - 1) / 2);
            numCellsY = Math.Min(numCellsY, (dimension.Rows - 1) / 2);
            // An odd span of 2n+1 leaves exactly one row between title and buttons for the
            // message.
            var numColumns = 2 * numCellsX + 1;
            var numRows = 2 * numCellsY + 1;
            // With integer division, an odd leftover puts the extra cell on the right or bottom;
            // for example, 6 columns with a dialog 5 wide gives offset 0.
            var offsetX = (dimension.Columns - numColumns) / 2;
            var offsetY = (dimension.Rows - numRows) / 2;
            _dialogGridRect = new GridRect(offsetX, offsetY, numColumns, numRows);

            var rtl = LocalizationCulture.TextInfo.IsRightToLeft;
            // Right-to-left layouts mirror the exit, OK and cancel columns, and the title then
            // starts after the exit button.
            ExitButtonData.GridRect = new GridRect(rtl ? 0 : numColumns - numCellsX, 0, numCellsX, numCellsY);
            _titleButton!.GridRect = new GridRect(rtl ? ExitButtonData.GridRect.GridSpan.ColumnSpan : 0, 0,
                numColumns - ExitButtonData.GridRect.GridSpan.ColumnSpan, numCellsY);
            _messageButton!.GridRect = new GridRect(0, _titleButton.GridRect.GridSpan.RowSpan, numColumns, 1);
            _okButton!.GridRect = new GridRect(rtl ? numColumns - numCellsX : 0, numRows - numCellsY, numCellsX, numCellsY);
            _cancelButton!.GridRect = new GridRect(rtl ? 0 : numColumns - numCellsX, numRows - numCellsY, numCellsX, numCellsY);
            return contentAreaLayoutValues;
        }

        void UpdateFrames(IGridLayoutValues dialogGridLayoutValues)
        {
            GridViewModel.UpdateFrames(dialogGridLayoutValues);
            // Both buttons get a symbol spacing of one tenth of the dialog grid margin.
            _cancelButton!.SmartSymSpacing = _okButton!.SmartSymSpacing = dialogGridLayoutValues.Margin * .1f;
        }

        void UpdateDialogRect(IGridLayoutValues contentAreaGridLayoutValues, IGridLayoutValues dialogGridLayoutValues,
            GridRect dialogGridRect)
        {
            // The dialog's cell rectangle is converted to an absolute rectangle within the content
            // area.
            var adjustedDialogRect = GridLayoutHelper.GetAbsoluteDialogRect(
                contentAreaGridLayoutValues, PageSetViewModel.SnapLayout.ContentAreaRect, dialogGridLayoutValues, dialogGridRect);

            // This produces the padded outer frame and the grid's offset inside it, with the
            // window rectangle also supplied.
            GridLayoutHelper.InflateGridAlignedDialogRect(adjustedDialogRect, DialogPadding,
                PageSetViewModel.SnapLayout.WindowRect, out var dialogFrame, out var gridFrameRelativeToDialog);

            DialogFrame = dialogFrame;
            GridFrameRelativeToDialog = gridFrameRelativeToDialog;
        }

        #endregion
    }
}
