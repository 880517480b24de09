/*
 * Decides how a smart symbol dropped onto a button is placed and reports the outcome as a
 * ButtonPlacementOpResult. ExecuteOp picks one of three cases from the button, the symbol and its
 * original parent: dropping back onto the same button, filling a button that has no symbol, or
 * asking through a Yes/No/Cancel dialog whether to add to or replace the button's existing symbol.
 * The add paths and the empty-button path pass the symbol reference through EmbedMySymbolsItem,
 * which in Design mode copies symbols with a numeric id of at least 1000000 into the project media
 * cache as linked images. The outcome is also kept in OpResult, so an instance holds the result of
 * its last run.
 */
namespace PelteMex.AtlasCore.AppManager.Ops
{
    using System;
    using System.Drawing;
    using PelteMex.Atom;
    using PelteMex.Core;
    using PelteMex.Interfaces;
    using PelteMex.LWData;
    using ProjectSys;

    public class ButtonSymbolPlacementOp
    {
        #region private data members
        /// <summary>
        /// Outcome of the last ExecuteOp call; it is reset to Canceled at the start of each run, so
        /// any case that matches nothing ends as Canceled.
        /// </summary>
        private ButtonPlacementOpResult OpResult;
        #endregion

        #region private properties
        private Button ParentButton { get; set; }
        private SmartSym ChildSmartSym { get; set; }
        private AtomOpen OrigParent { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// OrigParent is the atom the symbol is moved from; when it is this same button, ExecuteOp
        /// takes the first case and shows no dialog.
        /// </summary>
        public ButtonSymbolPlacementOp(Button parentButton, SmartSym childSmartSym, AtomOpen origParent)
        {
            ParentButton = parentButton;
            ChildSmartSym = childSmartSym;
            OrigParent = origParent;
        }

        /// <summary>
        /// Without an original parent the first case in ExecuteOp can never match.
        /// </summary>
        public ButtonSymbolPlacementOp(Button parentButton, SmartSym childSmartSym)
        {
            this.ParentButton = parentButton;
            this.ChildSmartSym = childSmartSym;
            OrigParent = null;
        }

        /// <summary>
        /// With every reference null, none of the cases in ExecuteOp match and it returns Canceled.
        /// </summary>
        public ButtonSymbolPlacementOp()
        {
            ParentButton = null;
            ChildSmartSym = null;
            OrigParent = null;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Returns the chosen result. The order of the checks matters: a symbol dropped back on its
        /// own original button is handled before the button's symbol state is looked at.
        /// </summary>
        public ButtonPlacementOpResult ExecuteOp()
        {
            OpResult = ButtonPlacementOpResult.Canceled;

            // Reference comparison: the drop target is the button the symbol came from, so only
            // the symbol reference is embedded and the result is AddTo.
            if (ChildSmartSym != null && OrigParent != null && ParentButton == OrigParent)
            {
                ChildSmartSym.SymbolRef = EmbedMySymbolsItem(ChildSmartSym.SymbolRef, ParentButton);
                OpResult = ButtonPlacementOpResult.AddTo;
                return OpResult;
            }
            else if (ParentButton != null && ParentButton.SymbolRef == null)
            {
                // A button without a symbol reference simply takes the dragged symbol, reported as
                // Replace with no prompt.
                ChildSmartSym.SymbolRef = EmbedMySymbolsItem(ChildSmartSym.SymbolRef, ParentButton);
                OpResult = ButtonPlacementOpResult.Replace;
                return OpResult;
            }
            else if (ParentButton != null && ParentButton.SymbolRef != null && ChildSmartSym != null && ChildSmartSym.Parent != ParentButton)
            {
                // Only Standard and ButtonSymbol buttons get the prompt; any other button type
                // that already has a symbol leaves OpResult at Canceled.
                if (ParentButton.ButtonType == ButtonType.Standard || ParentButton.ButtonType == ButtonType.ButtonSymbol)
                {
                    // The dialog carries three button labels, cancel, replace and add to. A Yes
                    // reply runs the add branches below, No sets Replace and Cancel keeps
                    // Canceled. The body and title are keys built by gn.
                    DialogReturn result = global::AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBox.Show(
                        gn("body"),
                        gn("title"),
                        global::AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBoxButtons.YesNoCancel,
                        new string[] { "dialogButton.cancel", gn("buttons.replace"), gn("buttons.addTo") });

                    // A button that is already a ButtonSymbol only needs the new symbol embedded,
                    // resized and centered; no child is inserted here, unlike the AddToHandled
                    // branch.
                    if (result == DialogReturn.Yes && ParentButton.ButtonType == ButtonType.ButtonSymbol)
                    {
                        ChildSmartSym.SymbolRef = EmbedMySymbolsItem(ChildSmartSym.SymbolRef, ParentButton);

                        // An oversized symbol shrinks to a square of half the button's longer side
                        // when that side is at least 100, and to 50x50 otherwise. A 120x80 client
                        // rect gives 60x60, and an 80x60 one gives 50x50.
                        if (ChildSmartSym.Size.Width >= ParentButton.ClientRect.Width || ChildSmartSym.Size.Height >= ParentButton.ClientRect.Height)
                        {
                            if (ParentButton.ClientRect.Height >= ParentButton.ClientRect.Width && ParentButton.ClientRect.Height >= 100)
                            {
                                ChildSmartSym.Size = new System.Drawing.Size(ParentButton.ClientRect.Height / 2, ParentButton.ClientRect.Height / 2);
                            }
                            else if (ParentButton.ClientRect.Width >= ParentButton.ClientRect.Height && ParentButton.ClientRect.Width >= 100)
                            {
                                ChildSmartSym.Size = new System.Drawing.Size(ParentButton.ClientRect.Width / 2, ParentButton.ClientRect.Width / 2);
                            }
                            else
                            {
                                ChildSmartSym.Size = new System.Drawing.Size(50, 50);
                            }
                        }

                        ChildSmartSym.SymbolLayout = SmartSymLayout.Centered;
                        OpResult = ButtonPlacementOpResult.AddTo;
                        return OpResult;
                    }
                    else if (result == DialogReturn.Yes)
                    {
                        // draw the child into this grouped Atom
                        FontDescr oldFontDescr = ParentButton.PropertyFont;

                        // Font, text style, label and symbol are captured before the button
                        // becomes a ButtonSymbol, so the existing text can be rebuilt as a child
                        // Label.
                        var oldTextStyle = ParentButton.GetTextFormattingStyle();

                        var existingLabel = ParentButton.GetText();

                        SmartSym parentSmartSym = ParentButton.SmartSymbol;

                        // True when the button's own symbol shows its label and the label text is
                        // not blank; only then is a Label child created.
                        bool isLabelEmpty = parentSmartSym.IsLabelVisible && !string.IsNullOrWhiteSpace(existingLabel);

                        var textHeightOffset = 0;

                        int deflate_left = 0;

                        // Usable width between the left and right borders; the label rectangle
                        // spans all of it.
                        var width = ParentButton.ClientRect.Width - (2 * (int)ParentButton.BorderWidth);

                        if (ParentButton.SymbolLayout == SmartSymLayout.Merge || ParentButton.SymbolLayout == SmartSymLayout.Centered)
                        {
                            // In Merge layout the label moves toward the bottom: height minus
                            // twice the font point size minus one border width. Height 100, 12 pt
                            // and border 2 give 74. Centered layout keeps it at 0.
                            textHeightOffset = ParentButton.SymbolLayout == SmartSymLayout.Merge ? (int)(ParentButton.ClientRect.Height - (oldFontDescr.PtSize * 2) - (int)ParentButton.BorderWidth) : 0;
                        }

                        // Label rectangle: starts at x 0 and the vertical offset above, and is one
                        // point size plus 10 tall.
                        var symRect = new System.Drawing.Rectangle(deflate_left, textHeightOffset, width, (int)oldFontDescr.PtSize + 10);
                        ChildSmartSym.SymbolRef = EmbedMySymbolsItem(ChildSmartSym.SymbolRef, ParentButton);
                        ChildSmartSym.SymbolLayout = SmartSymLayout.Centered;
                        ParentButton.SymbolLayout = SmartSymLayout.Centered;

                        // From now on this button counts as a ButtonSymbol, so a later Yes on a
                        // drop takes the simpler branch above.
                        ParentButton.ButtonType = ButtonType.ButtonSymbol;

                        int symbolHeight;
                        if (isLabelEmpty)
                        {
                            Label lbl = new Label(ParentButton.MainWindow, existingLabel, oldTextStyle, HorizontalJust.Center, VerticalJust.Top, symRect);
                            ParentButton.AddChild(lbl);

                            lbl.HorizontalAlignment = HorizontalAlign.Center;
                            lbl.AutoGrow = AutogrowLabel.Horizontal;
                        }

                        // The expression reduces to textHeightOffset, so the symbol height is the
                        // space above the label. With the 74 above, the parent symbol gets height
                        // 74; the 0 from Centered layout is raised to 50.
                        symbolHeight = (ParentButton.ClientRect.Height - (ParentButton.ClientRect.Height - textHeightOffset));

                        if (symbolHeight > 50)
                        {
                            parentSmartSym.Size = new System.Drawing.Size(parentSmartSym.Size.Width, symbolHeight);
                        }
                        else
                        {
                            symbolHeight = 50;
                            parentSmartSym.Size = new System.Drawing.Size(parentSmartSym.Size.Width, 50);
                        }

                        PelteMex.Atom.AtomInsertPos insertPos = ParentButton.GetInsertPos(ParentButton.ScreenRect);

                        // Same shrink rule as the ButtonSymbol branch, except that small buttons
                        // fall back to the computed symbol height instead of 50.
                        if (ChildSmartSym.Size.Width >= ParentButton.ClientRect.Width || ChildSmartSym.Size.Height >= ParentButton.ClientRect.Height)
                        {
                            if (ParentButton.ClientRect.Height >= ParentButton.ClientRect.Width && ParentButton.ClientRect.Height >= 100)
                            {
                                ChildSmartSym.Size = new System.Drawing.Size(ParentButton.ClientRect.Height / 2, ParentButton.ClientRect.Height / 2);
                            }
                            else if (ParentButton.ClientRect.Width >= ParentButton.ClientRect.Height && ParentButton.ClientRect.Width >= 100)
                            {
                                ChildSmartSym.Size = new System.Drawing.Size(ParentButton.ClientRect.Width / 2, ParentButton.ClientRect.Width / 2);
                            }
                            else
                            {
                                ChildSmartSym.Size = new System.Drawing.Size(symbolHeight, symbolHeight);
                            }
                        }

                        // The child goes just inside the top-left border, overriding the position
                        // derived from the screen rect, and OrigParent is passed along with it.
                        insertPos.X = (int)ParentButton.BorderWidth;
                        insertPos.Y = (int)ParentButton.BorderWidth;
                        ParentButton.InsertAtPos(ChildSmartSym, insertPos, this.OrigParent);

                        ParentButton.Invalidate();

                        // AddToHandled marks that the child was already inserted and the button
                        // invalidated here.
                        OpResult = ButtonPlacementOpResult.AddToHandled;
                    }
                    else if (result == DialogReturn.No)
                    {
                        OpResult = ButtonPlacementOpResult.Replace;

                        // Replacing on a ButtonSymbol button first removes its children, then
                        // restores Merge layout and the Standard type.
                        if (ParentButton.ButtonType == ButtonType.ButtonSymbol)
                        {
                            this.ParentButton.RemoveChildren(true);

                            ParentButton.SymbolLayout = SmartSymLayout.Merge;
                            ParentButton.ButtonType = ButtonType.Standard;
                        }
                    }
                    else if (result == DialogReturn.Cancel)
                    {
                        OpResult = ButtonPlacementOpResult.Canceled;
                    }
                }
            }

            return OpResult;
        }

        /// <summary>
        /// Returns the reference unchanged unless it has an identifier, a button is given and the
        /// current window is in Design mode.
        /// </summary>
        private SymbolReference EmbedMySymbolsItem(PelteMex.LWData.SymbolReference symbolRef, Atom parentButton)
        {
            if (symbolRef == null || symbolRef.Identifier == null || parentButton == null)
            {
                return symbolRef;
            }

            // Only do this in edit mode. This prevents PageLibrary Symbols from being 
            // copied into the users Symbols
            if (parentButton.AppMngr.AppUI.CurrentWindow.Mode != ApplicationMode.Design)
            {
                return symbolRef;
            }

            int id = 0;
            // The id is the second colon-separated part, or the whole identifier when there is no
            // colon or that part is not numeric. A failed parse leaves 0. For example x:1000005
            // gives 1000005, and 42 gives 42.
            string[] identifierParts = symbolRef.Identifier.Split(':');
            if (identifierParts.Length < 2 || !int.TryParse(identifierParts[1], out id))
            {
                int.TryParse(symbolRef.Identifier, out id);
            }

            // The symbol is rendered at its native size and stored as a new linked image under a
            // fresh GUID name, and the new reference points at that file with index 0. If there is
            // no cache, or it returns no file name, the original reference is kept.
            if (id >= 1000000)
            {
                MpsMediaCacheManager mediaCache = parentButton.AppMngr.AppUI.CurrentWindow.ProjectManager.MediaManager;
                if (mediaCache != null && symbolRef != null)
                {
                    var bitmap = symbolRef.GetLibraryBitmap(symbolRef.GetNativeWidth(0), symbolRef.GetNativeHeight(0));

                    string fileName = mediaCache.CreateLinkedImage(bitmap, Guid.NewGuid().ToString());
                    if (!String.IsNullOrEmpty(fileName))
                    {
                        return new SymbolReference(fileName, 0, mediaCache);
                    }
                }
            }

            return symbolRef;
        }

        /// <summary>
        /// Builds a key under editor.buttonSymbolReplacement, so gn("title") gives
        /// editor.buttonSymbolReplacement.title.
        /// </summary>
        internal static string gn(string name)
        {
            return "editor.buttonSymbolReplacement." + name;
        }
        #endregion
    }
}
