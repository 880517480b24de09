/*
 * Runs a modal dialog where the user picks a destination for the message window's text and then
 * confirms or cancels. The constructor builds every grid item once, binds the content-area layout
 * values so each change recomputes frames, and starts in the selection layout. Setting
 * SelectedAction swaps the scrolling list of options for a confirmation row with Share and Cancel
 * buttons, and clearing it swaps back. Both swaps recompute the dialog's grid rectangle, then item
 * frames, then the absolute dialog frame. The Other option skips confirmation and opens a native
 * share dialog instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PropertyChanged;
using Snap.Core.Commands;
using Snap.Core.Commands.AccessIt;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Microsoft.Extensions.Logging;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// View model class for a window used to select the preferred share option for the contents of a message window.
    /// </summary>
    public class ShareDialogViewModel : AccessibleDialogViewModelBase, ILocalizable, IDisposable
    {
        /// <summary>
        /// Image padding given to every share, Share and Cancel button and to the read-only target
        /// preview.
        /// </summary>
        public static readonly float ImagePadding = 6;
        /// <summary>
        /// Extra space InflateGridAlignedDialogRect adds around the grid-aligned dialog rectangle.
        /// </summary>
        private static readonly float DialogPadding = 20;
        /// <summary>
        /// Shared by all instances and paired with the Other button so Localize can label it like
        /// the others; it has no image and its share task completes at once without doing anything.
        /// </summary>
        private static readonly IShareMessageWindowAction _shareOtherAction = new ShareOtherAction();
        /// <summary>
        /// Copies the layout's ContentAreaLayoutValues into the private GridLayoutValues property,
        /// whose setter then recomputes frames.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ShareDialogViewModel, ISnapLayout> LayoutBindingDescription =
            new SimpleOneWayBindingDescription<ShareDialogViewModel, ISnapLayout> { { vm => vm.GridLayoutValues, m => m.ContentAreaLayoutValues } };

        /// <summary>
        /// Handed to FireAndForget so the unawaited share task has a logger.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<ShareDialogViewModel>>();

        /// <summary>
        /// Each share action paired with its button, in display order; Localize relabels from this
        /// list, and its count sizes the dialog in CalculateGridRect.
        /// </summary>
        private readonly List<Tuple<IShareMessageWindowAction, IGridItem>> _shareActionButtons;
        private GridAlignedButtonViewModel _cancelButton;
        private GridAlignedButtonViewModel _confirmShareButton;
        /// <summary>
        /// Null until a target is first selected; a new instance is created each time the
        /// confirmation layout is shown.
        /// </summary>
        private ReadOnlyShareTargetViewModel _confirmShareTargetViewModel;
        /// <summary>
        /// Layout values scaled to the dialog's own grid; UpdateFrames sets them and
        /// UpdateDialogRect reads them.
        /// </summary>
        private IGridLayoutValues _dialogGridLayoutValues;
        /// <summary>
        /// The dialog's position and size in content-area grid cells, as computed by
        /// CalculateGridRect.
        /// </summary>
        private GridRect _dialogGridRect;
        private IGridLayoutValues _gridLayoutValues;
        private SimpleOneWayBindingContext<ShareDialogViewModel, ISnapLayout> _layoutBinding;
        private ShareOtherButtonViewModel _otherButton;
        private IShareMessageWindowAction _selectedAction;
        private ScrollableGridPageViewModel _shareOptionsViewModel;
        private GridAlignedButtonViewModel _titleButton;

        /// <summary>
        /// Every grid item is built before the layout binding exists, because UpdateFrames, reached
        /// through the GridLayoutValues setter, reads _shareOptionsViewModel without a null check.
        /// The base class gets a close callback that ignores the modal result.
        /// </summary>
        public ShareDialogViewModel(PageSetViewModel pageSetViewModel, Action close) : base(pageSetViewModel.PageSet, _ => close(), null)
        {
            PageSetViewModel = pageSetViewModel;

            _shareActionButtons = new List<Tuple<IShareMessageWindowAction, IGridItem>>();

            GridViewModel = new SinglePageGridViewModel(PageSetViewModel.NotifyPageUiStateChanged);

            InitializeGridItems();

            _layoutBinding = new SimpleOneWayBindingContext<ShareDialogViewModel, ISnapLayout>(this, PageSetViewModel.SnapLayout, LayoutBindingDescription, true);

            // Called directly because SelectedAction starts null and assigning null would return
            // early without laying anything out.
            ShowTargetSelectionLayout();
            // Sets the title label, which InitializeGridItems leaves empty.
            Localize();
        }

        public PageSetViewModel PageSetViewModel { get; }

        public SinglePageGridViewModel GridViewModel { get; }

        public BritezaRect GridFrameRelativeToDialog { get; private set; }

        public BritezaRect DialogFrame { get; private set; }

        public NativeShareDialogViewModel NativeShareDialogViewModel { get; private set; }

        /// <summary>
        /// Null or empty effective text disables every share button and switches the title to the
        /// empty-message text.
        /// </summary>
        private bool HasTextToShare => !string.IsNullOrEmpty(PageSetViewModel.PageSet.MessageWindow.GetEffectiveText());

        private IGridLayoutValues GridLayoutValues
        {
            get => _gridLayoutValues;
            set
            {
                // Equal values return early so an unchanged layout does not recompute frames.
                if (Equals(_gridLayoutValues, value))
                {
                    return;
                }

                // Frames first, then the dialog rectangle, since UpdateDialogRect reads the values
                // UpdateFrames derives.
                _gridLayoutValues = value;
                UpdateFrames();
                UpdateDialogRect();
            }
        }

        private IShareMessageWindowAction SelectedAction
        {
            get => _selectedAction;
            set
            {
                // Selecting the action that is already selected does not rebuild the confirmation
                // view.
                if (Equals(_selectedAction, value))
                {
                    return;
                }

                _selectedAction = value;

                // Non-null means a target was tapped; null comes from the Cancel button.
                if (_selectedAction != null)
                {
                    ShowTargetConfirmationLayout();
                }
                else
                {
                    ShowTargetSelectionLayout();
                }
            }
        }

        /// <summary>
        /// Clear out dependencies.
        /// </summary>
        public void Dispose()
        {
            // The binding is disposed first so no further layout values reach UpdateFrames, which
            // reads the options view disposed next.
            _layoutBinding?.Dispose();
            _layoutBinding = null;

            _shareOptionsViewModel?.Dispose();
            _shareOptionsViewModel = null;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handle changes in the current locale.
        /// </summary>
        public void Localize()
        {
            // The title reports the empty message when nothing can be shared.
            _titleButton.Label = (HasTextToShare)
                ? Localizer.Instance.Localize("ShareMessageWindowTitle", LocalizationCulture)
                : Localizer.Instance.Localize("ShareMessageWindowEmptyMessage", LocalizationCulture);

            // Only buttons of these two types are relabelled; each label comes from its paired
            // action, so the Other button reads the ShareOther text.
            foreach (var tuple in _shareActionButtons)
            {
                if (tuple.Item2 is GridAlignedButtonViewModel gridAlignedButtonViewModel)
                {
                    gridAlignedButtonViewModel.Label = tuple.Item1.GetShareDestinationLabel(LocalizationCulture);
                }
                else if (tuple.Item2 is ShareOtherButtonViewModel shareOtherButtonViewModel)
                {
                    shareOtherButtonViewModel.Label = tuple.Item1.GetShareDestinationLabel(LocalizationCulture);
                }
            }
        }

        /// <summary>
        /// Generate the accessibility items that represent the visuals in this popup
        /// </summary>
        public override void BuildAccessibilityModel(List<Briteza.Access.IAccessibilityItem> model, bool grouped)
        {
            GridViewModel.BuildAccessibilityModel(model, grouped);
        }

        /// <summary>
        /// Place the layout elements within the grid.
        /// </summary>
        private void UpdateGridLayout()
        {
            // Recomputed on every layout swap; with the four accessible options plus Other, the
            // count is five.
            _dialogGridRect = CalculateGridRect(PageSetViewModel.SnapLayout.ContentAreaGridDimension, _shareActionButtons.Count);

            var isRtlLanguage = LocalizationCulture.TextInfo.IsRightToLeft;

            // For three columns, LTR puts the exit button in column 2 and the title across columns
            // 0 to 1; RTL puts exit in column 0 and the title across 1 to 2.
            ExitButtonData.GridRect = new GridRect(isRtlLanguage ? 0 : _dialogGridRect.GridSpan.ColumnSpan - 1, 0, 1, 1);
            _titleButton.GridRect = new GridRect(isRtlLanguage ? 1 : 0, 0, _dialogGridRect.GridSpan.ColumnSpan - 1, 1);
            // The options span every row below the title; the Share and Cancel row overlaps them,
            // but only one of the two sets is in the grid at a time.
            _shareOptionsViewModel.GridRect = new GridRect(0, 1, _dialogGridRect.GridSpan.ColumnSpan, _dialogGridRect.GridSpan.RowSpan - 1);

            // Null until the first selection, so it is placed only once it exists, in the
            // second-to-last row.
            if (_confirmShareTargetViewModel != null)
            {
                _confirmShareTargetViewModel.GridRect = new GridRect(0, _dialogGridRect.GridSpan.RowSpan - 2, _dialogGridRect.GridSpan.ColumnSpan, 1);
            }

            // Share sits left in LTR and right in RTL; Cancel takes the opposite corner of the
            // last row.
            _confirmShareButton.GridRect = new GridRect(isRtlLanguage ? _dialogGridRect.GridSpan.ColumnSpan - 1 : 0, _dialogGridRect.GridSpan.RowSpan - 1, 1, 1);
            _cancelButton.GridRect = new GridRect(isRtlLanguage ? 0 : _dialogGridRect.GridSpan.ColumnSpan - 1, _dialogGridRect.GridSpan.RowSpan - 1, 1, 1);

            // UpdateFrames must run first because it sets _dialogGridLayoutValues for
            // UpdateDialogRect.
            UpdateFrames();
            UpdateDialogRect();
        }

        /// <summary>
        /// Show UI elements for selecting a share target.
        /// </summary>
        private void ShowTargetSelectionLayout()
        {
            // Removes the confirmation items and puts the options list back into the grid.
            GridViewModel.RemoveGridItems(new IGridItem[] { _confirmShareTargetViewModel, _confirmShareButton, _cancelButton });
            GridViewModel.AddGridItem(_shareOptionsViewModel);

            UpdateGridLayout();
        }

        /// <summary>
        /// Show UI elements for confirming or canceling a selected share target.
        /// </summary>
        private void ShowTargetConfirmationLayout()
        {
            // Guard for a direct call with nothing selected.
            if (_selectedAction == null)
            {
                return;
            }

            // Built anew with the selected action's label and image so the preview matches the
            // latest choice.
            _confirmShareTargetViewModel = new ReadOnlyShareTargetViewModel(PageSetViewModel.PageSet, ImagePadding);
            _confirmShareTargetViewModel.ReadOnlyButtonViewModel.Label = _selectedAction.GetShareDestinationLabel(LocalizationCulture);
            _confirmShareTargetViewModel.ReadOnlyButtonViewModel.Image = _selectedAction.GetShareDestinationImage(PageSetViewModel.PageSet);

            GridViewModel.RemoveGridItem(_shareOptionsViewModel);
            GridViewModel.AddGridItems(new IGridItem[] { _confirmShareTargetViewModel, _confirmShareButton, _cancelButton });

            UpdateGridLayout();
        }

        private void UpdateFrames()
        {
            // Nothing can be laid out until the binding delivers content-area layout values.
            if (_gridLayoutValues == null)
            {
                return;
            }

            // Derives cell sizes for the dialog's grid from the content-area values, its dimension
            // and the dialog's grid position.
            _dialogGridLayoutValues = GridLayoutHelper.GetDialogGridLayoutValues(_gridLayoutValues, PageSetViewModel.SnapLayout.ContentAreaGridDimension, _dialogGridRect.GridPosition);

            GridViewModel.UpdateFrames(_dialogGridLayoutValues);
            // Null-conditional because the confirmation preview may not exist yet.
            _confirmShareTargetViewModel?.UpdateFrames(_dialogGridLayoutValues);
            _confirmShareButton?.UpdateFrame(_dialogGridLayoutValues);
            _cancelButton?.UpdateFrame(_dialogGridLayoutValues);

            // Buttons placed directly in the grid plus those the scrolling page has laid out.
            var gridItems = GridViewModel.GridItems.OfType<GridAlignedButtonViewModel>();

            if (_shareOptionsViewModel.LaidOutGridItems != null)
            {
                gridItems = gridItems.Concat(_shareOptionsViewModel.LaidOutGridItems.OfType<GridAlignedButtonViewModel>());
            }

            foreach (var gridItem in gridItems)
            {
                // The title keeps the zero highlight scale set in InitializeGridItems.
                if (gridItem == _titleButton)
                {
                    continue;
                }

                // Every other button gets a highlight scale from a 0.1 factor and its span, and
                // symbol spacing of a tenth of the margin.
                _dialogGridLayoutValues.ComputeHighlightScaleValues(0.1f, gridItem.GridRect.GridSpan, out var xHighlightScale, out var yHighlightScale);
                gridItem.XHighlightScale = xHighlightScale;
                gridItem.YHighlightScale = yHighlightScale;
                gridItem.SmartSymSpacing = _dialogGridLayoutValues.Margin * 0.1f;
            }
        }

        private void UpdateDialogRect()
        {
            // Converts the dialog's grid rectangle to absolute coordinates, then pads it by
            // DialogPadding given the window rect, yielding the dialog frame and the grid frame
            // relative to it.
            var dialogRect = GridLayoutHelper.GetAbsoluteDialogRect(PageSetViewModel.SnapLayout.ContentAreaLayoutValues, PageSetViewModel.SnapLayout.ContentAreaRect, _dialogGridLayoutValues, _dialogGridRect);
            GridLayoutHelper.InflateGridAlignedDialogRect(dialogRect, DialogPadding, PageSetViewModel.SnapLayout.WindowRect, out var dialogFrame, out var gridFrame);
            DialogFrame = dialogFrame;
            GridFrameRelativeToDialog = gridFrame;
        }

        /// <summary>
        /// Close this dialog and share the message window text with the given action.
        /// </summary>
        private void ShareAndClose(IShareMessageWindowAction action)
        {
            // The dialog closes first; the share task is started but not awaited.
            Close(ModalResult.Ok);
            action.ShareMessageWindowSelectedTextAsync(PageSetViewModel.PageSet).FireAndForget(_logger);
        }

        /// <summary>
        /// Display a platform-specific native share dialog.
        /// </summary>
        private void ShowNativeShareDialog()
        {
            // The text is passed both as plain text and converted to HTML.
            var effectiveMessageWindowText = PageSetViewModel.PageSet.MessageWindow.GetEffectiveTextContents();
            var htmlText = AttributedTextConverter.ToHtml(effectiveMessageWindowText);
            NativeShareDialogViewModel = new NativeShareDialogViewModel("ShareMessageWindowTitle", "ShareMessageWindowDescription2", effectiveMessageWindowText.Text, htmlText, null, result =>
            {
                // Clearing the property ends the native dialog; this dialog closes only on Ok, so
                // a cancelled native share returns here.
                NativeShareDialogViewModel = null;
                if (result == ModalResult.Ok)
                {
                    Close(ModalResult.Ok);
                }
            });
        }

        private void InitializeGridItems()
        {
            // Items are added in this order: exit, title, options list; the Share and Cancel
            // buttons are created here but enter the grid only in the confirmation layout.
            GridViewModel.AddGridItem(ExitButtonData);

            var isRtlLanguage = LocalizationCulture.TextInfo.IsRightToLeft;

            // The title's command does nothing; it can execute only when the user's audio feedback
            // setting is on, and zero highlight scales keep it from highlighting.
            _titleButton = new GridAlignedButtonViewModel
            {
                PageSet = PageSetViewModel.PageSet,
                SmartSymLayout = SmartSymLayout.TextBottomImageTop,
                GrammarIsRightToLeft = isRtlLanguage,
                SingleTappedCommand = new BritezaCommand(() => { }, () => PageSet?.User?.Settings.GetUseAudioFeedback() ?? false),
                XHighlightScale = 0,
                YHighlightScale = 0
            };

            GridViewModel.AddGridItem(_titleButton);

            // Populate the accessibility share page with the items we support.
            foreach (var shareAction in GetAccessibleShareOptions())
            {
                // Disabled when there is no text; tapping sets SelectedAction, which switches to
                // the confirmation layout.
                var gridItem = new GridAlignedButtonViewModel
                {
                    Label = shareAction.GetShareDestinationLabel(LocalizationCulture),
                    Image = shareAction.GetShareDestinationImage(PageSetViewModel.PageSet),
                    AudioCueLanguage = LocalizationCulture.Name,
                    SingleTappedCommand = new BritezaCommand(() => SelectedAction = shareAction, () => HasTextToShare),
                    BackgroundColor = BritezaColors.Frost,
                    LabelColor = BritezaColors.Space,
                    PageSet = PageSetViewModel.PageSet,
                    Disabled = !HasTextToShare,
                    ImagePadding = ImagePadding,
                    GrammarIsRightToLeft = isRtlLanguage,
                    WillChangeScreen = HasTextToShare
                };

                _shareActionButtons.Add(new Tuple<IShareMessageWindowAction, IGridItem>(shareAction, gridItem));
            }

            // Add a button for native share targets.
            _otherButton = new ShareOtherButtonViewModel
            {
                SingleTappedCommand = new BritezaCommand(ShowNativeShareDialog, () => HasTextToShare)
            };

            // Added last, so Other follows the four accessible options.
            _shareActionButtons.Add(new Tuple<IShareMessageWindowAction, IGridItem>(_shareOtherAction, _otherButton));

            IGridItemLayoutSynthesizer gridItemLayoutSynthesizer;
            // The synthesizer matches reading direction and scrolls the options list through
            // ScrollUp and ScrollDown.
            if (isRtlLanguage)
            {
                gridItemLayoutSynthesizer = new RightToLeftGridItemLayoutSynthesizer(PageSetViewModel.PageSet, ScrollUp, ScrollDown);
            }
            else
            {
                gridItemLayoutSynthesizer = new LeftToRightGridItemLayoutSynthesizer(PageSetViewModel.PageSet, ScrollUp, ScrollDown);
            }

            _shareOptionsViewModel = new ScrollableGridPageViewModel(_shareActionButtons.Select(b => b.Item2), gridItemLayoutSynthesizer, AccessMethodHelper.GetActiveNavigationType(PageSet), PageSetViewModel.NotifyPageUiStateChanged);

            GridViewModel.AddGridItem(_shareOptionsViewModel);

            // Can execute only while an action is selected, and shares with that action.
            _confirmShareButton = new GridAlignedButtonViewModel
            {
                Label = Localizer.Instance.Localize("Share", LocalizationCulture),
                Image = _resourceService.GetImage("checkmark_white.emf"),
                AudioCueLanguage = LocalizationCulture.Name,
                SingleTappedCommand = new BritezaCommand(() => ShareAndClose(SelectedAction), () => SelectedAction != null),
                BackgroundColor = BritezaColors.GreenAccept,
                LabelColor = BritezaColors.White,
                PageSet = PageSetViewModel.PageSet,
                ImagePadding = ImagePadding,
                GrammarIsRightToLeft = isRtlLanguage,
                WillChangeScreen = true
            };

            // Clears the selection, which returns to the selection layout.
            _cancelButton = new GridAlignedButtonViewModel
            {
                Label = Localizer.Instance.Localize("GenericCancel", LocalizationCulture),
                Image = _resourceService.GetImage("cancel_white.emf"),
                AudioCueLanguage = LocalizationCulture.Name,
                SingleTappedCommand = new BritezaCommand(() => SelectedAction = null),
                BackgroundColor = BritezaColors.RedCancel,
                LabelColor = BritezaColors.White,
                PageSet = PageSetViewModel.PageSet,
                ImagePadding = ImagePadding,
                GrammarIsRightToLeft = isRtlLanguage,
                WillChangeScreen = true
            };
        }

        private void ScrollUp()
        {
            // Scrolls only when the options list allows it.
            if (_shareOptionsViewModel.ScrollUpCommand.CanExecute())
            {
                _shareOptionsViewModel.ScrollUpCommand.Execute();
            }
        }

        private void ScrollDown()
        {
            // Same guard as ScrollUp, for the other direction.
            if (_shareOptionsViewModel.ScrollDownCommand.CanExecute())
            {
                _shareOptionsViewModel.ScrollDownCommand.Execute();
            }
        }

        /// <summary>
        /// Calculates the layout of dialog
        /// </summary>
        /// <param name="gridPageDimension">The dimension of the grid.</param>
        /// <param name="shareActionsCount">The number of share options.</param>
        /// <returns>The grid position of the dialog as rows and columns.</returns>
        private static GridRect CalculateGridRect(GridDimension gridPageDimension, int shareActionsCount)
        {
            // Grows a square-stepped dialog from 3×3, one row and one column at a time, until the
            // items fit in one fewer row and column than the dialog, or either dimension reaches
            // the page's. With five items on a 6-row, 8-column page: 3×3 leaves 2×2=4, too few;
            // 4×4 leaves 3×3=9, which fits. It is then centred with integer division: x=(8−4)/2=2,
            // y=(6−4)/2=1, giving GridRect(2, 1, 4, 4).
            var totalRows = gridPageDimension.Rows;
            var totalColumns = gridPageDimension.Columns;
            var rows = 3;
            var columns = 3;

            // Calculate the number of rows and columns for the new grid
            while (!WillFit(shareActionsCount, rows - 1, columns - 1) && rows < totalRows && columns < totalColumns)
            {
                columns = columns + 1;
                rows = rows + 1;

                if (WillFit(shareActionsCount, rows - 1, columns - 1))
                {
                    break;
                }
            }

            // Compute the Share dialog grid coordinate using the total number of rows and columns for the new grid
            var x = Math.Max((gridPageDimension.Columns - columns) / 2, 0);
            var y = Math.Max((gridPageDimension.Rows - rows) / 2, 0);

            return new GridRect(x, y, columns, rows);
        }

        /// <summary>
        /// True when the item count is no more than the cells available.
        /// </summary>
        private static bool WillFit(int numItems, int rows, int columns)
        {
            return numItems <= rows * columns;
        }

        /// <summary>
        /// The four supported options, in fixed order, created fresh on each enumeration.
        /// </summary>
        private static IEnumerable<IShareMessageWindowAction> GetAccessibleShareOptions()
        {
            yield return new AccessItSendMessageWindowText();
            yield return new CopyMessageWindowToButton();
            yield return new CopyMessageWindowToClipboard();
            yield return new SendGoogleAssistantCommand();
        }

        /// <summary>
        /// Placeholder action for the Other button, which uses its own native share flow instead.
        /// </summary>
        private class ShareOtherAction : IShareMessageWindowAction
        {
            public IBritezaImage GetShareDestinationImage(IPageSet pageSet)
            {
                return null;
            }

            public string GetShareDestinationLabel(System.Globalization.CultureInfo localizationCulture)
            {
                return Localizer.Instance.Localize("ShareOther", localizationCulture);
            }

            public System.Threading.Tasks.Task ShareMessageWindowSelectedTextAsync(IPageSet pageSet)
            {
                return System.Threading.Tasks.Task.CompletedTask;
            }
        }
    }
}
