/*
 * Runs the designer's editing mode: the owner feeds it mouse, keyboard, drag-drop, system-button
 * and focus events, which are converted from screen to page coordinates and handed to the current
 * UiOp. Each op call returns an OpResult, and HandleOpResult uses it to keep the op, install a
 * replacement, run a one-shot Op, record an undo point, or recreate an op for the default tool.
 * All ops share one ordered selection list. The add/remove/rebuild methods keep each atom's
 * Selected flag, its frame style and the listeners in step with that list, and mark pages dirty as
 * edits happen. Clipboard, font shortcuts, context menus, per-page zoom and grid snapping are
 * built on the same selection list and op pipeline. Most menu actions go through SpawnNewOp.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AtlasCore.Base.DataTypes;
using Common.Base.DataTypes;
using Common.Refactor.WinControls;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.Core.NetStandard;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Design.DesignToolProviders;
using PelteMex.Rubicon.Drawing.CoordinateConversion;
using PelteMex.Rubicon.Input.Menus;
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;
using static AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors;
using static AtlasCore.Base.RubiconRefactorInterfaces.KeyState;

namespace PelteMex.AppManager
{
	public partial class DesignMode : AppModeHandler
	{
		/// <summary>
		/// Step that zoom in/out adds to or subtracts from the page's horizontal scale, e.g. 1.0
		/// becomes 1.25; Zoom clamps every result to MIN_ZOOM (0.25) through MAX_ZOOM (6.0).
		/// </summary>
		public static float SCALE_INC = 0.25f;
		public static float MIN_ZOOM = 25.0f / 100.0f;
		public static float MAX_ZOOM = 600.0f / 100.0f;
		/// <summary>
		/// Point-size bounds for the font-size shortcuts; ChangeFontSize ignores a step that would
		/// leave a size outside 4..96 rather than clamping it.
		/// </summary>
		private const float _minFontSize = 4f;
		private const float _maxFontSize = 96f;

		private readonly DesignManager _designMngr;
		private readonly ISettingsCache _settingsCache;
		/// <summary>
		/// Source of the pages that SaveOpenPages saves and HasUnsavedChanges inspects; OnStart
		/// reverts the main window's own open-page list instead.
		/// </summary>
		private readonly OpenPageManager _openPageManager;
		private readonly IAppManagerUI _appUi;

		/// <summary>
		/// Ordered selection: index 0 is the "first" selection and gets the First* frame style, so
		/// every insert, remove and promote has to keep styles consistent with positions.
		/// </summary>
		protected DesignSelectionList _selectionList;
		/// <summary>
		/// The op that receives all input; replaced by the CurrentTool setter and HandleOpResult,
		/// and checked for null by every input handler before use.
		/// </summary>
		protected UiOp _currentUiOp;
		protected DesignToolType _currentTool;
		private const string _openPageSig = @"OpenPage(""";

		private AtomCursor _cursor;
		/// <summary>
		/// Per-page design state keyed by PageId; a null Zoom means the page was last fitted to the
		/// screen, so OnPostPageChanged fits it again instead of restoring a scale.
		/// </summary>
		private readonly Dictionary<int, DesignModePageState> _designPageState = new Dictionary<int, DesignModePageState>();

		/// <summary>
		/// Raised by OnEditInEditor with the SmartSym's unique id and symbol id, only for symbols
		/// that carry a SymbolRef.
		/// </summary>
		public event EventHandler<(string EditAtomId, string EditSymbolId)> EditSymbolSelected;

		public DesignMode(
			MainWindowHost owner, IAppManagerUI appUi, DesignManager designManager, ISettingsCache settingsCache, OpenPageManager openPageManager, ITranslationService translationService
		) : base(owner, ApplicationMode.Design)
		{
			TranslationService = translationService;
			_appUi = appUi;
			_designMngr = designManager;
			_settingsCache = settingsCache;
			_openPageManager = openPageManager;
			_selectionList = new DesignSelectionList();

			// Set directly rather than through CurrentTool, so no op is cancelled and
			// DesginToolChanged is not raised during construction; an op exists before OnStart so
			// input handlers have a target.
			_currentTool = _designMngr.DefaultTool;
			_currentUiOp = CreateToolOp(_designMngr.DefaultTool);

			//Pages will trigger OnPostPageSelectChanged and reset the zoom, so instead of calling just the Zoom, this calls the logic that keeps track of the zoom so each page can keep their own zoom.
			owner.ChildTransformChanged += (object _, EventArgs __) =>
			{
				// Only the active mode records zoom, so scale changes made while another mode is
				// current neither fire CurrentZoomChanged nor overwrite this mode's per-page zoom.
				if (_owner.CurrentModeHandler == this) {
					OnPageCurrentZoomChanged();
				}
			};
		}

		public DesignManager DesignMngr => _designMngr;

		public event EventHandler<DesignToolChangedEventArgs> DesginToolChanged;

		public ITranslationService TranslationService { get; }

		public DesignTool CurrentDesignTool => _designMngr.ToolList[CurrentTool];

		public DesignSelectionList SelectionList => _selectionList;

		/// <summary>
		/// Assigning the current tool again does nothing; a different tool cancels the running op
		/// with ToolChange, builds a fresh op for the new tool, then raises DesginToolChanged with
		/// both the new and the previous tool.
		/// </summary>
		public DesignToolType CurrentTool {
			get { return _currentTool; }
			set {
				if (value != _currentTool) {
					var previousTool = _currentTool;
					_currentTool = value;

					// With RevertToSelectorTool on, picking a tool flagged as a default tool makes
					// it the manager's DefaultTool, which HandleOpResult returns to after every
					// finished op.
					if (_designMngr.RevertToSelectorTool && CurrentDesignTool.IsDefaultTool) {
						_designMngr.DefaultTool = _currentTool;
					}

					if (_currentUiOp != null) {
						_currentUiOp.Cancel(OpCancelReason.ToolChange);
					}

					_currentUiOp = CreateToolOp(_currentTool);
					DesginToolChanged?.Invoke(this, new DesignToolChangedEventArgs(_currentTool, previousTool));
				}
			}
		}

		// Begin MainWindow event overrides

		public override void OnStart(ApplicationMode prevMode)
		{
			// Clears focus so no atom keeps keyboard input from the previous mode before the pages
			// are reverted.
			_owner.MainWindow.Focus = null;

			// Revert all pages to disk contents
			foreach (Page p in _owner.MainWindow.GetOpenPages()) {
				p.Revert();
			}

			// Goes through the setter, so a different tool cancels and replaces the leftover op;
			// if the default tool is already current, the existing op is kept untouched.
			CurrentTool = _designMngr.DefaultTool;
		}

		/// <summary>
		/// The op is cancelled first so an uncommitted edit-in-place rolls back while its atom is
		/// still selected; selections are then dropped with notification but without redraw, and
		/// the cursor is reset.
		/// </summary>
		public override void OnStop(ApplicationMode newMode)
		{
			// If there's an uncommitted edit-in-place, roll it back, now.
			CancelCurOp(OpCancelReason.ModeChanged);

			// Kill any selections
			SelectionsRemoveAll(true, false);

			// This updates our cached version
			CursorSet(Default);
		}

		public override void OnPrePageChanged(Page curPage, bool isUndoRedo)
		{
			// Undo/redo swaps page contents, so an open edit-in-place is ended without saving
			// before the op is cancelled and the selection dropped; listeners are not notified
			// here because OnPostPageChanged rebuilds and notifies.
			if (isUndoRedo) {
				CompleteOpenEditInPlace(false);
			}
			CancelCurOp(OpCancelReason.PageChanged);
			SelectionsRemoveAll(false);
		}

		public override void OnPostPageChanged(Page newPage, bool isUndoRedo)
		{
			// Rebuilds the list from atoms still flagged Selected in the new tree, which is how a
			// selection survives undo and redo.
			SelectionsRebuild(_owner.MainWindow, true, true);

			if (!isUndoRedo) {
				// The scan-order op keeps a running counter, so a fresh op is created to start
				// numbering again on the new page.
				if (newPage != null && _currentTool == DesignToolType.ScanOrder) {
					// Reset the scan order counter.
					_currentUiOp = CreateToolOp(_currentTool);
				}

				// Create the initial undo point...
				if (_owner.MainWindow.CurrentPage != null && _owner.UndoStack.Size == 0) {
					SetUndoPoint(_currentUiOp.Name, null);
				}

				if (newPage != null) {
					// A page seen for the first time gets a state with no zoom and is fitted to
					// the screen; later visits restore the recorded scale.
					if (!_designPageState.TryGetValue(newPage.PageId, out var pageState)) {
						pageState = new DesignModePageState();
						_designPageState.Add(newPage.PageId, pageState);
					}

					if (pageState.Zoom.HasValue) {
						Zoom(pageState.Zoom.Value);
					} else {
						OnMenuFitScreen();
					}
				}
			}
		}

		public override void OnChildTransformChanged(Atom.Atom child, AtomTransformType type)
		{
			// Selection frames follow the page's transform before the op hears about the change.
			if (child == _owner.MainWindow.CurrentPage) {
				_selectionList.Update(_owner.MainWindow);
			}

			if (_currentUiOp != null) {
				_currentUiOp.OnChildTransformChanged(child, type);
			}
		}

		public override void OnPopupChanged(Page popup, bool opened)
		{
			// Opening or closing a popup is treated like a page change: the op is cancelled and
			// the selection dropped silently.
			CancelCurOp(OpCancelReason.PageChanged);
			SelectionsRemoveAll(false);
		}

		public void OnPropertyChange(IEnumerable<PelteMex.Atom.Atom> changedObjects, PropertyUndoType undoType)
		{
			// A null list returns before anything else, so styles are not refreshed and no undo
			// point is made.
			if (changedObjects == null) {
				return;
			}

			// Restyles the selection and notifies listeners, then marks the page of every changed
			// atom dirty.
			SelectionsUpdate(true);
			foreach (var atom in changedObjects) {
				MakeDirty(atom);
			}

			// Replace overwrites the current undo frame with a snapshot of the top page, merging
			// the change into the existing step; Insert pushes a new "Property Change" point; any
			// other undo type leaves the stack alone.
			if (undoType == PropertyUndoType.Replace) {
				UpdateUndoPoint();
			} else if (undoType == PropertyUndoType.Insert) {
				SetUndoPoint("Property Change", null);
			}
		}

		public override bool OnModeSwitch(ApplicationMode newMode)
		{
			if (_owner.MainWindow.CurrentPage == null) { // No page, no problem
				return true;
			}

			// The switch is always allowed; with a page open, an edit-in-place is first asked to
			// end without saving.
			CompleteOpenEditInPlace(false); // This is just about letting a dynamic edit-in-place op terminate if it can
			return true;
		}

		/// <summary>
		/// Acts only when the current op is an edit-in-place with a live editor. A MessageWindow
		/// that reports it cannot end yet keeps the op running and nothing changes. Otherwise the
		/// page is marked dirty either way; doSave true commits the text and reports EndOp, which
		/// records an undo point if DidEdit is set, while false cancels as if Escape were pressed
		/// and reports Finished, with no undo point. Both paths end in HandleOpResult, which
		/// installs a fresh op for the default tool.
		/// </summary>
		public void CompleteOpenEditInPlace(bool doSave)
		{
			if (_currentUiOp is UiEditInPlaceOp op && op.Editor != null) {
				if (op.Editor is MessageWindow win && !win.CanEndEditInPlace) {
					return;
				}

				var page = op.Atom.PageOf();
				if (page != null) {
					page.IsDirty = true;
				}

				if (doSave) {
					op.EndEdit();
					HandleOpResult(OpResult.EndOp, null);
				} else {
					op.Cancel(OpCancelReason.EscapePressed);
					HandleOpResult(OpResult.Finished, null);
				}
			}
		}

		/// <summary>
		/// Unlike CancelCurOp, this also reports Finished, so the cancelled op is replaced by a new
		/// default-tool op and focus is taken.
		/// </summary>
		public void CancelCurrentOp(OpCancelReason reason)
		{
			if (_currentUiOp != null) {
				_currentUiOp.Cancel(reason);
				HandleOpResult(OpResult.Finished, null);
			}
		}

		// Input Events

		public override void OnMouseDown(MouseEventArgs e)
		{
			if (_currentUiOp == null) {
				return;
			}

			// Focus is taken before forwarding so keys typed right after the click reach the
			// designer.
			Focus();
			// Every input handler uses this pattern: the lambda returns the op's result paired
			// with the newOp the op may fill through ref when it escalates; the point is converted
			// to page coordinates before the op sees it.
			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnMouseDown(ScreenToPage(e), ref newOp), newOp);
			});
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if (_currentUiOp == null) {
				return;
			}

			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnMouseMove(ScreenToPage(e), ref newOp), newOp);
			});
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			if (_currentUiOp == null) {
				return;
			}

			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnMouseUp(ScreenToPage(e), ref newOp), newOp);
			});
		}

		public override void OnMouseDoubleClick(MouseEventArgs e)
		{
			if (_currentUiOp == null) {
				return;
			}

			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnMouseDoubleClick(ScreenToPage(e), ref newOp), newOp);
			});
		}

		public override void OnMouseWheel(MouseEventArgs e)
		{
			if (_currentUiOp == null) {
				return;
			}

			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnMouseWheel(ScreenToPage(e), ref newOp), newOp);
			});
		}

		// If atleast two things are selected, then using field keys to leave a field can
		// result in the Edit MessageWindow being deleted to late or not at all              
		// if the currently miss placed deleted mesage window has focus.

		private Atom.Atom GetBypassAtom(KeyEventArgs e)
		{
			if (_selectionList.Count != 1 || !IsBypassKey(e)) {
				return null;
			}

			MessageWindow mw = _selectionList[0].Atom as MessageWindow;

			if (mw != null) {
				if (mw.EditMode == MessageWindowEditMode.Sentence || mw.EditMode == MessageWindowEditMode.Symbol) {
					if (mw.AcceptsFocusNow()) {
						return mw;
					}
				}
			}

			return null;
		}

		private bool IsBypassKey(KeyEventArgs e)
		{
			// A null argument, used by key presses and system buttons, always counts as a bypass.
			if (e == null) {
				return true;
			}

			// Plain Escape and plain Return are not bypasses and go to the op, e.g. to end the
			// edit; Ctrl+Escape and Shift+Return are passed on to the window.
			if (e.KeyCode == Keys.Escape && ((int)ModifierKeys & (int)Keys.Control) != (int)Keys.Control) {
				return false;
			}

			if (e.KeyCode == Keys.Return && ((int)ModifierKeys & (int)Keys.Shift) != (int)Keys.Shift) {
				return false;
			}

			return true;
		}

		private void EditInPlaceUndoUpdate()
		{
			if (_currentUiOp == null) {
				return;
			}

			UiEditInPlaceOp uiOpEditInPlace = _currentUiOp as UiEditInPlaceOp;

			if (uiOpEditInPlace == null) {
				return;
			}

			// Flags the edit-in-place as changed, so when it ends with EndOp, HandleOpResult
			// records an undo point for the typed text.
			uiOpEditInPlace.DidEdit = true;
		}

		public override async void OnKeyDown(KeyEventArgs e)
		{
			// A focused message window being edited gets the key directly and the op never sees
			// it.
			Atom.Atom bypassAtom = GetBypassAtom(e);

			if (bypassAtom != null) {
				bypassAtom.OnKeyDown(e);
				return;
			}

			if (_currentUiOp == null) {
				return;
			}

			// Awaited before the op gets the key. If this starts an edit-in-place, the lambda
			// below reads _currentUiOp when it runs, so the same key is delivered to the new edit
			// op.
			await MaybeStartEditingLabel(e);
			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnKeyDown(e, ref newOp), newOp);
			});
		}

		public override void OnKeyPress(KeyPressEventArgs e)
		{
			// Key presses always count as bypass keys, so every typed character reaches an
			// editable message window, after DidEdit is set so the edit earns an undo point.
			Atom.Atom bypassAtom = GetBypassAtom(null);

			if (bypassAtom != null) {
				EditInPlaceUndoUpdate();
				bypassAtom.OnKeyPress(e);
				return;
			}

			if (_currentUiOp == null) {
				return;
			}

			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnKeyPress(e, ref newOp), newOp);
			});
		}

		public override void OnKeyUp(KeyEventArgs e)
		{
			Atom.Atom bypassAtom = GetBypassAtom(e);

			if (bypassAtom != null) {
				bypassAtom.OnKeyUp(e);
				return;
			}

			if (_currentUiOp == null) {
				return;
			}

			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnKeyUp(e, ref newOp), newOp);
			});
		}

		/// <summary>
		/// Function Undo.
		/// </summary>
		public bool Undo()
		{
			// A missing undo stack counts as nothing restored; only a successful restore marks the
			// current page dirty.
			var undoStateRestored = _owner.UndoStack?.Back() ?? false;
			var mainWindowPage = _owner.MainWindow.CurrentPage;

			if (mainWindowPage != null && undoStateRestored) {
				mainWindowPage.IsDirty = true;
			}

			return undoStateRestored;
		}

		/// <summary>
		/// Function Redo.
		/// </summary>
		public bool Redo()
		{
			var redoStateRestored = _owner.UndoStack?.Forward() ?? false;
			var mainWindowPage = _owner.MainWindow.CurrentPage;

			if (mainWindowPage != null && redoStateRestored) {
				mainWindowPage.IsDirty = true;
			}

			return redoStateRestored;
		}

		// Designer: Supported System Buttons
		// 
		// POINTER GROUP
		// EnterSelectionDesignerMode, EnterCreateDesignerMode
		// PanToolDesignSysButton, ZoomInSysButton, NormalSizeSysButton, FitSysButton
		// 
		// EDIT GROUP
		// Undo, Redo, Cut, Copy, Paste, Delete, StyleCopy, StylePaste
		// 
		// ARRANGE GROUP
		// GroupItems, SetVerticalSpacing, SetHorizontalSpacing, 
		// SendToBack, BringToFront, SendBackward, BringForward
		// FlipVertical, FlipHorizontal, Rotate, RotateClockwise, RotateCounterClockwise
		// 
		// ALIGN GROUP
		// AlignTop, AlignVCenter, AlignLeft, AlignHCenter, AlignRight, AlignBottom
		// CenterPosition, SnapToGrid, SizeToGrid
		// 
		// SHAPE GROUP
		// MatchSize, FitSize
		// 
		// PROPERTIES GROUP
		// EditProperties, SetLabel
		// 
		// GADGET GROUP
		// CreateShortcut, AddToGadgets, EditSymbol
		// 
		// EXIT GROUP
		// ApplyToPage, Cancel
		//
		// BUTTONS GROUP
		// NextButton, PreviousButton, SelectAll, DeselectAll
		public override void OnSysButtonDown(SysButton eBtn)
		{
			// A message window being edited takes every system button, including Undo and Redo.
			Atom.Atom bypassAtom = GetBypassAtom(null);

			if (bypassAtom != null) {
				bypassAtom.OnSysButtonDown(eBtn);
				return;
			}

			// Undo/Redo, save, navigation, select-all and alignment buttons are handled here;
			// anything else is offered to the current op.
			switch (eBtn) {
				// selection
				case SysButton.Undo:
					Undo();
					break;

				case SysButton.Redo:
					Redo();
					break;

				case SysButton.ApplyToPage:
					SaveOpenPages();
					break;

				case SysButton.NextButton:
					SelectNext();
					break;

				case SysButton.PreviousButton:
					SelectPrevious();
					break;

				case SysButton.SelectAll:
					SelectAll();
					break;

				case SysButton.DeselectAll:
					DeselectAll();
					break;

				case SysButton.AlignHCenter:
					OnHCenterAlign();
					break;

				case SysButton.AlignVCenter:
					OnVCenterAlign();
					break;

				case SysButton.AlignLeft:
					OnLeftAlign();
					break;

				case SysButton.AlignRight:
					OnRightAlign();
					break;

				case SysButton.AlignTop:
					OnTopAlign();
					break;

				case SysButton.AlignBottom:
					OnBottomAlign();
					break;

				case SysButton.CenterPosition:
					OnCenterAlign();
					break;

				case SysButton.SnapToGrid:
					OnGridAlign();
					break;

				default:
					if (_currentUiOp != null) {
						InvokeAndHandleOpResult(() =>
						{
							IOp newOp = null;
							return (_currentUiOp.OnSysButtonDown(eBtn, ref newOp), newOp);
						});
					}
					break;
			}
		}

		public override void OnSysButtonUp(SysButton eBtn)
		{
			// Button-up goes only to a bypass window; ops never receive it.
			Atom.Atom bypassAtom = GetBypassAtom(null);

			if (bypassAtom != null) {
				bypassAtom.OnSysButtonUp(eBtn);
				return;
			}
		}

		public void SaveOpenPages()
		{
			// Commits an open edit-in-place first so its text is part of what gets saved.
			CompleteOpenEditInPlace(true);

			// Only dirty pages are saved, and the UI hears about each one separately.
			foreach (var page in _openPageManager.GetOpenPages().Where(p => p.IsDirty)) {
				page.Save();
				_appUi.PageUpdated(page);
			}

			// just in case
			_appUi.OnEditStatusChanged(Owner.MainWindow, false);
		}

		public bool HasUnsavedChanges()
		{
			// True as soon as any open page is dirty; an empty page list gives false.
			return _openPageManager.GetOpenPages().Any(p => p.IsDirty);
		}

		public void AlignAtom(AlignmentType alignmenType)
		{
			// Same path as the align menu items: the alignment runs as a one-shot op through
			// SpawnNewOp.
			SpawnNewOp(new AlignmentOp(this, alignmenType));
		}

		private Atom.Atom GetNextSelectedItem()
		{
			// Atoms come in reading order (top, then left). The atom after the first selection is
			// returned, wrapping to the first atom when the selection is the last atom, is absent,
			// or nothing is selected. With A, B, C and B selected the result is C; with C selected
			// the loop stops at B and A is returned.
			var atoms = GetSortedAtoms();
			if (atoms == null || atoms.Count == 0) {
				return null;
			}

			if (_selectionList.Count == 0) {
				return atoms[0];
			}

			Atom.Atom atom = _selectionList[0].Atom;

			if (atom == null) {
				return atoms[0];
			}

			for (int i = 0; i < atoms.Count - 1; ++i) {
				if (atoms[i] == atom) {
					return atoms[i + 1];
				}
			}

			return atoms[0];
		}

		public void SelectNextBlankButton(Atom.Atom atom)
		{
			// Selects the next blank button in reading order after the given atom, replacing the
			// selection, and leaves the selection alone when there is none.
			var atoms = GetSortedAtoms();

			if (atoms == null || atoms.Count == 0) {
				return;
			}

			int start;

			// A null atom, or one not found in the list, starts the search at index 0.
			if (atom == null) {
				start = 0;
			} else {
				start = -1;

				for (int i = 0; i < atoms.Count; ++i) {
					if (atoms[i] == atom) {
						start = i + 1;
						break;
					}
				}

				if (start < 0) {
					start = 0;
				}
			}

			for (int i = start; i < atoms.Count; ++i) {
				if (atoms[i].IsBlankButton()) {
					SelectionAdd(atoms[i], false, true);
					return;
				}
			}

			// Wraps around only up to just before the given atom: for an atom at index 2, start is
			// 3 and indexes 0 and 1 are checked, so the atom itself is never chosen again.
			for (int i = 0; i < start - 1; ++i) {
				if (atoms[i].IsBlankButton()) {
					SelectionAdd(atoms[i], false, true);
					return;
				}
			}
		}

		private Atom.Atom GetPrevSelectedItem()
		{
			// Mirror of GetNextSelectedItem: the atom before the first selection is returned,
			// wrapping to the last atom. With A, B, C and A selected the loop never matches at
			// index 0, so C is returned.
			var atoms = GetSortedAtoms();

			if (atoms == null || atoms.Count == 0) {
				return null;
			}

			int last = atoms.Count - 1;

			if (_selectionList.Count == 0) {
				return atoms[last];
			}

			Atom.Atom atom = _selectionList[0].Atom;

			if (atom == null) {
				return atoms[last];
			}

			for (int i = 1; i < atoms.Count; ++i) {
				if (atoms[i] == atom) {
					return atoms[i - 1];
				}
			}

			return atoms[last];
		}

		private List<Atom.Atom> GetSortedAtoms()
		{
			// No top page gives null, which callers treat like an empty list.
			if (_owner.MainWindow.TopPage == null) {
				return null;
			}

			List<Atom.Atom> atomList = new List<Atom.Atom>();
			_owner.MainWindow.TopPage.RecurAddingDesignModeAtoms(ref atomList);
			// Orders by top edge, then left edge: an atom at top 10, left 200 comes before one at
			// top 20, left 5. Atoms with the same top and left have no defined order.
			atomList.Sort((Atom.Atom a, Atom.Atom b) =>
			{
				Rectangle ar = a.ScreenRect;
				Rectangle br = b.ScreenRect;
				var dtop = ar.Top - br.Top;

				if (dtop != 0) {
					return dtop;
				}

				return ar.Left - br.Left;
			});
			return atomList;
		}

		private bool TextEditInPlaceType(Atom.Atom atom)
		{
			// Labels and message windows of any subtype take text.
			if (atom is Label || atom is MessageWindow) {
				return true;
			}

			if (!(atom is Button)) {
				return false;
			}

			// Custom FreeformButtons accept text input.
			if (atom.GetType() == typeof(FreeformButton)) {
				return true;
			}

			// The standard message elements accept text input as well, but no other derivative types do.
			if (atom.GetType() != typeof(Button)) {
				return false;
			}

			var button = atom as Button;
			return button != null && ((button.ButtonType == ButtonType.Sentence) || (button.ButtonType == ButtonType.Symbol));
		}

		private async Task MaybeStartEditingLabel(KeyEventArgs e)
		{
			// Delete is left to the op so deletion is never mistaken for typing.
			if (e.KeyCode == Keys.Delete) {
				return;
			}

			// Make sure these only apply if there's one, editable text atom in our selections & nothing is being edited.
			if (_currentUiOp is UiEditInPlaceOp && ((UiEditInPlaceOp)_currentUiOp).Editor != null ||
				_selectionList.Count != 1 ||
				!TextEditInPlaceType(_selectionList[0].Atom)) {
				if (!IsOpenSymbolKey(e)) {
					return;
				}
			}

			// A printable key with no Ctrl starts an edit-in-place on the selected atom; when the
			// op can be created, the editor is emptied and given the atom's text format, so typing
			// replaces the label in the same style.
			if (IsStartEditInPlaceKey(e)) {
				IOp op;

				if ((op = MakeEditInPlaceOp(_selectionList[0].Atom, new System.Drawing.Point(-1, -1), false)) != null) {
					var editInPlaceOp = op as UiEditInPlaceOp;
					var atom = editInPlaceOp.Atom;

					if (atom != null) {

						var textFormat = atom.GetTextFormattingStyle();

						var mw = editInPlaceOp.Editor as MessageWindow;

						if (mw != null) {
							mw.Clear();
							mw.SetAllTextFormat(textFormat);
						}
					}

					// Escalating with a UiOp makes it the current op directly, with no undo point;
					// OnKeyDown then delivers this key to it.
					HandleOpResult(OpResult.Escalate, op);
					return;
				}
			}

			// Formatting is reached only when the key did not start an edit, e.g. Ctrl+B, since a
			// plain letter starts editing above.
			if (IsFormattingKey(e)) {
				ApplyFormatting(_selectionList[0].Atom, e);
				SelectionChangeNotify();
			} else if (IsOpenSymbolKey(e)) {
				// Enter opens the symbol picker for a single button and then moves the selection
				// on to the next blank button.
				if (_selectionList.Count == 1) {
					await TryOpenSymbol();
					SelectNextBlankButton(_selectionList[0].Atom);
				}
			} else if (e.KeyCode == Keys.Tab) { // Tab functionality in Designer, puts the focus onto the next blank button
				SelectNextBlankButton(_selectionList[0].Atom);
			}
		}

		public IOp MakeEditInPlaceOp(Atom.Atom atom, Point point, bool dynamic)
		{
			UiEditInPlaceOp op = new UiEditInPlaceOp(this, atom, point, dynamic);
			// Returns null when the op aborts at once, which callers test before using it.
			if (op.AbortImmediately) {
				op = null;
			}

			return op;
		}

		public void DeleteSelected()
		{
			OnDelete();
		}

		private void SelectAll()
		{
			Page page = _owner.MainWindow.TopPage;

			// The page is selected alone, replacing the current selection, and SelectContentsOp is
			// spawned while it is the only selection.
			if (page != null) {
				SelectionAdd(page, false, false);
				OnSelectContents();
			}
		}

		private void DeselectAll()
		{
			Page page = _owner.MainWindow.TopPage;

			if (page != null) {
				// Selecting the page without appending clears every other selection; the page
				// itself ends up selected.
				SelectionAdd(page, false, true);
			}
		}

		private void SelectNext()
		{
			var atom = GetNextSelectedItem();

			if (atom != null) {
				// Commits and saves an open edit before moving, so typed text is kept when
				// navigating.
				CompleteOpenEditInPlace(true);
				SelectionAdd(atom, false, true);
			}
		}

		private void SelectPrevious()
		{
			var atom = GetPrevSelectedItem();

			if (atom != null) {
				CompleteOpenEditInPlace(true);
				SelectionAdd(atom, false, true);
			}
		}

		private bool IsOpenSymbolKey(KeyEventArgs e)
		{
			return e.KeyCode == Keys.Enter;
		}

		private bool IsFormattingKey(KeyEventArgs e)
		{
			// Which of these keys actually format also depends on IsStartEditInPlaceKey being
			// checked first in MaybeStartEditingLabel; the open-bracket key counts only with
			// Control held.
			switch (e.KeyCode) {
				case Keys.B:
				case Keys.I:
				case Keys.U:
					return true;

				case Keys.OemOpenBrackets:
					return e.Control;

				case Keys.Oem6:
					return true;
			}

			return false;
		}

		private bool IsStartEditInPlaceKey(KeyEventArgs e)
		{
			// The key code is cast straight to a character, so Keys.A (65) reads as 'A', a letter,
			// and starts editing.
			if (!char.IsLetterOrDigit((char)e.KeyCode) && !char.IsPunctuation((char)e.KeyCode)) {
				return false;
			}

			// Hack for the Symbol button...if we keyboard-start the edit, it ends the edit-in-place in a weird place.
			if ((int)e.KeyCode == 187 || (int)e.KeyCode == 189) {
				return false;
			}

			// Ctrl combinations are left to the formatting shortcuts.
			if (e.Control) {
				return false;
			}

			return true;
		}

		private async Task TryOpenSymbol()
		{
			if (_selectionList.Count != 1) {
				return;
			}

			var atom = _selectionList[0].Atom;

			// Only a single Button whose DoAutoSymbol returns true is handled; an open edit is
			// committed first so the query uses the button's current Text.
			if (atom is Button button && button.DoAutoSymbol()) {
				CompleteOpenEditInPlace(true);
				var result = await _appUi.QuerySymbol(button.Text, _owner.MainWindow.MediaManager);

				// Cancelling the picker leaves the button unchanged and the page clean; otherwise
				// the symbol is assigned, listeners are notified and the page is marked dirty.
				if (result.Result != QueryResult.Cancel) {
					button.SymbolRef = result.SymbolRef;
					SelectionChangeNotify();
					MakeDirty(button);
				}
			}
		}

		private void ApplyFormatting(Atom.Atom atom, KeyEventArgs e)
		{
			// Only Button and Label fonts are changed; other atom types return untouched.
			FontDescr font = null;

			if (atom is Button) {
				font = ((Button)atom).Font;
			} else if (atom is Label) {
				font = ((Label)atom).Font;
			} else {
				return;
			}

			switch (e.KeyCode) {
				case Keys.B:
					font = ToggleFontStyle(font, AtomFontStyle.Bold);
					break;

				case Keys.I:
					font = ToggleFontStyle(font, AtomFontStyle.Italic);
					break;

				case Keys.U:
					font = ToggleFontStyle(font, AtomFontStyle.Underline);
					break;

				case Keys.OemOpenBrackets:
					if (((int)ModifierKeys & (int)Keys.Control) != (int)Keys.Control) {
						break;
					}

					font = ChangeFontSize(font, -1);
					break;

				case Keys.Oem6:
					font = ChangeFontSize(font, 1);
					break;

				default:
					return; // don't want to make undo point & make atom(page) dirty when no font change occurs
			}

			// FontDescr values are replaced with new instances and written back, never modified in
			// place.
			if (atom is Button) {
				((Button)atom).Font = font;
			} else if (atom is Label) {
				((Label)atom).Font = font;
			}

			MakeDirty(atom);
		}

		private FontDescr ToggleFontStyle(FontDescr font, AtomFontStyle fontStyle)
		{
			var style = font.Style;

			// Flips a single style flag: toggling Bold on Bold|Italic gives Italic; on Italic it
			// gives Bold|Italic.
			if ((style & fontStyle) != 0) {
				style &= ~fontStyle;
			} else {
				style |= fontStyle;
			}

			return new FontDescr(font.Name, font.PtSize, style);
		}

		private FontDescr ChangeFontSize(FontDescr font, float amount)
		{
			var newPtSize = font.PtSize + amount;

			// An out-of-range step returns the same font: 96 + 1 = 97 is refused, and so is 4.5 −
			// 1 = 3.5, even though 4 would be allowed.
			if (newPtSize < _minFontSize || newPtSize > _maxFontSize) {
				return font;
			}

			return new FontDescr(font.Name, font.PtSize + amount, font.Style);
		}

		public override void OnDragEnter(DragEventArgs e)
		{
			// Ops without drag-drop support leave the event to the base handler.
			if (_currentUiOp == null || !_currentUiOp.SupportDragDrop()) {
				base.OnDragEnter(e);
				return;
			}

			// The op gets a converted copy of the arguments, so the effect it chooses is copied
			// back onto the caller's arguments afterwards.
			DragEventArgs transformArgs = ScreenToPage(e);
			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnDragEnter(transformArgs, ref newOp), newOp);
			});
			e.Effect = transformArgs.Effect;
		}

		public override void OnDragOver(DragEventArgs e)
		{
			if (_currentUiOp == null || !_currentUiOp.SupportDragDrop()) {
				base.OnDragOver(e);
				return;
			}

			DragEventArgs transformArgs = ScreenToPage(e);
			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnDragOver(transformArgs, ref newOp), newOp);
			});
			e.Effect = transformArgs.Effect;
		}

		public override void OnDragDrop(DragEventArgs e)
		{
			if (_currentUiOp == null || !_currentUiOp.SupportDragDrop()) {
				base.OnDragDrop(e);
				return;
			}

			DragEventArgs transformArgs = ScreenToPage(e);
			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnDragDrop(transformArgs, ref newOp), newOp);
			});
			e.Effect = transformArgs.Effect;
		}

		public override void OnDragLeave(EventArgs e)
		{
			// Leaving carries no position, so the arguments are passed on without conversion.
			if (_currentUiOp == null || !_currentUiOp.SupportDragDrop()) {
				base.OnDragLeave(e);
				return;
			}

			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnDragLeave(e, ref newOp), newOp);
			});
		}

		public override void OnLostFocus()
		{
			if (_currentUiOp == null) {
				return;
			}

			// Losing focus is forwarded like any input, so the op can end or cancel itself and its
			// result is handled as usual.
			InvokeAndHandleOpResult(() =>
			{
				IOp newOp = null;
				return (_currentUiOp.OnLostFocus(ref newOp), newOp);
			});
		}

		/// <summary>
		/// Function GetParentAtom.
		/// </summary>
		protected internal Atom.Atom GetParentAtom(Point p, out Point clientOfs)
		{
			// Finds the atom under the screen point that can hold children and accept drops. The
			// point is mapped into that atom's space and its client origin subtracted: mapped
			// (120, 80) with a client rect at (10, 20) gives a client offset of (110, 60). With no
			// hit, the offset is (0, 0) and null is returned.
			Atom.Atom hitTestAtom = HitTest(p, Capability.CanHaveChildren | Capability.Droppable);

			if (hitTestAtom != null) {
				Point p2 = p;
				Atom.Atom.MapPoint(null, false, hitTestAtom, false, ref p2);

				Rectangle ac = hitTestAtom.ClientRect;
				p2.X -= ac.X;
				p2.Y -= ac.Y;

				clientOfs = p2;

				// OK, now:
				// the screen point "p" corresponds to the client point "pc"
				// in the atom "hitTestAtom"
				// ...which can be used in the 'AtomAdd' method, below:
				return hitTestAtom;
			}

			clientOfs = new Point();
			return null;
		}

		/// <summary>
		/// Function AtomAdd.
		/// </summary>
		protected internal bool AtomAdd(Atom.Atom atom, Point p, bool bSelect)
		{
			// Any kind of parent may be used, the selection replaces the old one, and listeners
			// are notified.
			return AtomAdd(atom, p, false, bSelect, false, true);
		}

		/// <summary>
		/// Function AtomAdd.
		/// </summary>
		protected internal bool AtomAdd(Atom.Atom atom, Point p, bool bOnlyParentToPage, bool bSelect, bool bAppend, bool bNotify)
		{
			AtomOpen newParent;

			// bOnlyParentToPage limits the search to Page atoms that accept the child; otherwise
			// any pasteable parent qualifies. The hit is cast to AtomOpen.
			if (bOnlyParentToPage) {
				newParent = (AtomOpen)HitTestForPage(p, Capability.NoCapabilities, atom);
			} else {
				newParent = (AtomOpen)HitTestForParent(p, Capability.NoCapabilities, atom, null);
			}

			// With no parent found nothing is added and false tells the caller.
			if (newParent == null) {
				return false;
			}

			AtomAdd(atom, p, newParent, bSelect, bAppend, bNotify);
			return true;
		}

		/// <summary>
		/// Function AtomAdd.
		/// </summary>
		protected internal void AtomAdd(Atom.Atom atom, Point p, AtomOpen newParent, bool bSelect, bool bAppend, bool bNotify)
		{
			// Snapping happens in page space and the result goes back to screen space: with a grid
			// of 10 at scale 1 and no offset, (23, 47) becomes (20, 50). The parent chooses where
			// to insert from a rectangle of the atom's size at that point.
			p = ScreenToPage(p);
			SnapToGrid(ref p);
			PointF pfD = PageToScreenF(p);

			if (newParent != null) {
				RectangleF rect = new RectangleF(pfD, atom.BoundingBox.Size);
				AtomInsertPos insert = newParent.GetInsertPos(rect);
				newParent.InsertAtPos(atom, insert, atom.Parent);
			}

			atom.MainWindow.Invalidate();

			// The atom is selected only when it was actually given a parent.
			if (bSelect && newParent != null) {
				SelectionAdd(atom, bAppend, bNotify, true);
			}
		}

		/// <summary>
		/// Function HitTest.
		/// </summary>
		protected internal Atom.Atom HitTest(Point point, Capability eCapabilities)
		{
			return _targetAtom.HitTest(point, eCapabilities);
		}

		/// <summary>
		/// Function HitTestForParent.
		/// </summary>
		protected internal Atom.Atom HitTestForParent(Point point, Capability eCapabilities, Atom.Atom child, Atom.Atom.AtomCallbackDelegate eligibleParent)
		{
			// CanPaste is always added to the requested capabilities.
			return UiOp.HitTestForParent(_targetAtom, point, eCapabilities | Capability.CanPaste, child, eligibleParent);
		}

		/// <summary>
		/// Function HitTestForPage.
		/// </summary>
		protected internal Atom.Atom HitTestForPage(Point point, Capability eCapabilities, Atom.Atom child)
		{
			Point hitPoint = new Point();
			// Accepts only Page atoms that can take this child; the hit point it returns is
			// discarded.
			return _targetAtom.HitTest(point, ref hitPoint, eCapabilities | Capability.CanHaveChildren | Capability.Droppable, 0, atom =>
			{
				return (atom as Page != null) && atom.CanAddChild(child);
			});
		}
		public void SetLabelTextSelection(bool select) { }
		protected bool SelectionValidateChildren(Atom.Atom atom)
		{
			// Walks the atom's whole subtree depth-first, deselecting every selected descendant
			// with redraw but without notification; the returned flag reports only whether a
			// direct child was deselected.
			bool bDeselect = false;

			if (atom.HasChildren) {
				var children = ((AtomOpen)atom).Children;
				for (int i = 0; i < children.Count; ++i) {
					// Validate the child
					if (children[i].Selected && SelectionRemove(children[i], false, true)) {
						bDeselect = true;
					}

					// Recursively validate its children
					SelectionValidateChildren(children[i]);
				}
			}

			return bDeselect;
		}

		/// <summary>
		/// Function SelectionValidate.
		/// </summary>
		protected void SelectionValidate(Atom.Atom atom)
		{
			// Keeps the selection from holding an atom together with any ancestor or descendant of
			// it, and notifies only when something was actually deselected.
			if (atom == null) {
				return;
			}

			bool bDeselect = false;

			// Make sure none of our parents are selected
			for (Atom.Atom parent = atom.Parent; parent != null; parent = parent.Parent) {
				if (parent.Selected && SelectionRemove(parent, false, true)) {
					bDeselect = true;
				}
			}

			// Make sure none of our children are selected
			if (SelectionValidateChildren(atom)) {
				bDeselect = true;
			}

			SelectionChangeNotify(bDeselect);
		}

		/// <summary>
		/// Function SelectionAdd.
		/// </summary>
		public DesignSelection SelectionAdd(Atom.Atom atom, bool bAppend, bool bDraw)
		{
			// Convenience overload that always notifies listeners.
			return SelectionAdd(atom, bAppend, true, bDraw);
		}

		/// <summary>
		/// Function SelectionAdd.
		/// </summary>
		public DesignSelection SelectionAdd(Atom.Atom atom, bool bAppend, bool bNotify, bool bDraw)
		{
			// Deselect everything, if not appending
			if (!bAppend) {
				// Without append the whole selection is cleared first, so reselecting an already
				// selected atom succeeds, and a null atom just clears the selection without
				// notifying.
				SelectionsRemoveAll(false, bDraw);
			} else {
				SetLabelTextSelection(false);
			}

			// Don't select atom that is null or already selected
			if (atom == null || _selectionList.Contains(atom)) {
				return null;
			}

			if (bAppend) {
				SelectionValidate(atom);
			}

			atom.Selected = true;
			// The style is chosen from the count before adding, so the first atom in an empty list
			// gets a First* frame.
			SelectionFrameStyle style = GetSelectionStyle(atom, _selectionList.Count);
			DesignSelection sel = _selectionList.Add(style, atom);

			SetLabelTextSelection(true);

			if (sel != null && bDraw) {
				SelectionInvalidate(sel);
			}

			SelectionChangeNotify(bNotify);
			return sel;
		}
		private SelectionFrameStyle GetSelectionStyle(Atom.Atom atom, int index)
		{
			// Edit-in-place draws no selection frames; sizable atoms get resize handles, and index
			// 0 gets the First variant, e.g. a second sizable atom gets SelectionResize.
			if (_currentUiOp is UiEditInPlaceOp) {
				return SelectionFrameStyle.None;
			}

			if (atom.HasCapability(Capability.Sizable)) {
				if (index != 0) {
					return SelectionFrameStyle.SelectionResize;
				}

				return SelectionFrameStyle.FirstSelectionResize;
			}

			if (index != 0) {
				return SelectionFrameStyle.Selection;
			}

			return SelectionFrameStyle.FirstSelection;
		}

		/// <summary>
		/// Function SelectionAdd.
		/// </summary>
		protected internal bool SelectionAdd(Rectangle rect, Capability eCapabilities, bool bAppend, bool bDraw)
		{
			// The type filter is the atom base class, so any atom type can be picked up by the
			// rectangle.
			return SelectionAdd(rect, typeof(Atom.Atom), eCapabilities, bAppend, bDraw);
		}

		/// <summary>
		/// Function SelectionAdd.
		/// </summary>
		protected internal bool SelectionAdd(Rectangle rect, Type type, Capability eCapabilities, bool bAppend, bool bDraw)
		{
			if (!bAppend) {
				SelectionsRemoveAll(false, bDraw);
			}

			// The manager's SelectionType picks crossing or enclosing rules. Matching atoms must
			// be the given type or a subclass and are appended one at a time without notifying.
			int nMatches = _targetAtom.HitTest(rect, eCapabilities, _designMngr.SelectionType == SelectionType.Crossing,
				atom =>
				{
					Type atomType = atom.GetType();

					if (atomType != type && !atomType.IsSubclassOf(type)) {
						return false;
					}

					return SelectionAdd(atom, true, false, bDraw) != null;
				});

			// Notify the owner
			SelectionChangeNotify(!bAppend || nMatches > 0);
			return (nMatches > 0);
		}

		/// <summary>
		/// Function SelectionRemove.
		/// </summary>
		protected internal bool SelectionRemove(Atom.Atom atom, bool bDraw)
		{
			return SelectionRemove(atom, true, bDraw);
		}

		/// <summary>
		/// Function SelectionRemove.
		/// </summary>
		public bool SelectionRemove(Atom.Atom atom, bool bNotify, bool bDraw)
		{
			// Don't deselect atom that is null or isn't selected
			if (atom == null) {
				return false;
			}

			// The Selected flag is cleared even for an atom that is not in the list, which then
			// returns false.
			atom.Selected = false;

			DesignSelection sel = _selectionList.Find(atom);
			if (sel == null) {
				return false;
			}

			if (_selectionList.Count == 1) {
				SetLabelTextSelection(false);
			}

			if (bDraw) {
				// Here we want to invalidate the selection before we remove it from the list
				SelectionInvalidate(sel);

				// When the first item is removed while drawing, the next one takes the
				// first-selection style before the removal; without bDraw its style stays until
				// the next restyle.
				if (_selectionList.Count > 1 && sel == _selectionList[0]) {
					// Make the next item in the list the first item in the list
					_selectionList[1].Set(GetSelectionStyle(_selectionList[1].Atom, 0));
					// Here we want to invalidate the selection after we remove it from the list
					SelectionInvalidate(_selectionList[1]);
				}
			}

			_selectionList.Remove(sel);
			SetLabelTextSelection(true);
			SelectionChangeNotify(bNotify);
			return true;
		}

		/// <summary>
		/// Function SelectionsRemoveAll.
		/// </summary>
		public void SelectionsRemoveAll(bool bDraw)
		{
			SelectionsRemoveAll(true, bDraw);
		}

		/// <summary>
		/// Function SelectionsRemoveAll.
		/// </summary>
		public void SelectionsRemoveAll(bool bNotify, bool bDraw)
		{
			// Every atom's flag is cleared and the old frames are invalidated before the list is
			// emptied, so they are repainted away.
			SetLabelTextSelection(false);

			foreach (DesignSelection ds in _selectionList) {
				ds.Atom.Selected = false;
			}

			if (bDraw) {
				SelectionsInvalidate();
			}

			_selectionList.Clear();
			SelectionChangeNotify(bNotify);
		}

		/// <summary>
		/// Function SelectionToggle.
		/// </summary>
		protected internal void SelectionToggle(Atom.Atom atom, bool bDraw)
		{
			// Adding with append returns null for an atom that is already selected, and only then
			// is it removed; a null atom falls through to a remove that returns false.
			if (SelectionAdd(atom, true, bDraw) == null) {
				SelectionRemove(atom, bDraw);
			}
		}

		/// <summary>
		/// Function SelectionPromote.
		/// </summary>
		protected internal bool SelectionPromote(Atom.Atom atom, bool bDraw)
		{
			// Don't promote atoms that don't exist
			if (atom == null) {
				// Absent atoms give false. An atom already at the front gives true with no
				// notification. Otherwise the old first item is restyled as a non-first selection,
				// the atom is moved to index 0 and restyled as first, and listeners are notified.
				return false;
			}

			DesignSelection sel = _selectionList.Find(atom);
			if (sel == null) {
				return false;
			}

			// We can't promote something that is already the first item in the list
			if (sel == _selectionList[0]) {
				return true;
			}

			// Have the first item lose its first item status
			_selectionList[0].Set(GetSelectionStyle(_selectionList[0].Atom, 1));
			if (bDraw) {
				SelectionInvalidate(_selectionList[0]);
			}

			// Remove the item from the list and put it back at the front
			_selectionList.Remove(sel);
			_selectionList.Insert(0, sel);
			_selectionList[0].Set(GetSelectionStyle(_selectionList[0].Atom, 0));
			if (bDraw) {
				SelectionInvalidate(_selectionList[0]);
			}

			SelectionChangeNotify(true);
			return true;
		}

		/// <summary>
		/// Function SelectionInvalidate.
		/// </summary>
		protected internal void SelectionInvalidate(DesignSelection sel)
		{
			if (sel == null) {
				return;
			}

			sel.Invalidate(_targetAtom);
		}

		/// <summary>
		/// Function SelectionUpdate.
		/// </summary>
		protected internal void SelectionUpdate(DesignSelection sel)
		{
			if (sel == null) {
				return;
			}

			sel.Update(_targetAtom);
		}


		/// <summary>
		/// Function SelectionsClear.
		/// </summary>
		protected void SelectionsClear(bool bNotify, bool bDraw)
		{
			// Unlike SelectionsRemoveAll, atoms keep their Selected flags; SelectionsDelete uses
			// it after disposing of the atoms.
			SetLabelTextSelection(false);
			if (bDraw) {
				SelectionsInvalidate();
			}

			_selectionList.Clear();
			SelectionChangeNotify(bNotify);
		}

		/// <summary>
		/// Function SelectionsRebuild.
		/// </summary>
		protected void SelectionsRebuild(Atom.Atom atom, bool bNotify, bool bDraw)
		{
			// The current list is not cleared; flagged atoms in the tree are appended in
			// depth-first order, and ones already listed are skipped.
			SetLabelTextSelection(false);
			SelectionsDoRebuild(atom, bDraw);
			SetLabelTextSelection(true);
			if (bNotify) {
				SelectionChangeNotify(true);
			}
		}

		/// <summary>
		/// Function SelectionsDoRebuild.
		/// </summary>
		protected void SelectionsDoRebuild(Atom.Atom atom, bool bDraw)
		{
			if (atom == null) {
				return;
			}

			// Add to list
			if (atom.Selected) {
				// Because a parent is visited before its children and appending runs
				// SelectionValidate, a flagged child removes a flagged ancestor, so the deepest
				// flagged atoms end up selected.
				SelectionAdd(atom, true, false, bDraw);
			}

			// Add children
			if (atom.HasChildren) {
				var children = ((AtomOpen)atom).Children;
				for (int i = 0; i < children.Count; ++i) {
					SelectionsDoRebuild(children[i], bDraw);
				}
			}
		}

		/// <summary>
		/// Function PostPageEdit.
		/// </summary>
		protected internal void PostPageEdit(Page pg)
		{
			// Marks the page dirty and refreshes listeners with the current selection.
			MakeDirty(pg);
			SelectionChangeNotify();
		}

		/// <summary>
		/// Function SelectionChangeNotify.
		/// </summary>
		protected internal void SelectionChangeNotify()
		{
			SelectionChangeNotify(true);
		}

		/// <summary>
		/// Function SelectionChangeNotify.
		/// </summary>
		protected void SelectionChangeNotify(bool bNotify)
		{
			// Callers pass false during batches and notify once at the end. A notification
			// refreshes the coordinate text, raises SelectionListChanged and sends the selection
			// to AtomCommander when one is set.
			if (!bNotify) {
				return;
			}

			SetCoordinateText(null);
			SelectionListChanged?.Invoke(_selectionList);
			AtomCommander?.SendCommandAsync(new PelteMex.Rubicon.Drawing.Commands.SetSelectedAtomsCommand(_selectionList));
		}

		/// <summary>
		/// Public delegate field, not an event: raised by SelectionChangeNotify and again by the
		/// lock/unlock handlers.
		/// </summary>
		public Action<DesignSelectionList> SelectionListChanged;

		/// <summary>
		/// Function SelectionsInvalidate.
		/// </summary>
		protected void SelectionsInvalidate()
		{
			_selectionList.Invalidate(_targetAtom);
		}

		protected internal void SelectionsUpdate()
		{
			// Refreshes frame geometry only: styles stay as they are and nobody is notified.
			SelectionsUpdate(false);
		}

		protected internal void SelectionsUpdate(bool updateStyles)
		{
			// Restyles in list order so index 0 keeps the first-selection frame, then notifies;
			// HandleOpResult runs this after every handled result.
			if (updateStyles) {
				int index = 0;

				foreach (var selection in _selectionList) {
					selection.Update(_targetAtom, GetSelectionStyle(selection.Atom, index++));
				}

				SelectionChangeNotify(true);
			} else {
				_selectionList.Update(_targetAtom);
			}
		}

		/// <summary>
		/// Function SelectionsDelete.
		/// </summary>
		protected internal void SelectionsDelete()
		{
			// Atoms with NotCopyable are left in place, yet the list is cleared for all. For the
			// others the page is marked dirty while the atom is still attached, because MakeDirty
			// finds the page through it, and only then is the atom detached and disposed.
			for (int i = 0; i < _selectionList.Count; ++i) {
				Atom.Atom atom = _selectionList[i].Atom;

				// Delete any atom (that isn't protected against it):
				if (!atom.HasCapability(Capability.NotCopyable)) {
					MakeDirty(atom);
					atom.BeforeDelete();
					atom.Parent = null;
					atom.Dispose();
				}
			}

			// Clear the selection list:
			SelectionsClear(true, true);
		}

		/// <summary>
		/// Function SelectionFill.
		/// </summary>
		protected internal void SelectionFill()
		{
			// Only the first selection is used: its parent is filled with it and the parent's page
			// is marked dirty.
			if (_selectionList.Count > 0 && _selectionList[0].Atom.Parent != null) {
				DesignSelection ds = _selectionList[0];

				// Fill the children:
				ds.Atom.Parent.FillWith(ds.Atom);
				MakeDirty(ds.Atom.Parent);

				// Redraw if we wanted to...
				SelectionsUpdate(true);
			}
		}

		protected internal void SelectionsShow(bool show)
		{
			_selectionList.Show(_targetAtom, show);
			// Shows or hides the frames and re-sends the selection to the drawing layer.
			AtomCommander?.SendCommandAsync(new PelteMex.Rubicon.Drawing.Commands.SetSelectedAtomsCommand(_selectionList));
		}

		protected internal bool ClipboardCanCopyStyle()
		{
			// Style copy needs exactly one selection; pasting needs at least one selection and a
			// stored style.
			return _selectionList.Count == 1;
		}

		protected internal bool ClipboardCanPasteStyle()
		{
			return _selectionList.Count > 0 && _designMngr.ClipboardStyle != null;
		}

		protected internal void ClipboardCopyStyle()
		{
			if (!ClipboardCanCopyStyle()) {
				return;
			}

			_designMngr.ClipboardStyle = _selectionList[0].Atom.CopyStyle();
		}

		protected internal void ClipboardPasteStyle()
		{
			if (!ClipboardCanPasteStyle()) {
				return;
			}

			for (int i = 0; i < _selectionList.Count; ++i) {
				// The stored style is pasted onto every selected atom, each page being marked
				// dirty.
				_selectionList[i].Atom.PasteStyle(_designMngr.ClipboardStyle);
				MakeDirty(_selectionList[i].Atom);
			}
		}

		protected internal bool ClipboardCanCopySelections()
		{
			// True if any selected atom is copyable; an empty selection gives false.
			for (int i = 0; i < _selectionList.Count; ++i) {
				if (!_selectionList[i].Atom.HasCapability(Capability.NotCopyable)) {
					return true;
				}
			}

			return false;
		}

		protected internal void ClipboardCutSelections()
		{
			// Cutting also needs every selected atom to be deletable, so in practice every
			// selection must be copyable.
			if (!ClipboardCanCopySelections() || !CanDeleteSelections()) {
				return;
			}

			// Clear the clipboard
			_designMngr.ClipboardClear();

			// Go through the selections...
			for (int i = 0; i < _selectionList.Count; ++i) {
				// Grab the atom
				Atom.Atom atom = _selectionList[i].Atom;

				// Make the selection dirty...
				MakeDirty(atom);

				// Only copy the atom if they want us to ;)
				if (!atom.HasCapability(Capability.NotCopyable)) {
					// If the atom doesn't have a parent for some reason,
					// print a warning and set it to something that won't copy,
					// causing the item to be displaced...:
					if (atom.Parent == null) {
						Console.WriteLine("ClipboardCopySelections -> atom.Parent == null");
					}

					// False only when the atom has a parent marked NotCopyable; a missing parent
					// still counts as true.
					bool bWithParent = (atom.Parent == null || !atom.Parent.HasCapability(Capability.NotCopyable));

					// Make a copy of the atom for the clipboard:
					Atom.Atom clone = (Atom.Atom)atom.Clone();

					// Add the atom to the clipboard (telling it if it should
					// consider its parent when calculating its position...)
					_designMngr.ClipboardList.Add(new ClipboardItem(clone, _owner.MainWindow, bWithParent));

					// The clone goes to the clipboard and the atom is detached from the page,
					// after its page was marked dirty above.
					atom.Parent = null;
				}
			}

			// Remove the selections...
			SelectionsRemoveAll(true);
		}

		protected internal void ClipboardCopySelections()
		{
			// Same clipboard filling as the cut, but the atoms stay attached and no page is marked
			// dirty.
			if (!ClipboardCanCopySelections()) {
				return;
			}

			// Clear the clipboard
			_designMngr.ClipboardClear();

			// Go through the selections...
			Page page = _owner.MainWindow.TopPage;
			Rectangle rect = new Rectangle(0, 0, 0, 0);
			Rectangle rectUnion = new Rectangle(0, 0, 0, 0);

			for (int i = 0; i < _selectionList.Count; ++i) {
				// Grab the atom
				Atom.Atom atom = _selectionList[i].Atom;

				// Only copy the atom if they want us to ;)
				if (!atom.HasCapability(Capability.NotCopyable)) {
					// If the atom doesn't have a parent for some reason,
					// print a warning and set it to something that won't copy,
					// causing the item to be displaced...:
					if (atom.Parent == null) {
						Console.WriteLine("ClipboardCopySelections -> atom.Parent == null");
					}

					bool bWithParent = (atom.Parent == null || !atom.Parent.HasCapability(Capability.NotCopyable));

					// Make a copy of the atom for the clipboard:
					Atom.Atom clone = (Atom.Atom)atom.Clone();

					// Add the atom to the clipboard (telling it if it should
					// consider its parent when calculating its position...)
					_designMngr.ClipboardList.Add(new ClipboardItem(clone, _owner.MainWindow, bWithParent));

					// Calculate the bounding rect on the most recently added atom...
					if (atom.Parent != null && atom.Parent != page) {
						rect = atom.ScreenRect;
						page.ScreenToClient(ref rect);
					} else {
						rect = atom.BoundingBox;
					}

					if (i == 0) {
						rectUnion = rect;
					} else {
						rectUnion = Rectangle.Union(rectUnion, rect);
					}
				}
			}
		}
		protected Rectangle BoundingBoxToTopPage(Atom.Atom atom)
		{
			// The atom's screen rectangle is converted into the top page's client coordinates.
			Rectangle srcRect = atom.ScreenRect;
			atom.MainWindow.TopPage.ScreenToClient(ref srcRect);
			return srcRect;
		}
		protected internal void ClipboardPaste(PointF? pastePoint = null)
		{
			// Sanity check:
			if (!_designMngr.ClipboardCanPaste()) {
				return;
			}

			// Kill the current selection list:
			SelectionsRemoveAll(true, true);

			// Get where we're going to copy things
			PointF pfOffs = PointF.Empty;

			// With a paste point, every item shifts by the offset from the first clipboard atom's
			// corner to that point, keeping the group's layout: point (300, 200) with the first
			// atom at (100, 50) gives (200, 150), so an atom at (120, 90) lands at (320, 240).
			if (pastePoint.HasValue) {
				var atom = _designMngr.ClipboardList.First().Atom;
				var firstAtomRect = CoordinateConverter.ScreenRectF(atom);
				pfOffs = new PointF(pastePoint.Value.X - firstAtomRect.X, pastePoint.Value.Y - firstAtomRect.Y);
			}

			// Go through the clipboard items
			for (int i = 0; i < _designMngr.ClipboardList.Count; ++i) {
				ClipboardItem clipItem = _designMngr.ClipboardList[i];
				Atom.Atom atom = clipItem.Atom;
				Page page = _owner.MainWindow.TopPage;

				RectangleF rectAtom = CoordinateConverter.ScreenRectF(atom);
				// Validate the atom rect
				RectangleF rectValid = rectAtom;
				// The item's rectangle is run through ValidateBoundingBox against the top page's
				// screen rectangle, and its center then picks the target page, falling back to the
				// top page.
				Atom.Atom.ValidateBoundingBox(ref rectValid, page.ScreenRect, new Size((int)rectValid.Width, (int)rectValid.Height));
				var px = rectValid.X;
				var py = rectValid.Y;

				// Find the global point it shoud be pasted at...
				// (Default: center, like the original atom)
				PointF pfGlobPnt = new PointF(px + (rectAtom.Width / (float)2.0), py + (rectAtom.Height / (float)2.0));

				// Given that, find the page it should go on...
				var ht = HitTestForPage(Point.Round(pfGlobPnt), Capability.NoCapabilities, atom);

				// Prefer the other page
				if (ht == null) {
					ht = page;
				}

				// For this paste, check if we can leave the atom where it originally was...:
				if (clipItem.ContainingPage != ht) {
					// It can't be pasted where it used to be, so...
					// move it into the parent whose bounds are closest to its old location,
					// and give it a parent.

					clipItem.MainWindow = _owner.MainWindow;
					clipItem.OffsetMultiplier = 1;
				} else if (!pastePoint.HasValue) {
					// It can be pasted where it used to be,
					// but we need to displace it.
					int nOffset = (_designMngr.GridSnap ? _designMngr.GridSize : DesignManager.CopyPasteOffset) * clipItem.OffsetMultiplier;
					pfOffs = new PointF((float)nOffset, (float)nOffset);
					ScalePageToScreen(ref pfOffs);
					clipItem.OffsetMultiplier++;
				}
				// else: leave it exactly where it is...
				// Displace it:
				PointF pfDest = new PointF(px + pfOffs.X, py + pfOffs.Y);

				// Make a clone of the atom
				Atom.Atom clone = (Atom.Atom)atom.Clone();

				// Set it at the desired point:
				rectAtom.Location = pfDest;
				// The displaced rectangle is checked again, this time against the target page's
				// screen rectangle, before it is used.
				Atom.Atom.ValidateBoundingBox(ref rectAtom, ht.ScreenRect, new Size((int)rectAtom.Width, (int)rectAtom.Height));
				pfDest = rectAtom.Location;

				// Add the clone
				AtomAdd(clone, Point.Round(pfDest), !clipItem.HitTestForParent, true, true, false);

				clone.ValidateName();
				MakeDirty(clone);
			}

			// Notify listeners of the new selections...
			SelectionChangeNotify(true);
		}

		protected internal void SetStatusText(string statusText, StatusTextType type)
		{
			_appUi.SetStatusText(statusText, type);
		}

		protected internal void SetStatusTextForSelection()
		{
			// The help text depends on whether exactly one plain Button is selected.
			if (SingleButtonSelected()) {
				SetStatusText("Type to set the button's label.  <Alt> Drag to copy.", StatusTextType.LongHelp);
			} else {
				SetStatusText("Click or Click-and-Drag to select objects.  <Ctrl> Click to select multiple objects.  <Alt> Drag to copy.", StatusTextType.LongHelp);
			}
		}
		private bool SingleButtonSelected()
		{
			if (_selectionList.Count != 1) {
				return false;
			}

			// Exact type match, so Button subclasses get the general selection help.
			return _selectionList[0].Atom != null && _selectionList[0].Atom.GetType() == typeof(Button);
		}

		private string MakeCoordinateString(Rectangle r, UnitType unit, int unk)
		{
			Unit x = new Unit(r.X, UnitType.Pixels);
			Unit y = new Unit(r.Y, UnitType.Pixels);
			Unit width = new Unit(r.Width, UnitType.Pixels);
			Unit height = new Unit(r.Height, UnitType.Pixels);
			// Pixel values are converted to the requested unit and printed with up to two
			// decimals; any field equal to the unk marker prints as "?", e.g. "X: 10  Y: ?  W: 30
			// H: ?".
			Unit newX = x.To(unit);
			Unit newY = y.To(unit);
			Unit newWid = width.To(unit);
			Unit newHgt = height.To(unit);

			return
				"X: " + (r.X == unk ? "?" : newX.Value.ToString("0.##")) +
				"  Y: " + (r.Y == unk ? "?" : newY.Value.ToString("0.##")) +
				"  W: " + (r.Width == unk ? "?" : newWid.Value.ToString("0.##")) +
				"  H: " + (r.Height == unk ? "?" : newHgt.Value.ToString("0.##"));
		}

		public void SetCoordinateText(Rectangle? rect)
		{
			// A single rectangle is wrapped in a list; null asks for the current selection
			// instead.
			if (rect != null) {
				var rects = new List<Rectangle>(1);
				rects.Add(rect.Value);
				SetCoordinateTextDirect(rects);
			} else {
				SetCoordinateTextDirect(null);
			}
		}

		protected internal void SetCoordinateTextDirect(List<Rectangle> rects)
		{
			UnitType type = _settingsCache.UnitType;
			// Marker for a field that differs between rectangles.
			int unk = -1000000;

			if (rects != null && rects.Count > 0) {
				// Fields are merged against the first rectangle: (10, 20, 30, 40) and (10, 25, 30,
				// 50) give X 10, Y ?, W 30, H ?. A field once marked stays marked, because later
				// values never equal the marker.
				Rectangle rOne = rects[0];
				for (int i = 1; i < rects.Count; ++i) {
					var r = rects[i];

					if (r.X != rOne.X) {
						rOne.X = unk;
					}

					if (r.Y != rOne.Y) {
						rOne.Y = unk;
					}

					if (r.Width != rOne.Width) {
						rOne.Width = unk;
					}

					if (r.Height != rOne.Height) {
						rOne.Height = unk;
					}
				}

				_appUi.SetStatusText(MakeCoordinateString(rOne, type, unk), StatusTextType.Coordinates);
			} else {
				// Without rectangles, an empty selection clears the coordinate text; otherwise the
				// selected atoms' bounding boxes are merged the same way.
				if (_selectionList.Count <= 0) {
					_appUi.SetStatusText(null, StatusTextType.Coordinates);
				} else {
					Rectangle r = _selectionList[0].Atom.BoundingBox;
					for (int i = 1; i < _selectionList.Count; ++i) {
						Rectangle r2 = _selectionList[i].Atom.BoundingBox;
						if (r2.X != r.X)
						{
							r.X = unk;
						}

						if (r2.Y != r.Y)
						{
							r.Y = unk;
						}

						if (r2.Width != r.Width)
						{
							r.Width = unk;
						}

						if (r2.Height != r.Height)
						{
							r.Height = unk;
						}
					}

					_appUi.SetStatusText(MakeCoordinateString(r, type, unk), StatusTextType.Coordinates);
				}
			}
		}

		protected void InternalChangeTool(DesignToolType type)
		{
			// Does nothing when the tool is already current; otherwise it changes tools through
			// the setter and repeats the default-tool promotion.
			if (_currentTool == type) {
				return;
			}

			CurrentTool = type;

			if (_designMngr.RevertToSelectorTool && CurrentDesignTool.IsDefaultTool) {
				_designMngr.DefaultTool = _currentTool;
			}
		}

		public void MakeSelectionsDirty()
		{
			foreach (var selection in _selectionList) {
				// Marks the page of every selected atom dirty, skipping entries with no atom.
				if (selection.Atom != null) {
					MakeDirty(selection.Atom);
				}
			}
		}

		public void MakeDirty(Atom.Atom atom)
		{
			// Null atoms and atoms outside any page are ignored; only a page's first change to
			// dirty notifies the UI, so repeated edits send one status change.
			if (atom != null) {
				var page = atom.PageOf();

				if (page != null && !page.IsDirty) {
					page.IsDirty = true;
					_appUi.OnEditStatusChanged(_owner.MainWindow, true);
				}
			}
		}

		public void SetUndoPoint(string name, Atom.Atom atom)
		{
			// The owner records the point; a given atom additionally marks its page dirty.
			_owner.SetUndoPoint(name);

			if (atom != null) {
				MakeDirty(atom);
			}
		}

		protected internal void UpdateUndoPoint()
		{
			// Replaces the current undo entry with a snapshot of the top page instead of pushing a
			// new one; nothing happens without an undo stack.
			var undoFrame = new UndoFrame(null);
			undoFrame.Add(_owner.MainWindow.TopPage);
			_owner.UndoStack?.UpdateCurrentItem(undoFrame);
		}

		protected internal void InvokeAndHandleOpResult(Func<(OpResult OpResult, IOp NewOp)> opResult)
		{
			// If the op throws, it is handled as Finished, installing a fresh default-tool op,
			// before the exception is rethrown, so a failing op is not left current.
			try {
				var (OpResult, NewOp) = opResult();
				HandleOpResult(OpResult, NewOp);
			} catch {
				HandleOpResult(OpResult.Finished, null);
				throw;
			}
		}

		protected internal void HandleOpResult(OpResult opResult, IOp newOp)
		{
			// Continue returns before the try, so not even the selection is restyled.
			if (opResult == OpResult.Continue) {
				return;
			}

			try {
				IOp op = _currentUiOp;

				// Escalating with a UiOp installs it and returns, with the finally block still
				// restyling the selection. Any other Op runs at once and its own result drives the
				// rest of this method, so a spawned op returning EndOp gets an undo point under
				// its Name. A second Escalate is handled as Finished.
				if (opResult == OpResult.Escalate) {
					// A completely different Op type needs to be started - and we need to fall through to the switch, below.
					if (newOp is UiOp) {
						_currentUiOp = (UiOp)newOp;
						return;
					}
					opResult = newOp.Execute();
					op = newOp;

					if (opResult == OpResult.Escalate) {
						// :( - Don't resurse - treat escalate as finished this time.
						opResult = OpResult.Finished;
					}
				}

				// Every handled result resets the cursor and takes focus, so typing right after an
				// op reaches the designer.
				CursorSet(Default);

				if (opResult == OpResult.Finished) {
					// Take focus after anything is finished, since people might be typing immediately following the end of the op.
					Focus();
				} else if (opResult == OpResult.BeginOp) {
					// Take focus any time an op is started as well, since people may be hitting keys immediately following spawning an Op. 
					Focus();
				} else if (opResult == OpResult.EndOp) {
					Focus();

					var editInPlaceOp = op as UiEditInPlaceOp;

					// Edit-in-place ops make an undo point only when DidEdit is set; any other op
					// ending with EndOp always makes one.
					if (editInPlaceOp == null || editInPlaceOp.DidEdit) {
						SetUndoPoint(op.Name, null);
					}

					// An interactive op handed back with EndOp becomes current; the tool is reset
					// but that op is kept.
					if (newOp != null && newOp is UiOp) {
						_currentUiOp = (UiOp)newOp;

						// Make sure we're back to the proper tool
						InternalChangeTool(DesignMngr.DefaultTool);
						return;
					}
				}

				// Cleared first so the CurrentTool setter skips cancelling the finished op; a new
				// op for the current tool is then always built, also when the tool did not change.
				_currentUiOp = null;

				// Make sure we're back to the proper tool
				InternalChangeTool(DesignMngr.DefaultTool);

				// Make a new op of the same type
				_currentUiOp = CreateToolOp(_currentTool);
			} finally {
				// Runs on every path except Continue, restyling frames and notifying listeners.
				SelectionsUpdate(true);
			}
		}

		protected UiOp CreateToolOp(DesignToolType toolType)
		{
			return CreateToolOp(_designMngr.ToolList[toolType]);
		}
		protected UiOp CreateToolOp(DesignTool tool)
		{
			// A null tool gives a null op. Unknown op types and a freeform tool without an
			// AtomDefinition fall back to a plain selection op.
			if (tool == null) {
				return null;
			}

			// Figure out what kind of manager should be used to add atoms to the screen
			UiOp op = null;

			switch (tool.OpType) {
				case DesignOpType.Selection:
					op = new UiSelectionOp(this, false);
					break;

				case DesignOpType.DynamicSelection:
					op = new UiSelectionOp(this, true);
					break;

				case DesignOpType.RectArray:
					op = new UiArrayOp(this, UiArrayOp.Type.Rectangular);
					break;

				case DesignOpType.CircArray:
					op = new UiArrayOp(this, UiArrayOp.Type.Circular);
					break;

				case DesignOpType.GenericPlacement:
					// Placement reads CurrentDesignTool; every call in this class passes the tool
					// for _currentTool, so the two match.
					op = new UiAtomPlacementOp(this, CurrentDesignTool);
					break;

				case DesignOpType.FreeformCreation:
					if (tool.AtomDefinition != null) {
						// The tool's atoms are built through the provider, and the first one's
						// target atom is taken as the FreeformButton to create, named before use.
						var provider = new DesignToolAtomToolProvider(tool, TranslationService);
						var freeform = (FreeformButton)provider.GetToolAtoms(_owner.MainWindow)[0].TargetAtom;
						freeform.ValidateName();
						op = new UiFreeformCreationOp(this, freeform);
					}
					break;

				case DesignOpType.Zoom:
					op = new ZoomOp(this);
					break;

				case DesignOpType.Pan:
					op = new PanOp(this);
					break;

				case DesignOpType.ScanOrder:
					op = new ScanOrderOp(this, _owner.MainWindow);
					break;
			}

			// Fallback case:
			if (op == null) {
				op = new UiSelectionOp(this, false);
			}

			return op;
		}

		protected void CancelCurOp(OpCancelReason reason)
		{
			if (_currentUiOp == null) {
				return;
			}

			// Only cancels the op; it stays current until something replaces it, as SpawnNewOp
			// does right after.
			_currentUiOp.Cancel(reason);
		}

		private MouseEventArgs ScreenToPage(MouseEventArgs e)
		{
			// Only X and Y are converted; button, clicks and wheel delta are copied.
			Point pt = ScreenToPage(new Point(e.X, e.Y));
			return new MouseEventArgs(
				e.Button,
				e.Clicks,
				pt.X,
				pt.Y,
				e.Delta);
		}

		private DragEventArgs ScreenToPage(DragEventArgs e)
		{
			Point pt = ScreenToPage(new Point(e.X, e.Y));
			return new DragEventArgs(
				e.Data,
				e.KeyState,
				pt.X,
				pt.Y,
				e.AllowedEffect,
				e.Effect);
		}

		public Point PageToScreen(Point pt)
		{
			// Each conversion returns its input unchanged when no page is current.
			Atom.Page page = _owner.MainWindow.CurrentPage;
			if (page == null) {
				return pt;
			}

			page.LocalToScreen(ref pt);
			return pt;
		}

		public Point ScreenToPage(Point pt)
		{
			Atom.Page page = _owner.MainWindow.CurrentPage;
			if (page == null) {
				return pt;
			}

			page.ScreenToLocal(ref pt);
			return pt;
		}

		public Rectangle PageToScreen(Rectangle rect)
		{
			Atom.Page page = _owner.MainWindow.CurrentPage;
			if (page == null) {
				return rect;
			}

			page.LocalToScreen(ref rect);
			return rect;
		}

		public Rectangle ScreenToPage(Rectangle rect)
		{
			Atom.Page page = _owner.MainWindow.CurrentPage;
			if (page == null) {
				return rect;
			}

			page.ScreenToLocal(ref rect);
			return rect;
		}

		public PointF PageToScreenF(PointF pt)
		{
			Atom.Page page = _owner.MainWindow.CurrentPage;
			if (page == null) {
				return pt;
			}

			// Float conversions go through CoordinateConverter instead of the page's own methods.
			return CoordinateConverter.PageToScreenF(pt, page);
		}

		public PointF ScreenToPage(PointF pt)
		{
			Atom.Page page = _owner.MainWindow.CurrentPage;
			if (page == null) {
				return pt;
			}

			return CoordinateConverter.ScreenToPageF(pt, page);
		}

		public RectangleF PageToScreenF(RectangleF rect)
		{
			Atom.Page page = _owner.MainWindow.CurrentPage;
			if (page == null) {
				return rect;
			}

			return CoordinateConverter.PageToScreenF(rect, page);
		}

		public RectangleF ScreenToPageF(RectangleF rect)
		{
			Atom.Page page = _owner.MainWindow.CurrentPage;
			if (page == null) {
				return rect;
			}

			return CoordinateConverter.ScreenToPageF(rect, page);
		}

		#region Page Linking Actions

		private void OnCreatePopupLink(object sender, EventArgs e)
		{
		}

		private void OnOpenPage(object sender, EventArgs e)
		{
		}
		#endregion

		#region Tab Actions

		public void AddTab()
		{
			// Each selected tab control gets a "New Tab" and its own undo point.
			foreach (var selection in _selectionList) {
				if (selection.Atom is TabControl tabControl) {
					OnTabAdd(tabControl);
				}
			}
		}

		public void RemoveTab()
		{
			foreach (var selection in _selectionList) {
				if (selection.Atom is TabControl tabControl) {
					OnTabRemove(tabControl);
				}
			}
		}

		private void OnTabAdd(TabControl tabControl)
		{
			if (tabControl == null) {
				return;
			}

			tabControl.TabPageCollection.Add("New Tab");
			SetUndoPoint("New Tab", tabControl);
		}

		private void OnTabRemove(TabControl tabControl)
		{
			if (tabControl == null) {
				return;
			}

			// Removes whichever tab is active; the menu offers this only when the control has more
			// than one child.
			var activeTab = tabControl.GetActiveTab();
			tabControl.TabPageCollection.Remove(activeTab);
			SetUndoPoint("Remove Tab", tabControl);
		}

		private void OnTabSelect(TabControl tabControl, int tabIdx)
		{
			if (tabControl == null) {
				return;
			}

			// Switching tabs marks the page dirty but creates no undo point.
			tabControl.SetActiveTab(tabIdx);
			MakeDirty(tabControl);
		}
		#endregion

		#region Symbol Actions
		private void OnEditInEditor(SmartSym smartSym)
		{
			// Only symbol-linked SmartSyms raise the event, with the unique and symbol ids.
			if (smartSym.SymbolRef != null)
			{
				EditSymbolSelected?.Invoke(this, (smartSym.UniqueId, smartSym.SymbolId));
			}
		}
		#endregion

		#region Context Menues

		private bool AddContextMenuItems(PopupMenu menu, Atom.Atom atom)
		{
			if (menu == null || atom == null) {
				return false;
			}

			// The QA submenu is added for any non-null atom, before the type checks.
			SetQaTools(menu);

			// Returns true once type-specific items are added, so the caller adds a separator.
			if (atom is TabControl tabControl) {
				menu.Items.Add(new PopupMenuItem("Add Tab",
					() => OnTabAdd(tabControl),
					PopupMenuItemType.Normal));

				if (tabControl.Children.Count > 1) {
					menu.Items.Add(new PopupMenuItem("Remove Tab",
						() => OnTabRemove(tabControl),
						PopupMenuItemType.Normal));

					var tabSelectMenu = (new PopupMenuItem("Select Tab", PopupMenuItemType.SubMenu));

					for (int i = 0; i < tabControl.Children.Count; ++i) {
						var tab = tabControl.Children[i] as Tab;
						// A per-iteration copy of the index, so each menu closure selects its own
						// tab; capturing i would give every item the final value.
						var tabIdx = i;
						// Labels number the tabs from 1 followed by each tab's symbol text, e.g.
						// "(1) " plus the first tab's text.
						tabSelectMenu.Children.Add(new PopupMenuItem("(" + (i + 1).ToString() + ") " + tab.SmartSymbol.Text,
							() => OnTabSelect(tabControl, tabIdx),
							PopupMenuItemType.Normal));
					}

					menu.Items.Add(tabSelectMenu);
				}

				var activeTab = tabControl.GetActiveTab();

				// Only display the Edit in Symbol Editor option if the active tab is linked to a symbol from the symbol library
				if (activeTab.SmartSymbol.SymbolRef != null)
				{
					menu.Items.Add(new PopupMenuItem("Edit in Symbol Editor",
						() => OnEditInEditor(activeTab.SmartSymbol),
						PopupMenuItemType.Normal));
				}

				return true;
			}

			if (atom is SmartSym smartSym)
			{
				// Only display the Edit in Symbol Editor option if the SmartSym is linked to a symbol from the symbol library
				// Useful for states in a SymbolDisplay
				if (smartSym.SymbolRef != null)
				{
					menu.Items.Add(new PopupMenuItem("Edit in Symbol Editor",
						() => OnEditInEditor(smartSym),
						PopupMenuItemType.Normal));

					return true;
				}
			}

			if (atom is Button button)
			{
				// Only display the Edit in Symbol Editor option if the Button's SmartSym is linked to a symbol from the symbol library
				// Useful for templates containing symbols
				if (button.SymbolRef != null && button.SmartSymbol != null)
				{
					menu.Items.Add(new PopupMenuItem("Edit in Symbol Editor",
						() => OnEditInEditor(button.SmartSymbol),
						PopupMenuItemType.Normal));

					return true;
				}
			}

			return false;
		}

		public bool EditAtom(Atom.Atom atom)
		{
			if (atom == null) {
				return false;
			}

			// Replaces the selection with the atom and raises EditActionsSelected; the result is
			// false even when this succeeds.
			SelectionAdd(atom, false, true);
			OnEditActions();

			return false;
		}

		public void DesignToolsContextMenu(List<PopupMenuItem> items)
		{
			// Tool items switch tools through the CurrentTool setter; the last two change the
			// zoom.
			items.Add(new PopupMenuItem("Selector Tool", OnMenuSelectorTool, PopupMenuItemType.Normal));
			items.Add(new PopupMenuItem("Quick Selection Tool", OnMenuDynamicSelectorTool, PopupMenuItemType.Normal));
			items.Add(new PopupMenuItem("Rectangular Spray Tool", OnMenuSprayTool, PopupMenuItemType.Normal));
			items.Add(new PopupMenuItem("Circular Spray Tool", OnMenuCircSprayTool, PopupMenuItemType.Normal));
			items.Add(new PopupMenuItem("Scan Order Tool", OnMenuScanOrderTool, PopupMenuItemType.Normal));
			items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
			items.Add(new PopupMenuItem("Actual Size", OnMenuActualSize, PopupMenuItemType.Normal));
			items.Add(new PopupMenuItem("Fit To Screen", OnMenuFitScreen, PopupMenuItemType.Normal));
		}

		public void SelectionMenu(PopupMenu menu)
		{
			if (menu == null) {
				return;
			}

			int nSels = _selectionList.Count;
			Atom.Atom singleClickItem = null;

			// Type-specific items are offered only for a single selection.
			if (nSels == 1) {
				singleClickItem = _selectionList[0].Atom;
			}

			if (AddContextMenuItems(menu, singleClickItem)) {
				menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
			}


			var toolsMenu = new PopupMenuItem("Tools", PopupMenuItemType.SubMenu);
			DesignToolsContextMenu(toolsMenu.Children);
			menu.Items.Add(toolsMenu);

			// Build a list of which functions should be enabled...
			bool bPendingSeparator = false;
			// One pass counts positioned, copyable, locked and unlocked atoms, and notes whether
			// any parent uses tablet layout.
			int nPosCount = 0;
			int nSpacingCount = 0;
			int movableCount = 0;
			int lockedCount = 0;
			int unlockedCount = 0;

			bool isParentedToTabletControl = false;

			for (int i = 0; i < nSels; ++i) {
				var atom = _selectionList[i].Atom;

				if (atom.HasCapability(Capability.HasPosition)) {
					nPosCount++;
				}

				if (atom.HasCapability(Capability.Sizable)) {
					nSpacingCount++;
				}

				if (!atom.HasCapability(Capability.NotCopyable)) {
					movableCount++;
				}

				// Any atom inside a tablet-layout parent suppresses the z-order and align/size
				// menus for the whole selection.
				if (atom.Parent != null &&
					atom.Parent.LayoutType == AtomLayoutType.TabletControl) {
					isParentedToTabletControl = true;
				}

				if (atom.Locked) {
					lockedCount++;
				} else {
					unlockedCount++;
				}
			}

			// Add initial items
			menu.Items.Add(new PopupMenuItem("Edit Actions", OnEditActions, PopupMenuItemType.Normal));

			if (CanHaveContents()) {
				menu.Items.Add(new PopupMenuItem("Select Contents", OnSelectContents, PopupMenuItemType.Normal));
				menu.Items.Add(new PopupMenuItem("Clear Contents", OnClearContents, PopupMenuItemType.Normal));
			}

			if (CanSelectParent()) {
				menu.Items.Add(new PopupMenuItem("Select Parent", OnSelectParent, PopupMenuItemType.Normal));
			}

			// Add the next set of items
			menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
			menu.Items.Add(new PopupMenuItem("Undo", OnMenuUndo, PopupMenuItemType.Normal));
			menu.Items.Add(new PopupMenuItem("Redo", OnMenuRedo, PopupMenuItemType.Normal));

			// Add the next couple sets of items
			var addedItem = false;

			// addedItem makes sure the clipboard group starts with a separator; bPendingSeparator
			// adds a closing one after it.
			if (CanDeleteSelections()) {
				menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
				addedItem = true;
				menu.Items.Add(new PopupMenuItem("Delete", OnDelete, PopupMenuItemType.Normal));
			}

			if (ClipboardCanCopySelections()) {
				if (!addedItem) {
					menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
				}

				addedItem = true;
				menu.Items.Add(new PopupMenuItem("Cut", OnMenuCut, PopupMenuItemType.Normal));
				menu.Items.Add(new PopupMenuItem("Copy", OnMenuCopy, PopupMenuItemType.Normal));
				bPendingSeparator = true;
			}

			if (_designMngr.ClipboardCanPaste()) {
				if (!addedItem) {
					menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
				}

				menu.Items.Add(new PopupMenuItem("Paste", OnMenuPaste, PopupMenuItemType.Normal));
				bPendingSeparator = true;
			}

			if (ClipboardCanCopyStyle()) {
				if (!addedItem) {
					menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
				}

				addedItem = true;
				menu.Items.Add(new PopupMenuItem("Copy Style", OnMenuCopyStyle, PopupMenuItemType.Normal));
				bPendingSeparator = true;
			}

			if (ClipboardCanPasteStyle()) {
				if (!addedItem) {
					menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
				}

				menu.Items.Add(new PopupMenuItem("Paste Style", OnMenuPasteStyle, PopupMenuItemType.Normal));
				bPendingSeparator = true;
			}

			if (nSels == 1) {
				Atom.Atom atom = _selectionList[0].Atom;

				if (atom != null) {
					AtomOpen parent = atom.Parent;

					if (parent != null) {
						// "Fill Parent" is offered only for a single atom whose parent
						// auto-arranges or uses tablet layout.
						if (parent.IsAutoArrange() || parent.LayoutType == AtomLayoutType.TabletControl) {
							if (!addedItem) {
								menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
							}

							menu.Items.Add(new PopupMenuItem("Fill Parent", OnMenuFill, PopupMenuItemType.Normal));
							bPendingSeparator = true;
						}
					}
				}
			}

			// Add a separator if we need to...:
			if (bPendingSeparator) {
				menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
				bPendingSeparator = false;
			}

			if (nSels > 0) {
				// Reposition items appear only when RepositionOp allows them: alphabetize and
				// shuffle need two or more atoms, swap exactly two.
				if (nSels > 1 && RepositionOp.CanAlphabetize(_selectionList, false)) {
					menu.Items.Add(new PopupMenuItem("Alphabetize", OnAlphabetizePos, PopupMenuItemType.Normal));
					bPendingSeparator = true;
				}

				if (nSels == 2 && RepositionOp.CanSwap(_selectionList, false)) {
					menu.Items.Add(new PopupMenuItem("Swap", OnSwapPos, PopupMenuItemType.Normal));
					bPendingSeparator = true;
				}

				if (nSels > 1 && RepositionOp.CanShuffle(_selectionList, false)) {
					menu.Items.Add(new PopupMenuItem("Shuffle", OnShufflePos, PopupMenuItemType.Normal));
					bPendingSeparator = true;
				}

				// Can we reposition?
				if (bPendingSeparator && !isParentedToTabletControl) {
					if (nPosCount > 0 || movableCount > 0) {
						bPendingSeparator = false;
						menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
					}
				}

				PopupMenuItem item;

				if (!isParentedToTabletControl && movableCount > 0) {
					// z-order
					item = new PopupMenuItem("Bring to Front", OnBringToFront, PopupMenuItemType.Normal);
					item.Children.Add(new PopupMenuItem("Bring to Front", OnBringToFront, PopupMenuItemType.Normal));
					item.Children.Add(new PopupMenuItem("Bring Forward", OnBringForward, PopupMenuItemType.Normal));
					menu.Items.Add(item);

					item = new PopupMenuItem("Send to Back", OnSendToBack, PopupMenuItemType.Normal);
					item.Children.Add(new PopupMenuItem("Send to Back", OnSendToBack, PopupMenuItemType.Normal));
					item.Children.Add(new PopupMenuItem("Send Backward", OnSendBackward, PopupMenuItemType.Normal));
					menu.Items.Add(item);
				}

				// Mixed lock states offer both actions; all locked offers Unlock, all unlocked
				// offers Lock.
				if (lockedCount > 0) {
					if (unlockedCount > 0) {
						menu.Items.Add(new PopupMenuItem("Lock All", OnLock, PopupMenuItemType.Normal));
						menu.Items.Add(new PopupMenuItem("UnLock All", OnUnlock, PopupMenuItemType.Normal));
					} else {
						menu.Items.Add(new PopupMenuItem("Unlock", OnUnlock, PopupMenuItemType.Normal));
					}
				} else {
					if (unlockedCount > 0) {
						menu.Items.Add(new PopupMenuItem("Lock", OnLock, PopupMenuItemType.Normal));
					}
				}

				if (!isParentedToTabletControl && nPosCount > 0) {
					menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));

					// Only the shortcut labels differ: Ctrl on Windows, Command elsewhere.
					bool shortcutsUseCtrlKeys = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

					var align =
						new PopupMenuItem("Align", PopupMenuItemType.SubMenu);
					// Labels become plural for several selections, e.g. "Lefts".
					align.Children.Add
						(new PopupMenuItem("Left" + (nSels == 1 ? "" : "s"), OnLeftAlign, shortcutsUseCtrlKeys ? "Ctrl + Shift + Left" : "Command + Shift + Left", PopupMenuItemType.Normal));
					align.Children.Add
						(new PopupMenuItem("Right" + (nSels == 1 ? "" : "s"), OnRightAlign, shortcutsUseCtrlKeys ? "Ctrl + Shift + Right" : "Command + Shift + Right", PopupMenuItemType.Normal));
					align.Children.Add
						(new PopupMenuItem("Top" + (nSels == 1 ? "" : "s"), OnTopAlign, shortcutsUseCtrlKeys ? "Ctrl + Shift + Up" : "Command + Shift + Up", PopupMenuItemType.Normal));
					align.Children.Add
						(new PopupMenuItem("Bottom" + (nSels == 1 ? "" : "s"), OnBottomAlign, shortcutsUseCtrlKeys ? "Ctrl + Shift + Down" : "Command + Shift + Down", PopupMenuItemType.Normal));
					if (nSels == 1) {
						align.Children.Add
							(new PopupMenuItem("Horizontal Center", OnHCenterAlign, shortcutsUseCtrlKeys ? "Ctrl + Shift + C" : "Command + Shift + C", PopupMenuItemType.Normal));
						align.Children.Add
							(new PopupMenuItem("Vertical Center", OnVCenterAlign, shortcutsUseCtrlKeys ? "Ctrl + Shift + M" : "Command + Shift + M", PopupMenuItemType.Normal));
						align.Children.Add
							(new PopupMenuItem("Center", OnCenterAlign, shortcutsUseCtrlKeys ? "Ctrl + Shift + E" : "Command + Shift + E", PopupMenuItemType.Normal));
					} else {
						align.Children.Add
							(new PopupMenuItem("Horizontal Centers", OnHCenterAlign, shortcutsUseCtrlKeys ? "Ctrl + Shift + C" : "Command + Shift + C", PopupMenuItemType.Normal));
						align.Children.Add
							(new PopupMenuItem("Vertical Centers", OnVCenterAlign, shortcutsUseCtrlKeys ? "Ctrl + Shift + M" : "Command + Shift + M", PopupMenuItemType.Normal));
					}

					align.Children.Add
						(new PopupMenuItem("To Grid", OnGridAlign, shortcutsUseCtrlKeys ? "Ctrl + Shift + G" : "Command + Shift + G", PopupMenuItemType.Normal));
					menu.Items.Add(align);


					var center =
						new PopupMenuItem("Center", PopupMenuItemType.SubMenu);
					center.Children.Add
						(new PopupMenuItem("Horizontal", OnHCenterPos, PopupMenuItemType.Normal));
					center.Children.Add
						(new PopupMenuItem("Vertical", OnVCenterPos, PopupMenuItemType.Normal));
					center.Children.Add
						(new PopupMenuItem("Both", OnCenterPos, PopupMenuItemType.Normal));
					menu.Items.Add(center);

					var size =
						new PopupMenuItem("Size", PopupMenuItemType.SubMenu);

					// A single atom gets "Full" sizes; several get "Same" sizes plus fill and
					// gridify items.
					if (nSels == 1) {
						size.Children.Add
							(new PopupMenuItem("Full Width", OnWidthPos, PopupMenuItemType.Normal));
						size.Children.Add
							(new PopupMenuItem("Full Height", OnHeightPos, PopupMenuItemType.Normal));
						size.Children.Add
							(new PopupMenuItem("Full Size", OnSizePos, PopupMenuItemType.Normal));
					} else {
						size.Children.Add
							(new PopupMenuItem("Same Width", OnWidthPos, PopupMenuItemType.Normal));
						size.Children.Add
							(new PopupMenuItem("Same Height", OnHeightPos, PopupMenuItemType.Normal));
						size.Children.Add
							(new PopupMenuItem("Same Size", OnSizePos, PopupMenuItemType.Normal));
						size.Children.Add
							(new PopupMenuItem("Fill in Parent", OnSizeFill, PopupMenuItemType.Normal));
						size.Children.Add
							(new PopupMenuItem("Gridify", OnSizeGridify, PopupMenuItemType.Normal));
						size.Children.Add
							(new PopupMenuItem("Gridify in Parent", OnSizeGridifyInParent, PopupMenuItemType.Normal));
					}

					size.Children.Add
						(new PopupMenuItem("To Grid", OnGridAlignSize, PopupMenuItemType.Normal));

					menu.Items.Add(size);

					// This item only gets added if we have more than two items in our list...
					if (nPosCount > 2) {
						var spacing =
							new PopupMenuItem("Spacing", PopupMenuItemType.SubMenu);
						spacing.Children.Add
							(new PopupMenuItem("Make Horizontal Spacing Even", OnSpaceHorizontalSame, PopupMenuItemType.Normal));
						spacing.Children.Add
							(new PopupMenuItem("Increase Horizontal Spacing", OnSpaceHorizontalInc, PopupMenuItemType.Normal));
						spacing.Children.Add
							(new PopupMenuItem("Decrease Horizontal Spacing", OnSpaceHorizontalDec, PopupMenuItemType.Normal));
						spacing.Children.Add
							(new PopupMenuItem("Remove Horizontal Spacing", OnSpaceHorizontalRemove, PopupMenuItemType.Normal));
						spacing.Children.Add
							(new PopupMenuItem(PopupMenuItemType.Separator));
						spacing.Children.Add
							(new PopupMenuItem("Make Vertical Spacing Even", OnSpaceVerticalSame, PopupMenuItemType.Normal));
						spacing.Children.Add
							(new PopupMenuItem("Increase Vertical Spacing", OnSpaceVerticalInc, PopupMenuItemType.Normal));
						spacing.Children.Add
							(new PopupMenuItem("Decrease Vertical Spacing", OnSpaceVerticalDec, PopupMenuItemType.Normal));
						spacing.Children.Add
							(new PopupMenuItem("Remove Vertical Spacing", OnSpaceVerticalRemove, PopupMenuItemType.Normal));
						menu.Items.Add(spacing);
					}
				}

				// Add this only if only one item is selected...
				if (singleClickItem != null && !singleClickItem.HasCapability(Capability.NotCopyable)) {
					menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
					menu.Items.Add(new PopupMenuItem("Add to Gadgets", OnNewGadget, PopupMenuItemType.Normal));
				}
			}
		}

		private bool CanDeleteSelections()
		{
			// Any NotCopyable atom blocks deletion; an empty selection counts as deletable.
			for (int i = 0; i < _selectionList.Count; ++i) {
				// Make sure the object hasn't explicitly told us it can't be deleted
				if (_selectionList[i].Atom.HasCapability(Capability.NotCopyable)) {
					return false;
				}
			}

			return true;
		}

		private bool CanHaveContents()
		{
			// True if any selected atom can hold children.
			for (int i = 0; i < _selectionList.Count; ++i) {
				if (_selectionList[i].Atom.HasCapability(Capability.CanHaveChildren)) {
					return true;
				}
			}

			return false;
		}

		private bool CanSelectParent()
		{
			// Needs at least one selection, no Page among it, and one non-null parent shared by
			// all.
			if (_selectionList.Count == 0) {
				return false;
			}

			Atom.Atom parent = null;

			for (int i = 0; i < _selectionList.Count; ++i) {
				Atom.Atom atom = _selectionList[i].Atom;

				// Stop condition: it's the page
				if (atom is Page) {
					return false;
				}

				if (parent == null) {
					parent = atom.Parent;
					if (parent == null) {
						return false;
					}
				} else {
					// Make sure it has the same parent as the others
					if (parent != atom.Parent) {
						return false;
					}
				}
			}

			return true;
		}

		private void SpawnNewOp(Op op)
		{
			// The interactive op is cancelled, then the one-shot op is escalated: HandleOpResult
			// runs it at once and installs the next op, so menu actions always replace the current
			// op.
			CancelCurOp(OpCancelReason.NewOpSpawned);
			HandleOpResult(OpResult.Escalate, op);
		}

		private void OnSelectContents()
		{
			SpawnNewOp(new SelectContentsOp(this));
		}

		private void OnSelectParent()
		{
			SpawnNewOp(new SelectParentOp(this));
		}

		private void OnEditActions()
		{
			// The edit UI belongs to whoever subscribed to EditActionsSelected.
			EditActionsSelected?.Invoke();
		}

		public Action EditActionsSelected;

		public Action<DesignToolType> AtomAdded;

		private void OnNewGadget()
		{
			// Asks the UI to make a gadget from each selected atom; the menu offers this only for
			// one copyable atom.
			foreach (DesignSelection sel in _selectionList) {
				if (sel.Atom != null) {
					_appUi.TryCreateGadget(sel.Atom);
				}
			}
		}

		private void OnClearContents()
		{
			SpawnNewOp(new ClearContentsOp(this));
		}

		private void OnDelete()
		{
			SpawnNewOp(new DeleteOp(this));
		}

		private void OnMenuUndo()
		{
			SpawnNewOp(new UndoOp(this));
		}

		private void OnMenuRedo()
		{
			SpawnNewOp(new RedoOp(this));
		}

		private void OnMenuCut()
		{
			SpawnNewOp(new CutOp(this));
		}

		private void OnMenuCopy()
		{
			SpawnNewOp(new CopyOp(this));
		}

		private void OnMenuPaste(Point menuPoint)
		{
			SpawnNewOp(new PasteOp(this, menuPoint));
		}

		private void OnMenuCopyStyle()
		{
			SpawnNewOp(new CopyStyleOp(this));
		}

		private void OnMenuPasteStyle()
		{
			SpawnNewOp(new PasteStyleOp(this));
		}

		private void OnLock()
		{
			SpawnNewOp(new LockOp(this));
			// The selection is sent again after the lock op has run.
			SelectionListChanged?.Invoke(_selectionList);
			AtomCommander?.SendCommandAsync(new PelteMex.Rubicon.Drawing.Commands.SetSelectedAtomsCommand(_selectionList));
		}

		private void OnUnlock()
		{
			SpawnNewOp(new UnlockOp(this));
			SelectionListChanged?.Invoke(_selectionList);
			AtomCommander?.SendCommandAsync(new PelteMex.Rubicon.Drawing.Commands.SetSelectedAtomsCommand(_selectionList));
		}

		private void OnMenuFill()
		{
			SpawnNewOp(new FillOp(this));
		}

		private void OnLeftAlign()
		{
			SpawnNewOp(new AlignmentOp(this, AlignmentType.Left));
		}

		private void OnRightAlign()
		{
			SpawnNewOp(new AlignmentOp(this, AlignmentType.Right));
		}

		private void OnHCenterAlign()
		{
			SpawnNewOp(new AlignmentOp(this, AlignmentType.HCenter));
		}

		private void OnTopAlign()
		{
			SpawnNewOp(new AlignmentOp(this, AlignmentType.Top));
		}

		private void OnBottomAlign()
		{
			SpawnNewOp(new AlignmentOp(this, AlignmentType.Bottom));
		}

		private void OnGridAlign()
		{
			SpawnNewOp(new AlignmentOp(this, AlignmentType.Grid));
		}

		private void OnGridAlignSize()
		{
			SpawnNewOp(new AlignmentOp(this, AlignmentType.GridSize));
		}

		private void OnVCenterAlign()
		{
			SpawnNewOp(new AlignmentOp(this, AlignmentType.VCenter));
		}

		private void OnCenterAlign()
		{
			SpawnNewOp(new AlignmentOp(this, AlignmentType.Center));
		}

		private void OnBringToFront()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.BringToFront));
		}

		private void OnBringForward()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.BringForward));
		}

		private void OnSendToBack()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.SendToBack));
		}

		private void OnSendBackward()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.SendBackward));
		}

		private void OnWidthPos()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.Width));
		}

		private void OnHeightPos()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.Height));
		}

		private void OnSizePos()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.Size));
		}

		private void OnSizeFill()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.FillInParent));
		}

		private void OnSizeGridify()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.Gridify));
		}

		private void OnSizeGridifyInParent()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.GridifyInParent));
		}

		private void OnHCenterPos()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.HCenter));
		}

		private void OnVCenterPos()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.VCenter));
		}

		private void OnCenterPos()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.Center));
		}

		private void OnSwapPos()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.SwapPositions));
		}

		private void OnAlphabetizePos()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.AlphabetizePositions));
		}

		private void OnShufflePos()
		{
			SpawnNewOp(new RepositionOp(this, RepositionType.ShufflePositions));
		}

		private void OnSpaceHorizontalSame()
		{
			SpawnNewOp(new SpacingOp(this, SpacingType.HorzSame));
		}

		private void OnSpaceHorizontalInc()
		{
			SpawnNewOp(new SpacingOp(this, SpacingType.HorzInc));
		}

		private void OnSpaceHorizontalDec()
		{
			SpawnNewOp(new SpacingOp(this, SpacingType.HorzDec));
		}

		private void OnSpaceHorizontalRemove()
		{
			SpawnNewOp(new SpacingOp(this, SpacingType.HorzRemove));
		}

		private void OnSpaceVerticalSame()
		{
			SpawnNewOp(new SpacingOp(this, SpacingType.VertSame));
		}

		private void OnSpaceVerticalInc()
		{
			SpawnNewOp(new SpacingOp(this, SpacingType.VertInc));
		}

		private void OnSpaceVerticalDec()
		{
			SpawnNewOp(new SpacingOp(this, SpacingType.VertDec));
		}

		private void OnSpaceVerticalRemove()
		{
			SpawnNewOp(new SpacingOp(this, SpacingType.VertRemove));
		}

		private void OnMenuSelectorTool()
		{
			// Tool menu items switch tools through the setter, which cancels the running op.
			CurrentTool = DesignToolType.Selector;
		}

		private void OnMenuDynamicSelectorTool()
		{
			CurrentTool = DesignToolType.DynamicSelector;
		}

		private void OnMenuSprayTool()
		{
			CurrentTool = DesignToolType.RectArray;
		}

		private void OnMenuCircSprayTool()
		{
			CurrentTool = DesignToolType.CircArray;
		}

		private void OnMenuScanOrderTool()
		{
			CurrentTool = DesignToolType.ScanOrder;
		}

		private void OnMenuPanTool()
		{
			CurrentTool = DesignToolType.Pan;
		}

		private void OnMenuZoomTool()
		{
			CurrentTool = DesignToolType.Zoom;
		}

		#endregion

		#region Menu Item Handlers

		public void OnMenuZoomIn()
		{
			if (_owner.MainWindow.CurrentPage != null) {
				// Steps from the horizontal scale: 1.0 becomes 1.25, while 6.0 + 0.25 is clamped
				// back to 6.0.
				Zoom(_owner.MainWindow.CurrentPage.Scale.X + DesignMode.SCALE_INC);
			}
		}

		public void OnMenuZoomOut()
		{
			if (_owner.MainWindow.CurrentPage != null) {
				// 0.25 − 0.25 = 0 is clamped up to MIN_ZOOM.
				Zoom(_owner.MainWindow.CurrentPage.Scale.X - DesignMode.SCALE_INC);
			}
		}

		public void Zoom(float newZoom)
		{
			// Out-of-range values are clamped, e.g. 7 becomes 6; the same factor is used on both
			// axes.
			if (newZoom < MIN_ZOOM) {
				newZoom = MIN_ZOOM;
			}

			if (newZoom > MAX_ZOOM) {
				newZoom = MAX_ZOOM;
			}

			_owner.MainWindow.ScaleCurrentPage(new PointF(newZoom, newZoom));
			OnPageCurrentZoomChanged();
		}

		private void OnPageCurrentZoomChanged()
		{
			if (_owner.MainWindow.CurrentPage != null) {
				// Listeners get the horizontal scale. Only pages already known from
				// OnPostPageChanged have their zoom stored, and a fitted page stores null so it is
				// fitted again on return.
				CurrentZoomChanged?.Invoke(_owner.MainWindow.CurrentPage.Scale.X);

				if (_designPageState.TryGetValue(_owner.MainWindow.CurrentPage.PageId, out var pageState)) {
					pageState.Zoom = _owner.MainWindow.IsFitPage() ? null : (float?)_owner.MainWindow.CurrentPage.Scale.X;
				}
			}
		}

		public Action<float> CurrentZoomChanged;

		private void OnMenuActualSize()
		{
			// Unlike Zoom, this does not call OnPageCurrentZoomChanged itself.
			_owner.MainWindow.ScaleCurrentPage(new PointF(1.0f, 1.0f));
		}

		private void OnMenuFitScreen()
		{
			_owner.MainWindow.FitCurrentPage();
		}

		#endregion

		#region Grid Snapping

		public void SnapToGrid(ref Point point)
		{
			// Each snap helper does nothing while grid snapping is off and otherwise uses the
			// manager's grid size.
			if (DesignMngr.GridSnap) {
				PelteMex.Rubicon.Design.DesignSnap.SnapToGrid(ref point, DesignMngr.GridSize);
			}
		}

		public void SnapToGrid(ref Point point, PelteMex.Rubicon.Design.DesignSnapType type)
		{
			if (DesignMngr.GridSnap) {
				PelteMex.Rubicon.Design.DesignSnap.SnapToGrid(ref point, DesignMngr.GridSize, type);
			}
		}

		public void SnapToGrid(ref Rectangle rect)
		{
			if (DesignMngr.GridSnap) {
				PelteMex.Rubicon.Design.DesignSnap.SnapToGrid(ref rect, DesignMngr.GridSize);
			}
		}

		public void SnapAndSizeToGrid(ref Rectangle rect)
		{
			if (DesignMngr.GridSnap) {
				PelteMex.Rubicon.Design.DesignSnap.SnapAndSizeToGrid(ref rect, DesignMngr.GridSize);
			}
		}

		public void ExpandToGrid(ref Rectangle rect)
		{
			if (DesignMngr.GridSnap) {
				PelteMex.Rubicon.Design.DesignSnap.ExpandToGrid(ref rect, DesignMngr.GridSize);
			}
		}

		public void ScalePageToScreen(ref PointF pt)
		{
			//we need to do matrix multiply since scale is not a simple scalar
			AtomMatrix mat = Owner.MainWindow.CurrentPage.ScreenMatrix.Clone();
			mat.ResetTranslation();
			mat.TransformPoint(ref pt);
		}

		public void ScaleScreenToPage(ref PointF pt)
		{
			//we need to do matrix multiply since scale is not a simple scalar
			AtomMatrix mat = Owner.MainWindow.CurrentPage.ScreenMatrix.Clone();
			mat.ResetTranslation();
			// Inverting the translation-free clone turns a screen distance back into page units.
			mat.Invert();
			mat.TransformPoint(ref pt);
		}

		public void SnapMoveToGrid(ref PointF point, MoveItem moveItem)
		{
			if (DesignMngr.GridSnap) {
				// Snaps the atom's corner rather than the cursor: the drag offset is removed in
				// page units, the corner snapped, and the offset added back. With grid 10 at scale
				// 1, point (57, 33) and offset (8, 6) give a corner (49, 27), snapped to (50, 30),
				// so the point becomes (58, 36).
				PointF offset = moveItem.DragOffset;
				ScaleScreenToPage(ref offset);
				Point pt2 = Point.Round(new PointF(point.X - offset.X, point.Y - offset.Y));
				PelteMex.Rubicon.Design.DesignSnap.SnapToGrid(ref pt2, DesignMngr.GridSize);
				point.X = pt2.X + offset.X;
				point.Y = pt2.Y + offset.Y;
			}
		}

		#endregion


		private void SetQaTools(PopupMenu menu)
		{
			// QA preset zooms go through Zoom, so they are clamped and stored like any other zoom
			// change.
			var qaMenu = new PopupMenuItem("QA", PopupMenuItemType.SubMenu);
			qaMenu.Children.Add(new PopupMenuItem(PopupMenuItemType.Separator));
			qaMenu.Children.Add(new PopupMenuItem("Full size", () => Zoom(1f), PopupMenuItemType.Normal));
			qaMenu.Children.Add(new PopupMenuItem("Half size", () => Zoom(0.5f), PopupMenuItemType.Normal));
			qaMenu.Children.Add(new PopupMenuItem("2/3 size", () => Zoom(0.666667f), PopupMenuItemType.Normal));
			qaMenu.Children.Add(new PopupMenuItem("Fit to screen", () => OnMenuFitScreen(), PopupMenuItemType.Normal));
			menu.Items.Add(qaMenu);
		}

		/// <summary>
		/// Carries the new and previous tool for DesginToolChanged.
		/// </summary>
		public class DesignToolChangedEventArgs : EventArgs
		{
			public DesignToolType CurrentTool { get; }

			public DesignToolType PreviousTool { get; }

			public DesignToolChangedEventArgs(DesignToolType currentTool, DesignToolType previousTool)
			{
				CurrentTool = currentTool;
				PreviousTool = previousTool;
			}
		}
	}
}
