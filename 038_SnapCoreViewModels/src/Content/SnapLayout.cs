using System;

using Snap.Core.Common;
using Snap.Core.ViewModels.Common;

using MvvmCross.ViewModels;

using Briteza;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Content {
    /// <summary>
    /// <see cref="SnapLayout"/> helps to abstract the details of the layout.
    /// Using <see cref="SnapLayout"/> the client supplies the <see cref="WindowRect"/>
    /// the <see cref="ContentAreaGridDimension"/> these values are used to create instance .
    /// The properties of <see cref="SnapLayout"/> then can be used to layout various components
    /// like message bar, topbar, toolbar etc.
    /// all the getter properties are read-only.
    /// </summary>
    /// <remarks>
    /// The relative position and size of tool, page, message bars depends on the location of the
    /// toolbar. the basic structure can be seen below.
    /// DIM means dimension
    /// BarHeight = <see cref="ToolBarLayoutValues.NominalSize.Height"/>
    /// BarWidth = <see cref="ToolBarLayoutValues.NominalSize.Width"/>
    /// POSX = <see cref="ToolBarLayoutValues.Offset.X"/>
    /// POSY = <see cref="ToolBarLayoutValues.Offset.Y"/>
    /// M = <see cref="SnapLayout.Margin"/>
    ///
    /// A : toolbar located at bottom, messagebar is present
    ///
    /// |----|-----------------|----|
    /// |    |                 |    |
    /// |    |-----------------|----|
    /// |    |                 |    |
    /// |    |                 |    |
    /// |    |                 |    |
    /// |    |                 |    |
    /// |    |                 |    |
    /// |    |-----------------|    |
    /// |    |                 |    |
    /// |    |-----------------|    |
    /// |    |       TOOL      |    |
    /// |    |-----------------|----|
    ///
    /// B === toolbar at bottom, message bar not present
    ///
    /// |----|-----------------|----|
    /// |    |                 |    |
    /// |    |                 |    |
    /// |    |                 |    |
    /// |    |                 |    |
    /// |    |                 |    |
    /// |    |                 |    |
    /// |    |                 |    |
    /// |    |                 |    |
    /// |    |                 |    |
    /// |    |-----------------|    |
    /// |    |       TOOL      |    |
    /// |    |-----------------|----|
    /// </remarks>
    public class SnapLayout : MvxNotifyPropertyChanged, ISnapLayout
    {
        /// <summary>
        /// This is a fixed band at the window top. The content area always starts below it.
        /// </summary>
        public static readonly int TOPBAR_HEIGHT = 50;
        public static readonly float EDITOR_TOPBAR_HEIGHT = 50;
        /// <summary>
        /// The outer margin is Margin times this factor, so half a margin.
        /// </summary>
        public static readonly float OUTER_MARGIN_FACTOR = 0.5f;
        /// <summary>
        /// This is the share of the content height given to an expanded editor when EditorHeight is
        /// null.
        /// </summary>
        private static float EDITOR_HEIGHT_FACTOR = 0.51f;
        private BritezaRect _windowRect;
        private GridDimension _gridPageGridDimension;
        private GridDimension? _toolbarGridDimension;
        private GridDimension _pageSetGridDimension;
	    private ToolbarLocation _toolBarLocation;
	    private bool _messageBarVisible;
        private EditorVisibilityState _editorVisibilityState;
        private float _marginFactor;
        private float? _editorHeight;
        private float _bottomAttachedKeyboardHeight;
        private float margin;
        private BritezaRect topBarRect;
        private BritezaRect toolBarRect;
        private IGridLayoutValues toolBarLayoutValues;
        private BritezaRect messageBarRect;
        private IGridLayoutValues messageBarLayoutValues;
        private BritezaRect pagesViewRect;
        private IGridLayoutValues gridPageLayoutValues;
        private IGridLayoutValues contentAreaLayoutValues;
        private BritezaRect contentAreaRect;
        private BritezaRect editorRect;
        private BritezaRect rightEditorBarRect;
        private BritezaRect pageSetRect;

        public SnapLayout()
        {
            // All layout values are non-null before the first Update, so bindings can read them
            // straight away.
            ToolBarLayoutValues = new GridLayoutValues();
            MessageBarLayoutValues = new GridLayoutValues();
            GridPageLayoutValues = new GridLayoutValues();
            ContentAreaLayoutValues = new GridLayoutValues();
        }

        /// <Summary>
        /// This is the available rectangle for drawing all kind of snap ui elements
        /// e.g pages, content areas and bars.  the actual window size
        /// </Summary>

        public BritezaRect WindowRect {
            get => _windowRect;
            set {
                // The equality guards keep repeat assignments from raising notifications and
                // recomputing the whole layout. Every accepted change reruns Update in full.
                if (_windowRect.Equals(value)) return;
                _windowRect = value;
                RaisePropertyChanged(() => WindowRect);
                Update();
            }
        }

        /// <summary>
        /// A value above 0 sets the height of an expanded editor and lifts the editor's bottom edge
        /// by this amount.
        /// </summary>
        public float BottomAttachedKeyboardHeight {
            get => _bottomAttachedKeyboardHeight;
            set {
                if (_bottomAttachedKeyboardHeight == value) return;
                _bottomAttachedKeyboardHeight = value;
                RaisePropertyChanged(() => BottomAttachedKeyboardHeight);
                Update();
            }
        }
        /// <Summary>
        /// determines how the pages are organised inside the content area
        /// that actually contains the pages e.g if gridPageDimension is 3x3
        /// the content area grid dimension will be 3x2 (messagevbar visible ) or
        /// 3x3 when the message bar is not visible.
        /// </Summary>
        public GridDimension GridPageGridDimension {
            get => _gridPageGridDimension;
            set {
                if (_gridPageGridDimension.Equals(value)) return;
                _gridPageGridDimension = value;
                RaisePropertyChanged(() => GridPageGridDimension);
                Update();
            }
        }

        /// <Summary>
        /// The grid dimension we use to layout the page(s) housed in the gridcontent
        /// </Summary>
        public GridDimension PageSetGridDimension {
            get => _pageSetGridDimension;
            set {
                if (_pageSetGridDimension.Equals(value)) return;
                _pageSetGridDimension = value;
                RaisePropertyChanged(() => ContentAreaGridDimension);
                RaisePropertyChanged(() => PageSetGridDimension);
                Update();
            }
        }

        /// <Summary>
        /// When passed, this defines how the toolbar buttons are laid out
        /// when not supplied <see cref="PageSetGridDimension"/> is used to
        /// generate the approprite value when calling <see cref="SnapLayout.Update"/>
        /// </Summary>
        public GridDimension? ToolBarGridDimension {
            // A nullable comparison, so changing between null and a value also triggers Update.
            get => _toolbarGridDimension;
            set {
                if (_toolbarGridDimension.Equals(value)) return;
                _toolbarGridDimension = value;
                RaisePropertyChanged(() => ToolBarGridDimension);
                Update();
            }
        }

        /// <Summary>
        /// the layout of the snap controls e.g messagebar, toolbar, and
        /// outputs is affected by the location of the toolbar
        /// </Summary>
        /// <seealso cref="ToolbarLocation"/>
        /// <seealso cref="MessageBarVisible"/>
        /// <seealso cref="EditorVisibilityState"/>
        public ToolbarLocation ToolbarLocation {
            get => _toolBarLocation;
            set {
                if (_toolBarLocation == value) return;
                _toolBarLocation = value;
                RaisePropertyChanged(() => ContentAreaGridDimension);
                RaisePropertyChanged(() => ToolbarLocation);
                Update();
            }
        }

        /// <Summary>
        /// the layout of the snap controls e.g messagebar, toolbar, and
        /// outputs is affected by the location of the toolbar
        /// </Summary>
        /// <seealso cref="ToolbarLocation"/>
        /// <seealso cref="MessageBarVisible"/>
        /// <seealso cref="EditorVisibilityState"/>
        public bool MessageBarVisible  {
            get => _messageBarVisible;
            set {
                if (_messageBarVisible == value) return;
                _messageBarVisible = value;
                RaisePropertyChanged(() => ContentAreaGridDimension);
                RaisePropertyChanged(() => MessageBarVisible);
                Update();
            }
        }

        /// <Summary>
        /// The editor state determines how the editor floats around
        /// </Summary>
        public EditorVisibilityState EditorVisibilityState {
            get => _editorVisibilityState;
            set {
                if (_editorVisibilityState == value) return;
                _editorVisibilityState = value;
                RaisePropertyChanged(() => EditorVisibilityState);
                Update();
            }
        }

        /// <summary>
        /// <see cref="Margin"/> is divided buy this factor to it gain share of the outer and margin
        /// </summary>
        public float MarginFactor {
            get => _marginFactor;
            set {
                if (_marginFactor == value) return;
                _marginFactor = value;
                RaisePropertyChanged(() => MarginFactor);
                Update();
            }
        }

        /// <summary>
        /// Null means the height is derived from EDITOR_HEIGHT_FACTOR. A value is still clamped
        /// unless a keyboard is attached.
        /// </summary>
        public float? EditorHeight {
            get => _editorHeight;
            set {
                if (_editorHeight == value) { return; }
                _editorHeight = value;
                RaisePropertyChanged(() => EditorHeight);
                Update();
            }
        }
        #region getterprops
        public float Margin {
            get => margin;
            private set {
                if (margin == value) return;
                margin = value;
                RaisePropertyChanged(() => Margin);
            }
        }

        public BritezaRect TopBarRect {
            get => topBarRect;
            private set {
                if (topBarRect.Equals(value)) { return; }
                topBarRect = value;
                RaisePropertyChanged(() => TopBarRect);
            }
        }
        /// <Summary>
        /// the actual rect where the toolbar resides
        /// </Summary>
        public BritezaRect ToolBarRect {
            get => toolBarRect;
            private set {
                if (toolBarRect.Equals(value)) { return; }
                toolBarRect = value;
                RaisePropertyChanged(() => ToolBarRect);
            }
        }

        public IGridLayoutValues ToolBarLayoutValues {
            get => toolBarLayoutValues;
            private set {
                if (Equals(toolBarLayoutValues, value)) { return; }
                toolBarLayoutValues = value;
                RaisePropertyChanged(() => ToolBarLayoutValues);
            }
        }

        /// <Summary>
        /// this is the suggested rectangle where the messagebar
        /// can be drawn
        /// </Summary>
        public BritezaRect MessageBarRect {
            get => messageBarRect;
            private set {
                if (messageBarRect.Equals(value)) return;
                messageBarRect = value;
                RaisePropertyChanged(() => MessageBarRect);
            }
        }

        public IGridLayoutValues MessageBarLayoutValues {
            get => messageBarLayoutValues;
            private set {
                if (Equals(messageBarLayoutValues, value)) return;
                messageBarLayoutValues = value;
                RaisePropertyChanged(() => MessageBarLayoutValues);
            }
        }

        /// <Summary>
        /// this is the space in the content area that can be used
        /// to draw the entire contents of the GridPages.
        /// Note: <see cref="GridPageLayoutValues"/> is the layout data
        /// actually needed to draw the pages.
        /// </Summary>
        public BritezaRect PagesViewRect {
            get => pagesViewRect;
            private set {
                if (pagesViewRect.Equals(value)) { return; }
                pagesViewRect = value;
                RaisePropertyChanged(() => PagesViewRect);
            }
        }

        public IGridLayoutValues GridPageLayoutValues {
            get => gridPageLayoutValues;
            private set {
                if (Equals(gridPageLayoutValues, value)) {return;}
                gridPageLayoutValues = value;
                RaisePropertyChanged(() => GridPageLayoutValues);
            }
        }

        /// <Summary>
        /// This is the actual grid dimension of the content area.  this is different from
        /// the PageSetGridDimension because certain ui elements may occupy a space
        /// in the content area this geometric entity is responsible for
        /// e.g if the message bar is visible, one less row is available to draw the
        /// pages.  and if the toolbar is visible, there is one less column available to
        /// draw the pages.
        /// </summary>
        public GridDimension ContentAreaGridDimension {
            get {
                // One extra column is added for the toolbar and one extra row for the message bar.
                // Example: a 3x3 page set with both shown gives 4x4. This value is computed, so
                // setters that change its inputs raise its notification themselves.
                int columns = _toolBarLocation == ToolbarLocation.Off
                    ? _pageSetGridDimension.Columns
                    : _pageSetGridDimension.Columns + 1;
                int rows = _messageBarVisible
                    ? _pageSetGridDimension.Rows + 1
                    : _pageSetGridDimension.Rows;
                return new GridDimension(columns, rows);
            }
        }

        public IGridLayoutValues ContentAreaLayoutValues {
            get => contentAreaLayoutValues;
            private set {
                if (Equals(contentAreaLayoutValues, value)) { return; }
                contentAreaLayoutValues = value;
                RaisePropertyChanged(() => ContentAreaLayoutValues);
            }
        }

        public BritezaRect ContentAreaRect {
            get => contentAreaRect;
            private set {
                if (contentAreaRect.Equals(value)) { return; }
                contentAreaRect = value;
                RaisePropertyChanged(() => ContentAreaRect);
            }
        }

        /// <Summary>
        /// The rectangle where the editor window can be drawn
        /// </Summary>
        public BritezaRect EditorRect {
            get => editorRect;
            private set {
                if (editorRect.Equals(value)) { return; }
                editorRect = value;
                RaisePropertyChanged(() => EditorRect);
            }
        }

        public BritezaRect RightEditorBarRect {
            get => rightEditorBarRect;
            private set {
                if (rightEditorBarRect.Equals(value)) { return; }
                rightEditorBarRect = value;
                RaisePropertyChanged(() => RightEditorBarRect);
            }
        }

        public BritezaRect PageSetRect {
            get => pageSetRect;
            private set {
                if (pageSetRect.Equals(value)) { return; }
                pageSetRect = value;
                RaisePropertyChanged(() => PageSetRect);
            }
        }
        #endregion

        /// <Summary>
        /// Calculates pages, toolbar, editor and contentarea rects given the
        /// window rect, dimensions of the grid used to layout
        /// the page, if the toolbar is present and if the message bar
        /// is present.
        /// </summary>
        public void Update() {
            // A window under 0.1 in either direction is skipped. Every derived rect and layout
            // value then keeps its previous value and raises no notification.
            if (_windowRect.Width < 0.1f
             || _windowRect.Height < 0.1f) {
                return;
            }
            // The top bar goes first because GetContentAreaRect reads TopBarRect.Bottom and
            // TopBarRect.Height.
            UpdateTopBarRect();
            // The editor top bar height is used for the strip reserved at the right and at the
            // bottom.
            float editorBarHeight = _editorVisibilityState == EditorVisibilityState.Hidden
                ? 0
                // This assumes that the editor TopBar is the same height as the primary TopBar
                : EDITOR_TOPBAR_HEIGHT;
            ContentAreaRect = GetContentAreaRect(editorBarHeight);
            // Margin must be set before the content layout values and every bar, since they all
            // read Margin.
            UpdateMargin(ContentAreaRect);

            ContentAreaLayoutValues = GridLayoutHelper.GetGridLayoutValues(ContentAreaRect.Size,
                ContentAreaGridDimension.Rows, ContentAreaGridDimension.Columns,
                MarginFactor, OUTER_MARGIN_FACTOR);
            // The order matters. The editor must come before the toolbar and grid page because
            // both read EditorRect.Top. The message bar must precede the toolbar, and the toolbar
            // must precede the grid page. PageSetRect unions the finished rects, so it runs last.
            UpdateEditorRect(ContentAreaRect, editorBarHeight);
            UpdateMessageBar(ContentAreaRect, editorBarHeight);
            UpdateToolBar(ContentAreaRect, MessageBarRect);
            UpdateGridPage(ContentAreaRect, ToolBarRect);

            UpdatePageSetRect();
        }

        private void UpdateTopBarRect() {
            TopBarRect = new BritezaRect(_windowRect.Left, _windowRect.Top, _windowRect.Width, TOPBAR_HEIGHT);
        }

        private BritezaRect GetContentAreaRect(float editorBarHeight) {
            // The editor bar height is reserved both below and to the right of the content.
            // Example: a 1024x768 window with the editor shown gives content 974 wide and
            // 768-50-50 = 668 high, starting at y = 50.
            return new BritezaRect(_windowRect.Left, TopBarRect.Bottom,
                _windowRect.Width - editorBarHeight, _windowRect.Height - TopBarRect.Height - editorBarHeight);
        }

        private void UpdatePageSetRect() {
            // A rect that reports IsEmpty is skipped, so a hidden message bar or toolbar cannot
            // stretch the union.
            BritezaRect SafeUnion(BritezaRect source, BritezaRect union) {
                if (union.IsEmpty) {
                    return source;
                }
                if (source.IsEmpty) {
                    return union;
                }
                float left = Math.Min(source.Left, union.Left);
                float top = Math.Min(source.Top, union.Top);
                float right = Math.Max(source.Right, union.Right);
                float bottom = Math.Max(source.Bottom, union.Bottom);

                return new BritezaRect(left, top,
                    right - left,
                    bottom - top);
            }
            BritezaRect pageSetRect = new BritezaRect(0, TopBarRect.Bottom, 0, 0);
            pageSetRect = SafeUnion(pageSetRect, MessageBarRect);
            pageSetRect = SafeUnion(pageSetRect, ToolBarRect);
            pageSetRect = SafeUnion(pageSetRect, PagesViewRect);
            PageSetRect = pageSetRect;
        }

        private void UpdateMargin(BritezaRect contentRect) {
            // Margin is determined by
            // 1. Size (height) of the editor + topbar when editor is locked.
            // 2. If toolbar or information bar is present.
            // Margin cannot be calculated without having gridpage dimensions.
            int cols, rows;
            // When neither bar is shown, the margin comes from the grid page dimension instead of
            // the content-area dimension.
            if (_toolBarLocation != ToolbarLocation.Off || _messageBarVisible) {
                GridDimension dim = ContentAreaGridDimension;
                cols = dim.Columns;
                rows = dim.Rows;
            } else {
                cols = _gridPageGridDimension.Columns;
                rows = _gridPageGridDimension.Rows;
            }

            Margin = GridLayoutHelper.CalculateMargin(
                contentRect.Size,
                rows, cols,
                MarginFactor, OUTER_MARGIN_FACTOR);
        }

        private void UpdateEditorRect(BritezaRect contentRect, float editorTopBarHeight) {
            // Editor bar height and editor height
            float editorLocalHeight;
            if (_editorVisibilityState == EditorVisibilityState.Expanded) {
                if (_bottomAttachedKeyboardHeight > 0) {
                    // With a bottom-attached keyboard, the editor fills from the top bar down to
                    // the keyboard and the clamp below is not applied.
                    editorLocalHeight = _windowRect.Height - _bottomAttachedKeyboardHeight - TopBarRect.Height;
                } else {
                    // With no explicit EditorHeight, the editor takes 51% of the content height,
                    // then is clamped to [bar height, content height + bar height]. Example:
                    // content height 668 gives 340.68.
                    editorLocalHeight = _editorHeight ?? EDITOR_HEIGHT_FACTOR * contentRect.Height;

                    if (editorLocalHeight > contentRect.Height + editorTopBarHeight) {
                        editorLocalHeight = contentRect.Height + editorTopBarHeight;
                    } else if (editorLocalHeight < editorTopBarHeight) {
                        editorLocalHeight = editorTopBarHeight;
                    }
                }
            } else {
                // When not expanded, only the editor's top bar shows. It is 0 high when the editor
                // state is None.
                editorLocalHeight = editorTopBarHeight;
            }

            // Adding the bar height back and subtracting the keyboard puts the editor's bottom
            // edge at window bottom minus keyboard height, whatever its height. Example: window
            // 0..768 with editor bar 50 gives content bottom 718. An editor height of 340.68 then
            // gets its top at 427.32 and its bottom at 768.
            EditorRect = new BritezaRect(contentRect.Left, contentRect.Bottom - editorLocalHeight + editorTopBarHeight - _bottomAttachedKeyboardHeight,
                _windowRect.Width - editorTopBarHeight, editorLocalHeight);
        }

        private void UpdateGridPage(BritezaRect contentRect, BritezaRect toolbarRect) {
            // Size of GridPage possible in view
            // Calculate parameters needed to draw grid page.
            // We need to consider the outer margin.

            float sizingFactor = OUTER_MARGIN_FACTOR;

            float gridMargin = Margin;

            int gridPageCols = _gridPageGridDimension.Columns;
            int gridPageRows = _gridPageGridDimension.Rows;

            // We calculate these two values and use the larger one as the margin between pages.
            float gridMarginA = (contentRect.Width
                - ((_toolBarLocation != ToolbarLocation.Off) ? ToolBarRect.Width : 0)
                - (2 * sizingFactor * gridMargin))
                / (gridPageCols + (MarginFactor * gridPageCols) - 1);
            float gridMarginB = (contentRect.Height
                - (_messageBarVisible ? MessageBarRect.Height : 0)
                - (2 * sizingFactor * gridMargin))
                / (gridPageRows + (MarginFactor * gridPageRows) - 1);

            float pageMargin = Math.Max(gridMarginA, gridMarginB);

            // outerMargin
            float outerMargin = gridMargin * sizingFactor;

            // Calculate the nominal size
            float gridPageWidthF = (contentRect.Width - toolbarRect.Width - outerMargin * 2
                - (pageMargin * (gridPageCols - 1))) / gridPageCols;
            float gridPageHeightF = (contentRect.Height - MessageBarRect.Height - outerMargin * 2
                - (pageMargin * (gridPageRows - 1))) / gridPageRows;
            // Sizes that come out negative in a small window are clamped to 0.
            BritezaSize sizeGridPage = new BritezaSize(gridPageWidthF > 0 ? gridPageWidthF : 0, gridPageHeightF > 0 ? gridPageHeightF : 0);

            // Calculate the origin
            float x0 = _toolBarLocation != ToolbarLocation.Off ? gridMargin * 0.5f : outerMargin;
            float y0 = _messageBarVisible ? gridMargin * 0.5f : outerMargin;
            BritezaPoint origin = new BritezaPoint(x0, y0);

            // 5. Calculate where all the grid page controls are supposed to be drawn.
            GridLayoutValues gridPageLayoutValues = new GridLayoutValues {
                Offset = origin,
                Margin = pageMargin,
                NominalSize = sizeGridPage,
                FinalMargin = new BritezaSize(outerMargin, outerMargin),
                GridDimension = new GridDimension(gridPageCols, gridPageRows)
            };
            GridPageLayoutValues = gridPageLayoutValues;

            float editorLeft;
            if (_toolBarLocation == ToolbarLocation.Left) {
                // The pages run from the message bar bottom to the editor top, or are 0 high when
                // the editor covers them. Here they start at the toolbar's right edge.
                PagesViewRect = new BritezaRect(toolbarRect.Right, MessageBarRect.Bottom,
                    contentRect.Width - toolbarRect.Width,
                    EditorRect.Top < MessageBarRect.Bottom
                        ? 0
                        : EditorRect.Top - contentRect.Top - MessageBarRect.Height);
                editorLeft = PagesViewRect.Right;
            } else if (_toolBarLocation == ToolbarLocation.Right) {
                float newHeight = EditorRect.Top < MessageBarRect.Bottom
                    ? 0
                    : EditorRect.Top - contentRect.Top - MessageBarRect.Height;
                // For this location the pages start at the content left and the toolbar sits to
                // their right.
                PagesViewRect = new BritezaRect(contentRect.Left, MessageBarRect.Bottom,
                    contentRect.Width - toolbarRect.Width, newHeight);
                editorLeft = toolbarRect.Right;
            } else {
                PagesViewRect = new BritezaRect(contentRect.Left, MessageBarRect.Bottom,
                    contentRect.Width,
                    EditorRect.Top < MessageBarRect.Bottom
                        ? 0
                        : EditorRect.Top - contentRect.Top - MessageBarRect.Height);
                editorLeft = PagesViewRect.Right;
            }

            // The editor bar spans from editorLeft to the window's right edge. Its height is the
            // sum of the message bar, pages and editor heights.
            RightEditorBarRect = new BritezaRect(editorLeft, contentRect.Top,
                _windowRect.Width - editorLeft,
                MessageBarRect.Height + PagesViewRect.Height + EditorRect.Height);
        }

        private void UpdateToolBar(BritezaRect contentRect, BritezaRect messageBarRect) {
            float outerMargin = Margin * OUTER_MARGIN_FACTOR;
            float barHeight = messageBarRect.Height;

            // Length along the alternative axis, used to calculate in some cases
            int alternativeAxisLength = ContentAreaGridDimension.Columns;

            int numberOfBarRows;
            int numberOfBarCols;
            float marginFinal;
            float barHeightF;

            // Without a toolbar grid dimension the toolbar is one column of the content grid, with
            // rows matching the page set rows.
            if (_toolbarGridDimension == null) {
                int contentRows = _messageBarVisible
                    ? _pageSetGridDimension.Rows + 1
                    : _pageSetGridDimension.Rows;
                marginFinal = Margin;
                barHeightF = (contentRect.Height - outerMargin * 2 - Margin *
                               (contentRows - 1)) / contentRows;
                numberOfBarRows = _messageBarVisible
                    ? contentRows - 1
                    : contentRows;
                numberOfBarCols = 1;
            } else {
                numberOfBarRows = _toolbarGridDimension.Value.Rows;
                numberOfBarCols = _toolbarGridDimension.Value.Columns;
                float heightAdjustment = contentRect.Height - barHeight;
                // An explicit toolbar dimension gets its own margin, worked out over the content
                // height minus the message bar. Its columns are counted along the full
                // content-area width.
                marginFinal = GridLayoutHelper.CalculateMargin(
                    new BritezaSize(
                        contentRect.Width,
                        heightAdjustment), // height adjustment
                    numberOfBarRows,
                    alternativeAxisLength,
                    MarginFactor, OUTER_MARGIN_FACTOR);
                // Half a margin is taken at the top, next to the message bar, and a full outer
                // margin at the bottom.
                barHeightF = (heightAdjustment - 0.5f * marginFinal - outerMargin
                               - marginFinal * (numberOfBarRows - 1)) / numberOfBarRows;
            }

            // The toolbar cell width is derived over the content-area columns, so a toolbar column
            // matches the width of one grid column.
            float barWidthF = (contentRect.Width - outerMargin * 2
                - (marginFinal * (alternativeAxisLength - 1))) / alternativeAxisLength;

            BritezaSize nominalSize = new BritezaSize(barWidthF > 0 ? barWidthF : 0, barHeightF > 0 ? barHeightF : 0);

            // The toolbar fills the space between the message bar and the editor top. This is 0
            // when the editor reaches over the message bar.
            float topBarOffsetY = EditorRect.Top - contentRect.Top - barHeight;
            if (topBarOffsetY < 0) {
                topBarOffsetY = 0;
            }
            GridLayoutValues toolBarLayoutValues = new GridLayoutValues();
            toolBarLayoutValues.GridDimension = new GridDimension(numberOfBarCols, numberOfBarRows);
            if (_toolBarLocation == ToolbarLocation.Left) {
                // The width is outer margin + cells + inner gaps + half a margin. Example: one
                // 232-wide column with marginFinal 10 gives 5+232+0+5 = 242.
                ToolBarRect = new BritezaRect(contentRect.Left, messageBarRect.Bottom,
                    (outerMargin + nominalSize.Width * numberOfBarCols + marginFinal * (numberOfBarCols - 1))
                    + 0.5f * marginFinal, topBarOffsetY);
                toolBarLayoutValues.Offset = new BritezaPoint(outerMargin, outerMargin);
                toolBarLayoutValues.Margin = Margin;
                toolBarLayoutValues.NominalSize = nominalSize;
                toolBarLayoutValues.FinalMargin = new BritezaSize(marginFinal * 0.5f, outerMargin);
            } else if (_toolBarLocation == ToolbarLocation.Right) {
                float toolbarWidth = (outerMargin + nominalSize.Width * numberOfBarCols + marginFinal * (numberOfBarCols - 1))
                    + 0.5f * marginFinal;
                float editorTopBarHeight = _editorVisibilityState == EditorVisibilityState.Hidden ? 0 : EDITOR_TOPBAR_HEIGHT;
                // This branch anchors the bar at the window's right edge, just inside the editor
                // bar.
                ToolBarRect = new BritezaRect(_windowRect.Right - toolbarWidth - editorTopBarHeight, messageBarRect.Bottom,
                    toolbarWidth, topBarOffsetY);
                toolBarLayoutValues.Offset = new BritezaPoint(marginFinal * 0.5f, outerMargin);
                toolBarLayoutValues.Margin = Margin;
                toolBarLayoutValues.NominalSize = nominalSize;
                toolBarLayoutValues.FinalMargin = new BritezaSize(marginFinal * 0.5f, outerMargin);
            } else {
                // With no toolbar the rect keeps its height but has zero width, so later width
                // subtractions drop out.
                ToolBarRect = new BritezaRect(contentRect.Left, messageBarRect.Bottom,0, topBarOffsetY);
                toolBarLayoutValues.Offset = new BritezaPoint(0, 0);
                toolBarLayoutValues.Margin = 0;
                toolBarLayoutValues.NominalSize = new BritezaSize(0, 0);
                toolBarLayoutValues.FinalMargin = new BritezaSize(0, 0);
            }
            ToolBarLayoutValues = toolBarLayoutValues;
        }

        private void UpdateMessageBar(BritezaRect contentRect, float editorTopBarHeight) {
            GridDimension infoBarDim = ContentAreaGridDimension;
            int numberOfInfoBarsCols = infoBarDim.Columns;
            int numberOfInfoBarsRows = infoBarDim.Rows;
            float outerMargin = Margin * OUTER_MARGIN_FACTOR;
            // Negative cell sizes from a cramped window are clamped to 0 below.
            float width = (contentRect.Width - outerMargin * 2 - Margin * (numberOfInfoBarsCols - 1)) / numberOfInfoBarsCols;
            float height = (contentRect.Height - outerMargin * 2 - Margin * (numberOfInfoBarsRows - 1)) / numberOfInfoBarsRows;
            BritezaSize nominalSize = new BritezaSize(width > 0 ? width : 0, height > 0 ? height : 0);

            GridLayoutValues messageBarLayoutValues = new GridLayoutValues();

            // The message bar is the first row of the content-area grid: outer margin, one cell,
            // and half a margin below it. Example: 668 high, 4 rows, Margin 10 gives cells of
            // (668-10-30)/4 = 157 and a bar 167 high. When hidden it is 0 high, so later
            // subtractions of its height and Bottom stay uniform.
            float height1 = _messageBarVisible ? (outerMargin + nominalSize.Height + Margin*0.5f) : 0;
            MessageBarRect = new BritezaRect(contentRect.Left, contentRect.Top, _windowRect.Width - editorTopBarHeight, height1);

            if (_messageBarVisible) {
                messageBarLayoutValues.Offset = new BritezaPoint(outerMargin, outerMargin);
                messageBarLayoutValues.Margin = Margin;
                messageBarLayoutValues.NominalSize = nominalSize;
                messageBarLayoutValues.FinalMargin = new BritezaSize(outerMargin, Margin*0.5f);
                messageBarLayoutValues.GridDimension = new GridDimension(numberOfInfoBarsCols, 1);
            } else {
                messageBarLayoutValues.Offset = new BritezaPoint(0, 0);
                messageBarLayoutValues.Margin = 0;
                messageBarLayoutValues.NominalSize = new BritezaSize(0, 0);
                messageBarLayoutValues.FinalMargin = new BritezaSize(0, 0);
                messageBarLayoutValues.GridDimension = new GridDimension(0, 0);
            }
            MessageBarLayoutValues = messageBarLayoutValues;
        }
    }
}
