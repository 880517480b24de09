/*
 * Turns input into Atom selections for alternative access methods and keeps a screen model: a list
 * of selectable items built from the target Atom's tree plus any injected items, which the methods
 * hit-test and highlight. Static helpers map InputMethodType values to subclasses and to display
 * names. Reset empties the model, and HitTest or a subclass rebuilds it lazily. Selection goes
 * through DoSelection, which resets the model and then sends a Down and an Up OnSelect through the
 * handler chain. Highlight style and color are read from settings into a HighlightInfo, which Draw
 * passes to the renderer with the model.
 */
using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.LWData;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

using ColorConverter = Common.NetStandard.ColorConverter;

namespace PelteMex.Atom
{
    /// <summary>
    /// This abstract class represents a method for selecting Atoms.  It
    /// is responsible for drawing the screen highlight and translating
    /// events into Atom selections.
    /// </summary>
    public class InputMethod : InputHandler, IDisposable
    {
        /// <summary>
        /// Settings keys for the two switch hotkeys; no code in this class reads them.
        /// </summary>
        public const string SETTING_SWITCH1KEY = "Switch1Key";
        public const string SETTING_SWITCH2KEY = "Switch2Key";

        /// <summary>
        /// Fallback highlight color when the stored color string does not convert; UnhighlightAll
        /// also passes it to the screen model helper.
        /// </summary>
        public static Color DEFAULT_HIGHLIGHTCOLOR = Color.Red;
        public const HighlightStyle DEFAULT_HIGHLIGHTSTYLE = HighlightStyle.Outline;
        /// <summary>
        /// Highlight width is not read from settings; every HighlightInfo that ReloadSettings
        /// builds gets this value.
        /// </summary>
        public const int DEFAULT_HIGHLIGHTWIDTH = 10;

        public const Keys DEFAULT_SWITCH1KEY = Keys.Left;
        public const Keys DEFAULT_SWITCH2KEY = Keys.Right;

        /// <summary>
        /// Starting value of _modelFlags until a Reset(flags) call changes it.
        /// </summary>
        public static ScreenModelFlags DEFAULT_SCREENMODEL_FLAGS = ScreenModelFlags.Selectable | ScreenModelFlags.DragSource;

        #region Input methods

        /// <summary>
        /// Shared gaze instance: the first Factory call for GazeInteraction creates it with that
        /// call's handler and atom, and every later call returns the same object whatever arguments
        /// are passed.
        /// </summary>
        static InputMethodGazeInteraction _eyeTrackerSingleton = null;
        public static InputMethod Factory(InputMethodType type, IInputHandler inputHandler, Atom atom)
        {
            switch (type)
            {
                // Null and any unlisted value both give no input method, so callers must handle a
                // null result.
                default:
                case InputMethodType.Null:
                    return null;
                case InputMethodType.TouchEnter:
                    return new InputMethodTouchEnter(inputHandler, atom);
                case InputMethodType.TouchExit:
                    return new InputMethodTouchExit(inputHandler, atom);
                case InputMethodType.Scanning:
                    return new InputMethodScanning(inputHandler, atom);
                case InputMethodType.MousePause:
                    return new InputMethodMousePause(inputHandler, atom);
                case InputMethodType.GazeInteraction:
                    if (_eyeTrackerSingleton == null)
                        _eyeTrackerSingleton = new InputMethodGazeInteraction(inputHandler, atom);
                    return _eyeTrackerSingleton;
            }
        }

        /// <summary>
        /// Display name for a type, or null for values not listed. Names round-trip with
        /// InputMethodFromName; for example, TouchExit gives "Touch Exit" and back.
        /// </summary>
        public static string InputMethodName(InputMethodType type)
        {
            string result = null;

            switch (type)
            {
                case InputMethodType.Null:
                    result = "Simple Touch";
                    break;
                case InputMethodType.TouchEnter:
                    result = "Touch Enter";
                    break;
                case InputMethodType.TouchExit:
                    result = "Touch Exit";
                    break;
                case InputMethodType.Scanning:
                    result = "Scanning";
                    break;
                case InputMethodType.MousePause:
                    result = "Mouse Pause";
                    break;
                case InputMethodType.GazeInteraction:
                    result = "Gaze Interaction";
                    break;
            }// switch (type)

            return result;
        }

        public static InputMethodType InputMethodFromName(string name)
        {
            // Unknown, null or differently cased names fall back to Null, the same result as
            // "Simple Touch".
            InputMethodType type = InputMethodType.Null;

            switch (name)
            {
                case "Simple Touch":
                    //no change
                    break;
                case "Touch Enter":
                    type = InputMethodType.TouchEnter;
                    break;
                case "Touch Exit":
                    type = InputMethodType.TouchExit;
                    break;
                case "Scanning":
                    type = InputMethodType.Scanning;
                    break;
                case "Mouse Pause":
                    type = InputMethodType.MousePause;
                    break;
                case "Gaze Interaction":
                    type = InputMethodType.GazeInteraction;
                    break;
            }//switch(name)

            return type;
        }

        #endregion input methods

        // Settings names
        public string Setting_HighlightColor { get; protected set; }
        public string Setting_HighlightStyle { get; protected set; }

        // Protected variables
        protected ScreenModelFlags _modelFlags = DEFAULT_SCREENMODEL_FLAGS;
        /// <summary>
        /// Switch hotkeys; when they are set, Dispose removes them from the target atom's
        /// application manager.
        /// </summary>
        protected PelteMex.AppManager.HotKey _switch1HotKey;
        protected PelteMex.AppManager.HotKey _switch2HotKey;
        /// <summary>
        /// Items injected from outside the Atom tree. They survive Reset, and RebuildScreenModel
        /// adds them to _screenModel when the top-level window is rebuilt with no modal on top.
        /// </summary>
        protected List<IScreenModelItem> _injectedScreenItems;
        /// <summary>
        /// The current screen model: empty after any Reset and refilled by RebuildScreenModel.
        /// </summary>
        protected List<IScreenModelItem> _screenModel;
        protected InputMethodType _type;
        protected MainWindow _mainWindow;
        /// <summary>
        /// Atom chosen as drag source by the last DoSelection. Reset leaves it alone, so the next
        /// rebuild with the DragTarget flag can pass it on.
        /// </summary>
        protected Atom _modelDragAtom;
        protected string METHODNAME = "InputMethod";
        protected HighlightInfo _highlightInfo;

        bool _suspended = false;
        bool _autoUpdateHighlight = true;

        #region Properties

        public HighlightInfo HighlightInfo => _highlightInfo;
        public InputMethodType Type => _type;
        public bool IsSuspended => _suspended;
        /// <summary>
        /// Turning this on triggers a screen update first, so highlight changes made while it was
        /// off become visible.
        /// </summary>
        protected bool AutoUpdateHighlight
        {
            set
            {
                if (value)
                    UpdateScreen();

                _autoUpdateHighlight = value;
            }
            get => _autoUpdateHighlight;
        }
        #endregion

        // Constructors, factory
        public InputMethod(IInputHandler inputHandler, Atom atom)
        {
            // Setting names
            Setting_HighlightColor = "HighlightColor";
            Setting_HighlightStyle = "HighlightStyle";

            // SetTarget runs first so _mainWindow is known before any settings or model work.
            SetTarget(inputHandler, atom);
            _type = InputMethodType.Null;
            _autoUpdateHighlight = true;
            _injectedScreenItems = new List<IScreenModelItem>();
            _screenModel = new List<IScreenModelItem>();

            IsVirtualScreenModelModal = false;

            // ReloadSettings is virtual, so an override runs here before the derived constructor
            // body has set its own fields or setting names; a derived constructor may need to call
            // it again.
            ReloadSettings();
        }

        #region Public methods

        public override void SetTarget(IInputHandler targetHandler, Atom targetAtom)
        {
            base.SetTarget(targetHandler, targetAtom);

            // A null atom leaves _mainWindow as it was.
            if (targetAtom == null)
                return;

            _mainWindow = targetAtom.MainWindow;
        }

        public void Reset()
        {
            Reset(_modelFlags);
        }

        /// <summary>
        /// Clear any old highlights and rebuild the screen model.
        /// </summary>
        public virtual void Reset(ScreenModelFlags flags)
        {
            // Flags are stored before clearing so the next lazy rebuild in HitTest uses them; the
            // model itself is not rebuilt here.
            _modelFlags = flags;
            ClearScreenModel();
        }

        /// <summary>
        /// The receiver of this message will have a chance to update their visual state.
        /// </summary>
        public void Update()
        {
            // While suspended, subclasses get no OnUpdate calls, so any timed behaviour they drive
            // from it stops.
            if (_suspended)
                return;

            OnUpdate();
        }

        public void Suspend()
        {
            _suspended = true;
        }

        public void Resume(bool rebuild)
        {
            _suspended = false;

            // Passing true empties the model and clears highlights, so the next hit test rebuilds
            // it from the current screen.
            if (rebuild)
                Reset();
        }

        public void Draw(IInputMethodRenderer renderer)
        {
            renderer.Draw(_mainWindow, _highlightInfo, _screenModel);
        }

        public void InjectScreenModelItems(List<IScreenModelItem> injectedItems)
        {
            // Replaces rather than appends, since the old injected items are dropped first. Each
            // add also resets, and the final Reset runs even for an empty list.
            ClearInjectedScreenModel();
            foreach (var screenModelItem in injectedItems)
                InjectScreenModelItem(screenModelItem);

            Reset(); // flags are reset when items are cleared
        }

        public void InjectScreenModelItem(IScreenModelItem injectedItem)
        {
            // Each injected item gets a VirtualTargetAtom built from itself and the main window,
            // so it carries a target atom like items built from the Atom tree.
            injectedItem.TargetAtom = new VirtualTargetAtom(injectedItem, _mainWindow);
            _injectedScreenItems.Add(injectedItem);
            Reset(); // flags are reset when items are cleared
        }

        public void ClearInjectedScreenModel()
        {
            _injectedScreenItems.Clear();
            Reset(); // flags are reset when items are cleared
        }

        public void RemoveInjectedScreenModelItem(IScreenModelItem item)
        {
            // Reset runs only when the item was present.
            if (_injectedScreenItems.Contains(item))
            {
                _injectedScreenItems.Remove(item);
                Reset(); // flags are reset when items are cleared
            }
        }

        public bool IsVirtualScreenModelModal { get; set; }

        /// <summary>
        /// Read the method's settings from the SettingsFile.
        /// </summary>
        public virtual void ReloadSettings()
        {
            HighlightStyle hlStyle = HighlightStyle.None;
            // A missing or unparsable style falls back to Outline.
            if (!Enum.TryParse(LWDataManager.Settings.GetString(Setting_HighlightStyle), out hlStyle))
                hlStyle = DEFAULT_HIGHLIGHTSTYLE;

            Color highlightColor = DEFAULT_HIGHLIGHTCOLOR;
            // A null result from FromColorString keeps red.
            var colorOpt = ColorConverter.FromColorString(LWDataManager.Settings.GetString(Setting_HighlightColor));
            if (colorOpt != null)
                highlightColor = colorOpt.Value;

            // A new HighlightInfo replaces the old one, so any bounds or sub id set on the old
            // object are not carried over.
            _highlightInfo = new HighlightInfo(hlStyle, highlightColor, DEFAULT_HIGHLIGHTWIDTH);
        }

        #endregion Public methods

        #region Protected methods

        protected virtual void Log(string message)
        {
        }

        /// <summary>
        /// The receiver of this message will have a chance to update their visual state.
        /// </summary>
        protected virtual void OnUpdate()
        {
        }

        protected void UpdateScreen()
        {
            if (_mainWindow != null)
                _mainWindow.MainWindowHost.UpdateScreen();
        }

        protected virtual void OnPreSelection()
        {
            // Selection empties the screen model and clears highlights before OnSelect is sent;
            // the next hit test rebuilds the model.
            Reset();
        }

        protected virtual void DoSelection(IScreenModelItem item, MouseEventArgs e)
        {
            Atom sel = null;
            int id = -1;

            if (item == null)
                return;

            sel = item.TargetAtom;
            id = item.Identifier;
            // The pending-selection progress is cleared on the item being selected.
            item.PendingSelectionPercentage = 0;

            // The atom is kept as a drag source only if the DragSource flag is set and the atom
            // has a drag type; otherwise any earlier drag atom is dropped. This is set before
            // OnPreSelection so it is already in place for rebuilds after the reset.
            if (sel != null && (_modelFlags & ScreenModelFlags.DragSource) != ScreenModelFlags.None && sel.DragType != DragType.None)
                _modelDragAtom = sel;
            else
                _modelDragAtom = null;

            OnPreSelection();

            // Injected items handle their own selection and get no Down or Up through the handler
            // chain.
            if (item.IsInjected)
            {
                item.DoExternalSelection();
                return;
            }

            // Select the atom for real, like this is a fake mouse down
            base.OnSelect(OnSelectType.Down, sel, id, e);
            ACC_EatPaints();

            // Send the Up in a different call.  Methods may do lengthy operations using the intermedate D0 selection
            Thread.Sleep(200);
            // Both calls use base.OnSelect, which forwards straight to the target handler with the
            // same atom and id. The Up follows after the calling thread has been blocked for 200
            // ms.
            base.OnSelect(OnSelectType.Up, sel, id, e);
        }

        protected virtual void HighlightItem(IScreenModelItem item, bool highlight, bool doHighlightEvent, bool isZoomed = false)
        {
            if (item == null)
                return;

            // State is set on the item even when the event step below returns early.
            item.Highlighted = highlight;
            item.Zoomed = isZoomed;

            //NOTE: InputMethodScanning aldeady did a onHighLight so we don't want to do it again
            if (doHighlightEvent)
            {
                Atom eAtom = item.TargetAtom;
                // With no target atom the method returns here, before the screen update.
                if (eAtom == null)
                    return;

                eAtom.OnHighlight(highlight, false, item);
            }

            if (AutoUpdateHighlight)
                UpdateScreen();
        }

        protected void UnhighlightAll()
        {
            // An empty model returns without calling the screen model helper or updating the
            // screen.
            if (_screenModel.Count == 0)
                return;     // Nothing to do

            foreach (IScreenModelItem item in _screenModel)
            {
                item.Zoomed = false;
                item.Highlighted = false;
            }

            ScreenModelHelperFactory.Create().HighlightArbitraryScreenArea(null, DEFAULT_HIGHLIGHTCOLOR, true);

            if (AutoUpdateHighlight)
                UpdateScreen();
        }

        protected void ClearScreenModel()
        {
            // Highlights are cleared before the list is emptied, because afterwards the items can
            // no longer be reached through it.
            UnhighlightAll();
            _screenModel.Clear();
        }

        protected void RebuildScreenModel(Atom targetAtom, bool groupScan, ScreenModelFlags flags)
        {
            // GroupScan is added only to this local copy of the flags, not stored in _modelFlags.
            if (groupScan)
                flags |= ScreenModelFlags.GroupScan;

            // Because the model is cleared first, injected items sit at the front ahead of Atom
            // items, so they win HitTest for overlapping points. The injected test below runs on
            // the parameter before a null value is replaced by _targetAtom, and null counts as top
            // level.
            ClearScreenModel();

            // Only add injected screen items if we are rebuilding the top level shell window
            if ((targetAtom == null || targetAtom == targetAtom.MainWindow) && _mainWindow.TopOfModalStack == null)
                _screenModel.AddRange(_injectedScreenItems);

            // Filled by AddToScreenModel but not read again here.
            List<Atom> selectAll = new List<Atom>();
            if (targetAtom == null)
                targetAtom = _targetAtom;

            // The drag atom is passed on only when drop targets are being sought.
            Atom modelDragAtom = (flags & ScreenModelFlags.DragTarget) != ScreenModelFlags.None ? _modelDragAtom : null;

            // When the virtual model is modal, the model holds only the injected items that
            // qualified above.
            if (!IsVirtualScreenModelModal)
                targetAtom.AddToScreenModel(targetAtom, _screenModel, selectAll, Capability.HitTestAllowLocked, flags, modelDragAtom);

            // Group drill-down: a group scan that produced exactly one group item replaces it with
            // the group's members. This happens when a member is selectable, or when the
            // Selectable check does not apply (flag unset or no children) and DragTarget is set.
            // For example, under Selectable flags, a group with three children of which one is
            // Selectable is rebuilt from its members.
            if ((_screenModel.Count == 1) && (groupScan == true))
            {
                IScreenModelItem item = _screenModel[0];
                if (item != null)
                {
                    if ((item.Flags & ScreenModelItemFlags.IsGroup) != ScreenModelItemFlags.None) // If 'item' represents a group...
                    {
                        // See if there's anything selectable under 'item'; if not, the group 'dissolves' into its member parts
                        bool anySelectable = false;
                        // If Selectable is set and the group has children but none is selectable,
                        // the DragTarget branch is not tried and the single group item stays.
                        if ((flags & ScreenModelFlags.Selectable) != ScreenModelFlags.None && item.TargetAtom.HasChildren)
                        {
                            // If we're only looking for drag targets, don't need to check for selectables
                            foreach (Atom grpMember in ((AtomOpen)item.TargetAtom).Children)
                            {
                                if (grpMember.HasCapability(Capability.Selectable))
                                {
                                    anySelectable = true;
                                    break;
                                }
                            }
                        }
                        else if ((flags & ScreenModelFlags.DragTarget) != ScreenModelFlags.None)
                        {
                            anySelectable = true;   // Just go with it if we're looking for drag targets
                        }

                        if (anySelectable)
                        {
                            // The group item is dropped and its members are added in its place,
                            // with the same flags and drag atom.
                            _screenModel.Clear();
                            item.TargetAtom.AddToScreenModel(item.TargetAtom, _screenModel, selectAll, Capability.HitTestAllowLocked, flags, modelDragAtom);
                        }

                    }// if item represents a group
                }
            }

        }

        /// <summary>
        /// Checks the screen model (for input methods) for an item containing
        /// the specified point.
        /// </summary>
        /// <param name="pt">Where to look.</param>
        /// <returns>The IScreenModelItem that contains the point, or null.</returns>
        protected IScreenModelItem HitTest(Point pt)
        {
            // The rebuild uses the stored flags, no group scan and the default target atom. Items
            // are then checked in list order and the first match wins; both the bounding box and
            // the atom's own point test must pass. The result is null when nothing contains the
            // point.
            if (_screenModel.Count == 0)
                RebuildScreenModel(null, false, _modelFlags);   // This can commonly happen with the external switch, so 
                                                    // don't throw an exception

            foreach (IScreenModelItem item in _screenModel)
                if (item.BoundingBox.Contains(pt) && item.TargetAtom.ContainsScreenPoint(pt))
                    return item;

            return null;
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Private parameterless constructor, so other code must supply a handler and an atom.
        /// </summary>
        private InputMethod() { }

        private bool ACC_EatPaints()
        {
            return false;
        }
        #endregion Private methods

        #region IDisposable Support

        private bool disposed;

        ~InputMethod()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls do nothing. The same hotkey removal runs from
            // Dispose and from the finalizer, and each hotkey is removed only while a target atom
            // is set.
            if (!disposed)
            {
                if (_switch1HotKey != null && _targetAtom != null)
                {
                    _targetAtom.MainWindow.AppMngr.RemoveHotKey(_switch1HotKey);
                    _switch1HotKey = null;
                }
                if (_switch2HotKey != null && _targetAtom != null)
                {
                    _targetAtom.MainWindow.AppMngr.RemoveHotKey(_switch2HotKey);
                    _switch2HotKey = null;
                }

                disposed = true;
            }
        }
        #endregion
    } // class InputMethod

    // A class which uniquely identifies how to highlight an atom on the screen.
    // This info will be stored in the IScreenModelItem.
    public class HighlightInfo
    {
        /// <summary>
        /// Color and width are fixed here; style, sub id and both bounds can be changed later.
        /// </summary>
        public HighlightInfo(HighlightStyle style, Color color, int width)
        {
            Width = width;
            _style = style;
            _color = color;
        }

        private Rectangle _screenBounds;
        private Rectangle _localBounds;
        public Color Color
        {
            get { return _color; }
        }

        public int Width { get; }

        HighlightStyle _style;
        public HighlightStyle Style
        {
            get { return _style; }
            set { _style = value; }
        }

        private int _atomSubId;
        public int AtomSubId
        {
            get { return _atomSubId; }
            set { _atomSubId = value; }
        }

        public Rectangle ScreenBounds
        {
            get
            {
                return _screenBounds;
            }
            set
            {
                _screenBounds = value;
            }
        }

        public Rectangle LocalBounds
        {
            get
            {
                return _localBounds;
            }
            set
            {
                _localBounds = value;
            }
        }

        Color _color;

        #region IDisposable Support
        private bool disposed;

        ~HighlightInfo()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposal only marks the object; there is nothing to release.
            if (!disposed)
            {
                disposed = true;
            }
        }
        #endregion
    }
}
