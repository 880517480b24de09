/*
 * Turns atom-renderer commands into overlay renderers kept in a dictionary keyed by atom id, which
 * the host reads through Renderers. On the first move of an atom, its drawing is captured as
 * render data. Later moves update that capture's position and state, and the end of the move drops
 * it. Symbol-window commands add or remove a bordered image overlay and toggle the caret. All
 * drawing goes through the main window and text measurement service of the host passed to the
 * constructor.
 */
using System.Collections.Generic;
using System.Drawing;

using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Rubicon;
using System.Linq;

namespace Briteza.Atlas.Internal.DataModel
{
    internal class BritezaAtlasAtomCommander : IAtomCommander
    {
        private readonly BritezaAtlasMainWindowHost _host;
        /// <summary>
        /// One overlay renderer per atom id; move entries are written with the indexer,
        /// symbol-window entries with Add.
        /// </summary>
        private readonly Dictionary<string, BritezaAtlasAtomCommanderRenderer> _renderers = new Dictionary<string, BritezaAtlasAtomCommanderRenderer>();

        public BritezaAtlasAtomCommander(BritezaAtlasMainWindowHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Live view of the dictionary values, so it reflects later adds and removals.
        /// </summary>
        public IEnumerable<BritezaAtlasAtomCommanderRenderer> Renderers => _renderers.Values;

        /// <summary>
        /// Runs synchronously despite the name; command types other than the two cases below are
        /// ignored.
        /// </summary>
        public void SendCommandAsync(IAtomRendererCommand command)
        {
            switch (command)
            {
                case AtomMoveCommand atomMoveCommand:
                    foreach (var atom in atomMoveCommand.Atoms)
                    {
                        // An End state discards the atom's renderer whatever state it was in, so
                        // the next move of that atom starts a fresh capture.
                        if (atomMoveCommand.MoveState == AtomMoveState.End)
                        {
                            _renderers.Remove(atom.Id);
                        }
                        else
                        {
                            // Only renderers created by the move path are updated here; an entry
                            // of another renderer type under the same id is left as it is.
                            if (_renderers.TryGetValue(atom.Id, out var existingRenderer))
                            {
                                if (existingRenderer is BritezaAtlasMoveAtomCommanderRenderer moveRenderer)
                                {
                                    moveRenderer.MoveState = atomMoveCommand.MoveState;

                                    // If move state is not "none" turn off the blink render data.
                                    // If it is set it will show the blink renderer images when moving.
                                    if (moveRenderer.MoveState != AtomMoveState.None)
                                    {
                                        var blinkRenderData =
                                            moveRenderer.RenderDataList.First(item => item.AtomId == "BlinkRenderDataId");
                                        if (blinkRenderData != null)
                                        {
                                            blinkRenderData.Visible = false;
                                        }
                                    }

                                    // The first entry is the atom capture, because it was the
                                    // first render update when the renderer was built; only its
                                    // origin moves. Location (120, 40) with a 50 by 30 rect gives
                                    // (120, 40, 50, 30).
                                    var rd = moveRenderer.RenderDataList.FirstOrDefault();
                                    if (rd != null && atom.Location.HasValue)
                                    {
                                        rd.Rect = new AtomRect(atom.Location.Value.X, atom.Location.Value.Y, rd.Rect.Width, rd.Rect.Height);
                                    }
                                }
                            }
                            else if (atom.Location.HasValue)
                            {
                                var movingAtom = _host.MainWindow.FindUniqueId(atom.Id);
                                if (movingAtom != null)
                                {
                                    // A fresh drawing context sized to the main window collects
                                    // the render updates the atom produces when drawn.
                                    var dc = new AtomDC(_host.TextMeasurementService);
                                    dc.Resize(_host.MainWindow.BoundingBox.Size);

                                    dc.StartNewRenderCycle(new Rectangle(-1, -1, -1, -1), null);
                                    // Uses the parent's transform and rect so the atom draws with
                                    // the placement and scale it has in the page.
                                    dc.SetClientSpace(movingAtom.Parent.ScreenMatrix, movingAtom.Parent.LocalRect);
                                    movingAtom.Draw(dc);
                                    var renderUpdates = dc.GetRenderUpdates();
                                    if (renderUpdates != null && renderUpdates.Count > 0)
                                    {
                                        // The first update is taken as the atom itself; clearing
                                        // its parent id makes it a top-level item placed directly
                                        // at the move location.
                                        var ourAtom = renderUpdates[0];
                                        ourAtom.ParentAtomId = null;
                                        ourAtom.Rect = new AtomRect(atom.Location.Value.X, atom.Location.Value.Y, ourAtom.Rect.Width, ourAtom.Rect.Height);
                                        // Elements 0 and 3 of the screen matrix are its horizontal
                                        // and vertical scale factors, so the capture keeps the
                                        // atom's on-screen size.
                                        ourAtom.Scale = new AtomPointF(movingAtom.ScreenMatrix.Elements[0], movingAtom.ScreenMatrix.Elements[3]);

                                        // Now a add a blinky outline around it
                                        var blinkRenderData = new ButtonRenderData
                                        {
                                            AtomId = "BlinkRenderDataId",
                                            ParentAtomId = ourAtom.AtomId,
                                            Background = new List<IDrawShape> { new BritezaAtlasDragSourceBlinkShape() },
                                            Rect = new AtomRect(0, 0, ourAtom.Rect.Width, ourAtom.Rect.Height),
                                            Scale = new AtomPointF(1.0f, 1.0f),
                                            Visible = false,
                                            Enabled = true
                                        };
                                        // The outline is a child of the capture at its origin with
                                        // the capture's size and starts hidden; the update path
                                        // above hides it again whenever the move state is not
                                        // None.
                                        renderUpdates.Add(blinkRenderData);
                                        // Overwrites any earlier entry for this id; IsCopy is only
                                        // passed through to the renderer.
                                        _renderers[atom.Id] = new BritezaAtlasMoveAtomCommanderRenderer(renderUpdates, atomMoveCommand.IsCopy, atomMoveCommand.MoveState);
                                    }
                                }
                            }
                        }
                    }
                    break;

                case ShowSymbolWindowCommand symbolWindowCommand:
                    // A null symbol closes the window: the caret returns and the overlay for this
                    // AtomId is removed, which does nothing if none exists.
                    if (symbolWindowCommand.SmartSym == null)
                    {
                        _host.MainWindow.ShowCaret(null);
                        _renderers.Remove(symbolWindowCommand.AtomId);
                    }
                    else if (symbolWindowCommand.SmartSym != null)
                    {
                        _host.MainWindow.HideCaret(null);

                        var renderDataList = new List<AtomRenderData>();

                        var rect = symbolWindowCommand.SmartSym.Rect;

                        var background = new List<IDrawShape>();

                        var imageShape = new ImageDrawShape
                        {
                            ImageSrc = symbolWindowCommand.SmartSym.ImageSrc,
                            Rect = new AtomRectF(0, 0, rect.Width, rect.Height)
                        };

                        // The rectangle is added before the image, and both span the symbol's size
                        // from the overlay origin.
                        background.Add(new RectDrawShape(new AtomRectF(0, 0, rect.Width, rect.Height), Color.White, Color.Black, 2.0f));
                        background.Add(imageShape);

                        // The float rect is cast to int, truncating toward zero, so an X of 10.7
                        // becomes 10.
                        var renderData = new ButtonRenderData
                        {
                            AtomId = symbolWindowCommand.AtomId,
                            Background = background,
                            Rect = new AtomRect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height),
                            Scale = new AtomPointF(1.0f, 1.0f),
                            Enabled = true
                        };

                        renderDataList.Add(renderData);
                        // Dictionary.Add throws if this AtomId already has a renderer, so a window
                        // must be closed before the same id is shown again.
                        _renderers.Add(symbolWindowCommand.AtomId, new BritezaAtlasAtomCommanderRenderer(renderDataList));
                    }
                    // Both branches change the overlays or the caret, so the window is repainted
                    // after either.
                    _host.MainWindow.Invalidate();
                    break;
            }
        }

        /// <summary>
        /// Synchronous commands are not handled: every call returns default, such as null or 0.
        /// </summary>
        public TReturn SendCommandSync<TReturn>(IAtomRendererCommand<TReturn> command) => default(TReturn);
    }
}
