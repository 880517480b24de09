using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

using Common.Extension;
using Common.Data;

using PelteMex.AtlasCore.Base;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.LWData;

using static PelteMex.AtlasCore.Base.Input.MouseEventArgs;

namespace PelteMex.Atom
{
	public class InputMethodScanning : InputMethod
	{
		// Settings from the DTC Platform

		public enum ScanMenuLayout		// NOTE: these values are cast as ints in various places, and
										// saved to setting. Don't change existing values or order!
		{
			None,				// no menu
			Up,					// only "go up"
			Reset,				// only "reset"
			Both,				// both "up" and "reset"
		}

		#region ScanMenuItem Definition

		/// <summary>
		/// Meta-info about a Scanning menu item
		/// </summary>
		public class ScanMenuItem
		{
			#region Properties

			public ScanAction Action { get; set; }
			public string SpeakingText { get; set; }

			#endregion

			#region Constructors

			public ScanMenuItem(ScanAction action, string speakingText)
			{
				this.Action = action;
				this.SpeakingText = speakingText;
			}

			#endregion
		}

		#endregion

		#region ScanningState enum Definition

		public enum ScanningState
		{
			None,					// Initial state
			Groups,					// Scanning over groups
			GroupItems,				// Scanning over items in group
			Item,					// Scanning over group item(s)
			Select,					// Selecting group item
			Menu,					// Scanning over menu items
			MenuSelect,				// Starting menu action
		}

		#endregion

		#region ScanningInput enum Definition

		protected enum ScanningInput
		{
			Switch1Down,			// Switch 1 down
			Switch1Up,				// Switch 1 up
			Switch2Down,			// Switch 2 down
			Switch2Up,				// Switch 2 up
		}

		#endregion


		public enum ScanType		// NOTE: these values are cast as ints in various places, and
									// saved to setting. Don't change existing values or order!
		{
			Autoscan,				// items are highlighted automatically, switch selects current item
			TwoSwitch,				// switch 1 highlights next item, switch 2 selects current item
		}

		public enum ScanPattern		// NOTE: these values are cast as ints in various places, and
									// saved to setting. Don't change existing values or order!
		{
			RowColumn,				// Group by rows, then by item in row, continues across rows
			ColumnRow,				// Group by columns, then by item in column, continues across columns
			Linear,					// Scan in reading order with items left->right, then top->bottom
		}

		public enum ScanAction
		{
			Up,						// Scanning Explorer "up"
			Reset,					// Scanning Explorer "reset"
			Cancel,					// Cancel current operation
		}
		
		#region Settings

		public const string SETTING_TYPE = "ScanType";
		public const string SETTING_PATTERN = "ScanningPattern";
		public const string SETTING_SPEED = "ScanningSpeedMSec";
		public const string SETTING_NUMPASSES = "ScanningNumPasses";
		public const string SETTING_ZOOM = "ScanningZoom";
		public const string SETTING_MENULAYOUT = "ScanningMenuLayout";
		public const string SETTING_POSTPASSACTION = "ScanningPostPassAction";
		public const string SETTING_HOLDTIME = "ScanningHoldTime";
		public const string SETTING_RELEASETIME = "ScanningReleaseTime";

		#endregion

		#region Constants

		// Rubicon compatible defaults
		public const ScanType DEFAULT_SCANTYPE = ScanType.Autoscan;
		public const ScanPattern DEFAULT_PATTERN = ScanPattern.RowColumn;
		public const ScanMenuLayout DEFAULT_MENULAYOUT = ScanMenuLayout.Up;
		public const ScanAction DEFAULT_POSTPASSACTION = ScanAction.Up;
		public const int DEFAULT_SPEED = 1500;
		public const int DEFAULT_NUMPASSES = 2;
		public const bool DEFAULT_ZOOM = false;
		public const int DEFAULT_HOLDTIME = 0;
		public const int DEFAULT_RELEASETIME = 0;

		/// <summary>
		/// Bounds on the pause after entering a new level, in milliseconds.
		/// </summary>
		public const int MIN_LEVELINTERVAL = 500;
		public const int MAX_LEVELINTERVAL = 750;

		#endregion

		#region Fields

		private const string SETTING_HIGHLIGHTSTYLE = "ScanningHighlightStyle";
		private const string SETTING_HIGHLIGHTCOLOR = "ScanningHighlightColor";

		/// <summary>
		/// Also marks "not started" for the switch and tick timers, and "no scan order" in
		/// SortLinear.
		/// </summary>
		protected const int RESET_VAL = -1;							// for scanning indexes

		private int _holdTime;
		private bool _waitForRelease;
		private int _sw1Start;
		private int _sw2Start;

		// Model
		protected IScreenModelItem[,] _scanModel;	// Source data

		// Scanning State
		protected int _scanPassStart;
		protected int _levelDelayStart;
		protected ScanningState _scanState;			// As per above definition
		protected ScanningState _prevMenuScanState;
		protected ScanMenuItem[] _scanMenu;
		protected int? _curMenuIdx;
		protected int _currMenuX;
		protected int _currMenuY;
		/// <summary>
		/// Fractions of the seed item's size that bound the band used to group items into rows or
		/// columns.
		/// </summary>
		protected float _rangeStart = 0.05f;
		protected float _rangeEnd = 0.95f;

		// Scan item data
		protected Atom _topScanAtom;
		protected IScreenModelItem _curItem;			// Current Group Item
		protected int _curGroupIndex;
		protected int _curItemIndex;
		protected int _curRowPass;
		protected int _curColPass;

		// Settings
		protected ScanType _scanType;
		protected ScanPattern _initScanPattern;
		protected int _scanInterval;
		protected int _numPasses;
		protected bool _zoom;
		protected ScanMenuLayout _menuLayout = ScanMenuLayout.Up;
		protected bool _speakCue;
		protected ScanAction _postPassAction;

		protected Stack<ScanStateItem> _stateStack;

		protected IScanningHelper _scanningHelper;

		#endregion

		#region Properties

		public ScanningState ScanState => _scanState;
		public ScanMenuItem[] ScanMenu => _scanMenu;
		public int? CurMenuIdx => _curMenuIdx;

		private Rectangle _menuAtomRect;
		public Rectangle ScreenRect => _targetAtom.ScreenRect;

		private bool WaitingOnLevelDelay => _levelDelayStart != RESET_VAL;

		private bool ScanInProgress => _scanPassStart != RESET_VAL;

		#endregion


		#region Constructors

		public InputMethodScanning(IInputHandler inputHandler, Atom atom)
			: base(inputHandler, atom)
		{
			_type = InputMethodType.Scanning;

			Setting_HighlightColor = SETTING_HIGHLIGHTCOLOR;
			Setting_HighlightStyle = SETTING_HIGHLIGHTSTYLE;
			_scanPassStart = RESET_VAL;
			_levelDelayStart = RESET_VAL;
			_sw1Start = RESET_VAL;
			_sw2Start = RESET_VAL;

			_stateStack = new Stack<ScanStateItem>();

			// Runs after the sentinels are set and before the helper exists. Hotkeys are only
			// bound when a target atom is present.
			ReloadSettings();

			_scanningHelper = ScanningHelperFactory.Create();
			_scanningHelper.OnScanAction += _scanningHelper_OnScanAction;

			METHODNAME = "InputMethodScanning";
		}

		#endregion

		#region HighlightItem

		/// <summary>
		/// Highlight an item on the screen model using the settings
		/// for Scanning highlight method. Raise the ScreenModelChanged
		/// event when this is done to notify the client.
		/// </summary>
		protected override void HighlightItem(IScreenModelItem item, bool highlight, bool doHighlightEvent, bool isZoomed = false)
		{
			if (item == null)
			{
				return;
			}

			// Zoom and style are set before the base call, so any event raised there sees the
			// updated item.
			item.Zoomed = isZoomed;

			item.Highlighted = highlight;
			item.HighlightStyle = _highlightInfo.Style;
			item.HighlightColor = _highlightInfo.Color;

			base.HighlightItem(item, highlight, doHighlightEvent, isZoomed);
		}

		#endregion

		#region ReloadSettings

		/// <summary>
		/// Load the default Scanning settings from the LWData settings.
		/// </summary>
		public override void ReloadSettings()
		{
			_scanInterval = LWDataManager.Settings.GetInteger(SETTING_SPEED, DEFAULT_SPEED);
			_initScanPattern = LWDataManager.Settings.GetEnum<ScanPattern>(SETTING_PATTERN, ScanPattern.RowColumn);
			_numPasses = LWDataManager.Settings.GetInteger(SETTING_NUMPASSES, DEFAULT_NUMPASSES);
			_zoom = LWDataManager.Settings.GetBoolean(SETTING_ZOOM, DEFAULT_ZOOM);
			_scanType = LWDataManager.Settings.GetEnum<ScanType>(SETTING_TYPE, ScanType.Autoscan);

			_menuLayout = LWDataManager.Settings.GetEnum<ScanMenuLayout>(SETTING_MENULAYOUT, ScanMenuLayout.Up);
			_postPassAction = LWDataManager.Settings.GetEnum<ScanAction>(SETTING_POSTPASSACTION, ScanAction.Up);
			_holdTime = LWDataManager.Settings.GetInteger(SETTING_HOLDTIME, DEFAULT_HOLDTIME);

			if (_mainWindow?.AppMngr != null)
			{
				_speakCue = _mainWindow.AppMngr.SettingsCache.SpeakAudioCue;
			}

            if (_targetAtom != null)
            {
                Keys switch1Key = (Keys)LWDataManager.Settings.GetInteger(SETTING_SWITCH1KEY, (int)Keys.Left);
                Keys switch2Key = Keys.None;

                // In autoscan, switch 2 stays Keys.None, so its user hotkey is cleared.
                if (_scanType == ScanType.TwoSwitch)
                    switch2Key = (Keys)LWDataManager.Settings.GetInteger(SETTING_SWITCH2KEY, (int)Keys.Right);

                IHotkeyHelper hotkeyHelper = HotkeyHelperFactory.Create();
                if (hotkeyHelper != null)
                {
                    hotkeyHelper.SetHotkey(switch1Key.ToString(), HotkeySwitch.UserSwitch1);
                    hotkeyHelper.SetHotkey(PelteMex.AtlasCore.NetStandard.Hardware.HardwareInformation.Service.Switch1Hotkey.ToString(), HotkeySwitch.DeviceSwitch1);
                    hotkeyHelper.SetHotkey(switch2Key.ToString(), HotkeySwitch.UserSwitch2);
                    hotkeyHelper.SetHotkey(PelteMex.AtlasCore.NetStandard.Hardware.HardwareInformation.Service.Switch2Hotkey.ToString(), HotkeySwitch.DeviceSwitch2);
                }
            }

            // Base runs last, after this class's settings are loaded.
            base.ReloadSettings();
		}

#endregion

#region Update/Reset/Enable

		/// <summary>
		/// Execute scanning tasks. Called from the GUI object's
		/// OnPaint handler, which is a bit of a hack to avoid
		/// the need to implement a background timer thread that
		/// then waits on the GUI thread.
		/// </summary>
		protected override void OnUpdate()
		{
			int tick = Environment.TickCount;

			// Hold time: after scanning speed interval, highlight current
			// Select if it remains that way for the hold time.
			if (_holdTime > 0 && !_waitForRelease)
			{
				// With a hold time, presses never reach OnSwitch's on-demand build. In two-switch
				// mode the autoscan branch below is never reached, so the model is built here.
				if (_screenModel.Count == 0)
				{
					BuildScanModel();

					MoveScanNext();
				}

				if (_sw1Start != RESET_VAL)
				{
					float sw1Total = tick - _sw1Start;
					// Subtracting TickCount values still gives the right elapsed time across its
					// wraparound, because int arithmetic here is unchecked.
					if (tick - _sw1Start >= _holdTime)
					{
						// If the hold time reaches or exceeds the pending select time,
						// do the switch action
						_sw1Start = RESET_VAL;
						// Blocks further hold actions until this switch is released, since
						// OnSwitch clears the flag only on an Up event.
						_waitForRelease = true;

						DePendingSelectAll();

						// In autoscan, holding switch 1 selects. In two-switch mode it only
						// advances.
						if (_scanType == ScanType.Autoscan)		// Switch 1 or Key 1
						{
							DoSwitchAction();
						}
						else
						{
							MoveScanNext();
						}
					}
					else
					{
						// Highlight or pending select all items (maximum 12) in a group
						List<IScreenModelItem> items = new List<IScreenModelItem>();

						if (_scanState == ScanningState.Groups)
						{
							int groupSize = GetNumGroupItems(_curGroupIndex);
							for (int i = 0; i < groupSize; i++)
							{
								var screenModelItem = _scanModel[_curGroupIndex, i];
								if (screenModelItem != null)
								{
									items.Add(screenModelItem);
								}
							}
						}
						else
						{
							if (_curItem != null)
							{
								items.Add(_curItem);
							}
						}

						// Calculating pending select percentage for presentation
						int delta = (int)((sw1Total / _holdTime) * 100);
						if (_scanType != ScanType.Autoscan)
						{
							// scanning type is two switch, we count down
							delta = 100 - delta;
						}

						foreach (IScreenModelItem item in items)
						{
							if (item != null)
							{
								item.HighlightColor = HighlightInfo.Color;
								item.PendingSelectionPercentage = delta;
							}
						}
					}

					// While a switch is held, autoscan does not advance, so the highlight stays on
					// the item being selected.
					return;
				}
				else if (_sw2Start != RESET_VAL)
				{
					float sw2Total = tick - _sw2Start;
					if (sw2Total >= _holdTime)
					{
						_sw2Start = RESET_VAL;
						_waitForRelease = true;

						DePendingSelectAll();

						DoSwitchAction();
					}
					else
					{
						// Highlight or pending select all items (maximum 12) in a group
						List<IScreenModelItem> items = new List<IScreenModelItem>();
						if (_scanState == ScanningState.Groups)
						{
							int groupSize = GetNumGroupItems(_curGroupIndex);
							for (int i = 0; i < groupSize; i++)
							{
								var screenModelItem = _scanModel[_curGroupIndex, i];
								if (screenModelItem != null)
								{
									items.Add(screenModelItem);
								}
							}
						}
						else
						{
							if (_curItem != null)
							{
								items.Add(_curItem);
							}
						}

						// Calculating pending select percentage for presentation
						int pendingDelta = (int)((sw2Total / _holdTime) * 100);

						foreach (IScreenModelItem item in items)
						{
							if (item != null)
							{
								item.HighlightColor = HighlightInfo.Color;
								item.PendingSelectionPercentage = pendingDelta;
							}
						}
					}

					return;
				}
			}

			// Scanning interval has three levels:
			// 1: Before scanning begins (long pause after keypress)
			// 2: During scanning (continuous)
			// 3: After scanning ends (long pause before start)

			if (_scanType != ScanType.Autoscan)
			{
				return;
			}

			if (WaitingOnLevelDelay)
			{
				int adjScanInterval = _scanInterval;

				// SPEED: Threshold the pre-Scanning pause (only)
				if (adjScanInterval < MIN_LEVELINTERVAL)
				{
					adjScanInterval = MIN_LEVELINTERVAL;
				}

				if (adjScanInterval > MAX_LEVELINTERVAL)
				{
					adjScanInterval = MAX_LEVELINTERVAL;
				}

				// After this pause the interval timer restarts, so the first step comes after the
				// clamped delay plus one full interval. With the default 1500 ms, that is 750 +
				// 1500.
				if (tick - _levelDelayStart >= adjScanInterval)
				{
					_scanPassStart = Environment.TickCount;
					_levelDelayStart = RESET_VAL;
				}
				else
				{
					return;
				}
			}

			if (!ScanInProgress)
			{
				return;
			}

			if (tick - _scanPassStart < _scanInterval)
			{
				return;
			}

			// Reset counter that's before scanning or between scanning passes
			_scanPassStart = Environment.TickCount;

			// Build scanning model if it doesn't exist
			if (_screenModel.Count == 0)
			{
				BuildScanModel();
			}

			MoveScanNext();
		}

		/// <summary>
		/// Reset all scanning state
		/// </summary>
		public override void Reset(ScreenModelFlags flags)
		{
			Reset(null, flags);
		}

		private void Reset(IScreenModelItem startItem)
		{
			Reset(startItem, _modelFlags);
		}

		private void Reset(IScreenModelItem startItem, ScreenModelFlags flags)
		{
			// A null start item means going home: the state stack is emptied and the home level is
			// pushed as its only entry. A stack count of 1 is what "home" means to ShouldShowMenu
			// and BuildMenu.
			bool doHome = startItem == null;

			// Reset input state
			base.Reset(flags);

			if (doHome)
			{
				_stateStack.Clear();
				_topScanAtom = null;
			}
			else
			{
				// Save focus info - rebuild model will take care of this
				_topScanAtom = _curItem.TargetAtom;
			}

			ShowMenu(false);

			if (doHome)
			{
				PushState();
			}

			_scanModel = null;

			// Clear scanning state
			_curItem = null;
            _curRowPass = 0;
			_curColPass = 0;
			// -1 so the first advance increments onto group 0.
			_curGroupIndex = RESET_VAL;
			_curItemIndex = RESET_VAL;
			_currMenuX = 0;
			_currMenuY = 0;
			// Restarts the autoscan interval, so the first highlight after a reset comes one full
			// interval later.
			_scanPassStart = Environment.TickCount;
			_sw1Start = RESET_VAL;
			_sw2Start = RESET_VAL;
			ResetScanState();

			if (!doHome)
			{
				// Rebuild the model
				this.BuildScanModel();
			}
		}

#endregion

#region IInput implementation

		/// <summary>
		/// Handle system buttons (not implemented for Rubicon,
		///		used for DTC touch keys)
		/// </summary>
		public override void OnSysButtonDown(SysButton eBtn)
		{
			switch (eBtn)
			{
				case SysButton.ScanSelect1:
					OnSwitch(ScanningInput.Switch1Down);
					return;
				case SysButton.ScanSelect2:
					OnSwitch(ScanningInput.Switch2Down);
					return;
				default:
					base.OnSysButtonDown(eBtn);
					return;
			}
		}

		/// <summary>
		/// Handle system buttons (not implemented for Rubicon,
		///	used for DTC touch keys)
		/// </summary>
		public override void OnSysButtonUp(SysButton eBtn)
		{
			switch (eBtn)
			{
				case SysButton.ScanSelect1:
					OnSwitch(ScanningInput.Switch1Up);
					return;
				case SysButton.ScanSelect2:
					OnSwitch(ScanningInput.Switch2Up);
					return;
				default:
					base.OnSysButtonUp(eBtn);
					return;
			}
		}

		/// <summary>
		/// Reset highlight on app's screen at mouse DOWN event
		/// </summary>
		public override void OnMouseDown(MouseEventArgs e)
		{
			// Any pointer use drops scanning back to home.
			Reset();
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Show highlight again
		/// </summary>
		public override void OnMouseUp(MouseEventArgs e)
		{
			Reset();
			base.OnMouseUp(e);
		}

#endregion

#region State Management

		/// <summary>
		/// Handle Scanning switch events
		/// </summary>
		/// <param name="inputType"></param>
		protected void OnSwitch(ScanningInput inputType)
		{
			Log(string.Format("OnSwitch(): input type is {0}.", inputType));

			// If a hold time setting exists, only track the switch timing here;
			// OnUpdate does the switch action once the hold time is reached.
			if (_holdTime > 0)
			{
				// The start time is kept on a repeated Down, so key auto-repeat does not restart
				// the hold.
				if (inputType == ScanningInput.Switch1Down && _sw1Start == RESET_VAL)
				{
					_sw1Start = Environment.TickCount;
				}

				if (inputType == ScanningInput.Switch1Up)
				{
					_sw1Start = RESET_VAL;
					_waitForRelease = false;
				}

				if (inputType == ScanningInput.Switch2Down && _sw2Start == RESET_VAL)
				{
					_sw2Start = Environment.TickCount;
				}

				if (inputType == ScanningInput.Switch2Up)
				{
					_sw2Start = RESET_VAL;
					_waitForRelease = false;
				}

				// Abort switch processing if HoldTime is active
				return;
			}

			// Default Rubicon code:
			if (_scanType == ScanType.TwoSwitch)    // Switch 2
			{
				// If the model is null - it has been explicitly disabled or something bad happened. Key presses are ignored.
				if (_screenModel.Count == 0)
				{
					// A release cannot trigger the on-demand build, so only a press wakes an empty
					// model.
					if (inputType == ScanningInput.Switch2Up)
					{
						return;
					}

					BuildScanModel();

					if (_screenModel.Count == 0)
					{
						return;
					}
				}

				// Switch 1 moves to the next item in two-switch scanning
				if (inputType == ScanningInput.Switch1Down)
				{
					MoveScanNext();
					return;
				}
			}

			if (_screenModel.Count == 0)
			{
				return;
			}

			// Up events do nothing without a hold time. Each press acts once.
			if (inputType == ScanningInput.Switch1Down || inputType == ScanningInput.Switch2Down)
			{
				DoSwitchAction();
			}
		}

		private void DoSwitchAction()
		{
			// Select, Item and MenuSelect map to None here, and a press in those states resets to
			// home.
			ScanningState newState = GetNextState();
			switch (newState)
			{
				case ScanningState.None:
					Reset();
					break;

				case ScanningState.Select:  // no chance of this if showing the menu
					SelectCurrent(true);
					break;

				case ScanningState.MenuSelect:
					SelectCurMenuItem();
					break;

				default:
					PushState();
					_scanState = newState;
					// -1 pauses the interval timer until the level delay set below has elapsed.
					_scanPassStart = RESET_VAL;
					_sw1Start = RESET_VAL;
					_sw2Start = RESET_VAL;
					MoveScanNext();

					// Started after the first item of the new level is already highlighted, so the
					// pause counts from that highlight.
					_levelDelayStart = Environment.TickCount;
					break;
			}
		}

		protected void SelectCurrent(bool pushState)
		{
			if (_curItem == null)
			{
				return;
			}

			if (_curItem.TargetAtom == null)
			{
				Reset();
				return;
			}


			// Group items drill down: the current level is pushed, and the model is rebuilt inside
			// the item's atom.
			if ((_curItem.Flags & ScreenModelItemFlags.IsGroup) != 0)
			{
				if (pushState)
                {
                    PushState();
				}

				Reset(_curItem);
				MoveScanNext();

				_levelDelayStart = Environment.TickCount;
			}
			else            // If it's not a group, you've got a button to click, not another set to open
			{
				// Move mouse to center of highlighted item
				Rectangle itemScreenRect = _curItem.BoundingBox;
				// Clicks the item's centre. A box at X=100 with width 50 gives x=125.
				int xMid = itemScreenRect.X + itemScreenRect.Width / 2;
				int yMid = itemScreenRect.Y + itemScreenRect.Height / 2;

				DoSelection(_curItem, new MouseEventArgs(MouseButtons.Left, 0, xMid, yMid, 0));
			}
		}

		protected void MoveScanNext()
		{
			if (_scanModel == null)
			{
				return;
			}

			// Highlight events are suspended while highlights change. Every exit path below must
			// set this back to true.
			AutoUpdateHighlight = false;

			Log("MoveScanNext(): begun. ScanState==" + _scanState.ToString());

			IScreenModelItem lastItem = null;			// For setting current menu position

			// Clear current scan target
			if (_curItem != null)
			{
				if (_curItem.TargetAtom != null)
				{
					_menuAtomRect = _curItem.TargetAtom.ScreenRect;
				}
				else
				{
					_menuAtomRect.Width = 0;
				}

				HighlightItem(_curItem, false, true);
				_curItem = null;
			}

			UnhighlightAll();
			DePendingSelectAll();

			// Jump to menu if showing
			if (MoveMenuNext())
			{
				AutoUpdateHighlight = true;
				return;
			}

			// Special case: only 1 group
			if (_scanState == ScanningState.Groups && _scanModel.GetUpperBound(0) == 0 && GetNumGroupItems(0) > 1)
			{
				_curGroupIndex = 0;
				_scanState = ScanningState.GroupItems;
			}

			// Scan over items
			switch (_scanState)
			{
				#region ScanningState.Groups

				case ScanningState.Groups:
					if (!UpdateScanLocation(ref _curRowPass, ref _curGroupIndex, _scanModel.GetUpperBound(0)))
					{
						AutoUpdateHighlight = true;
						Log("MoveScanNext(): exited due to no group scan location update.");
						return;
					}

					int numGroupItems = GetNumGroupItems(_curGroupIndex);
					Log("MoveScanNext(): number of items in group " + _curGroupIndex.ToString() + " is " + numGroupItems.ToString());

					// Highlight 1st item in group (if any) so transition isn't blank
					for (int x = 0; x < numGroupItems; x++)
					{
						IScreenModelItem itemInGroup = _scanModel[_curGroupIndex, x];

						if (itemInGroup == null)
						{
							Log("MoveScanNext(): broke group scan due to null item.");
							break;
						}

						lastItem = itemInGroup;

						// Special case: only 1 item in group
						if (numGroupItems == 1)
						{
							Log("MoveScanNext(): only one item in current group.");
							_curItem = itemInGroup;
						}

						// Only the group's first item is zoomed, so a whole group does not zoom at
						// once.
						bool zoomIn = x == 0 && _zoom;
						HighlightItem(itemInGroup, true, true, zoomIn);
					}
					break;
				#endregion

				#region ScanningState.GroupItems

				case ScanningState.GroupItems:
					int numItems = GetNumGroupItems(_curGroupIndex);
					if (numItems <= 0)
					{
						AutoUpdateHighlight = true;
						Log("MoveScanNext(): exited due to no items.");
						return;
					}

					if (!UpdateScanLocation(ref _curColPass, ref _curItemIndex, numItems - 1))
					{
						AutoUpdateHighlight = true;
						Log("MoveScanNext(): exited due to nothing to update.");
						return;
					}

					// Scan over group items
					IScreenModelItem groupItem = _scanModel[_curGroupIndex, _curItemIndex];
					if (groupItem == null)
					{
						AutoUpdateHighlight = true;
						Log("MoveScanNext(): exited due to no group_item.");
						return;
					}

					_curItem = groupItem;
					lastItem = groupItem;
					if (numItems > 1)
					{
						Log(string.Format("MoveScanNext(): in group items for group {0}, highlighting item with index {1}.", _curGroupIndex, _curItemIndex));
						HighlightItem(groupItem, true, true, _zoom);
					}
					else
					{
						// Special case: only 1 item in group
						AutoUpdateHighlight = true;
						SelectCurrent(false);
					}
					break;
				#endregion

				default:
					Log("MoveScanNext(): calling Reset() because something went wrong.");
					Reset();

					break;
			}

			// The menu opens at the last highlighted item's top-left corner.
			if (lastItem != null)
			{
				_currMenuX = lastItem.BoundingBox.X;
				_currMenuY = lastItem.BoundingBox.Y;
			}

			AutoUpdateHighlight = true;
			Log("MoveScanNext(): completed.");
		}

		private void DePendingSelectAll()
		{
			if (_screenModel.Count > 0)
			{
				foreach (IScreenModelItem item in _screenModel)
				{
					item.PendingSelectionPercentage = 0;
				}
			}
		}

		private bool UpdateScanLocation(ref int curPass, ref int curLocIdx, int maxLocIdx)
		{
			curLocIdx++;

			if (curLocIdx <= maxLocIdx)
			{
				return true;
			}

			curLocIdx = 0;
			curPass++;

			// Passes end only below the home level (stack above one) and only when _numPasses is
			// positive. Zero means scanning never gives up. With 2 passes, the action fires on the
			// second wrap, when curPass reaches 2.
			if (_numPasses > 0 && curPass > (_numPasses - 1) && _stateStack.Count > 1)
			{
				// Setting to let scan start over or Up a level
				if (_postPassAction == ScanAction.Up)
				{
					PopState();
				}
				else        // Restart
				{
					Reset();
				}
				return false;
			}

			if (ShouldShowMenu())
			{
				// Set to -1 so the first step after the menu closes lands on index 0. Returning
				// false makes the caller stop without highlighting anything this step.
				curLocIdx = RESET_VAL;
				ShowMenu(true);
				return false;
			}

			return true;
		}

		protected void ResetScanState()
		{
			_scanState = ScanningState.Groups;
		}

		protected ScanningState GetNextState()
		{
			switch (_scanState)
			{
				case ScanningState.None:
					return ScanningState.Groups;

				case ScanningState.Groups:
					return ScanningState.GroupItems;

				case ScanningState.GroupItems:
					return ScanningState.Select;

				case ScanningState.Menu:
					return ScanningState.MenuSelect;

				default:
					return ScanningState.None;
			}
		}

		private bool ShouldShowMenu()
		{
			return (_menuLayout != ScanMenuLayout.None && _stateStack.Count > 1) || (_modelFlags & ScreenModelFlags.DragTarget) != 0;
		}

		#endregion

		#region State Stack

		private void PushState()
		{
			_stateStack.Push(new ScanStateItem(_topScanAtom, _scanState, _curGroupIndex, _curItemIndex));
		}

		private void PopState()
		{
			ShowMenu(false);

			// Clearing the screen model makes OnUpdate rebuild it, scoped to the restored
			// _topScanAtom. Until then MoveScanNext returns early because _scanModel is null.
			ClearScreenModel();
			_scanModel = null;

			_curItem = null;
            _curRowPass = 0;
			_curColPass = 0;
			_currMenuX = 0;
			_currMenuY = 0;

			// Stack.Pop throws InvalidOperationException when empty. Up is only offered, and the
			// pass limit only pops, when the stack holds more than one entry.
			ScanStateItem state = _stateStack.Pop();
			_curGroupIndex = state.GroupIndex;
			_curItemIndex = state.ItemIndex;
			_scanState = state.State;
			_topScanAtom = state.TopScanAtom;

			// State-based data adjustment
			switch (_scanState)
			{
				case ScanningState.GroupItems:
					_curItemIndex = RESET_VAL;
					break;

				case ScanningState.Groups:
					_curGroupIndex = RESET_VAL;
					break;

				case ScanningState.Item:
					_curItemIndex = RESET_VAL;
					_curGroupIndex = RESET_VAL;
					break;
			}

			_scanPassStart = Environment.TickCount;
			_sw1Start = RESET_VAL;
			_sw2Start = RESET_VAL;
		}

		#endregion

		#region Scanning Menu

		private void ShowMenu(bool show)
		{
			// Show
			if (show)
			{
				BuildMenu();

				_prevMenuScanState = _scanState;
				_scanState = ScanningState.Menu;
				_curMenuIdx = null;

				// The helper gets a copy of the menu array, positioned at the last scanned item.
				_scanningHelper?.ShowMenu(new List<ScanMenuItem>(_scanMenu), _currMenuX, _currMenuY);

				MoveMenuNext();
			}

			// Hide
			else
			{
				_curMenuIdx = null;

				// Reset calls this before ResetScanState, so the value restored on that path is
				// overwritten.
				_scanState = _prevMenuScanState;

				_scanningHelper?.ShowMenu(null, 0, 0);
			}
		}

		private void BuildMenu()
		{
			if (_scanningHelper == null)
			{
				return;
			}

			// Count Cancel menu item
			int numItems = 0;
			if ((_modelFlags & ScreenModelFlags.DragTarget) != 0)
			{
				numItems++;
			}

			// Insert Up Menu Item
			ScanMenuLayout menuLayout = _menuLayout;

			// No Up at Home level
			if (_stateStack.Count <= 1)
			{
				menuLayout = ScanMenuLayout.None;
			}
			else if (_stateStack.Count <= 2 && menuLayout == ScanMenuLayout.Both)
			{
				menuLayout = ScanMenuLayout.Up;
			}

			if (menuLayout == ScanMenuLayout.Both)
			{
				numItems += 2;
			}
			else if (menuLayout != ScanMenuLayout.None)
			{
				numItems += 1;
			}

			// Create the menu as an array of items
			_scanMenu = null;

			// ShouldShowMenu's conditions guarantee at least one entry whenever the menu is shown.
			// A null menu makes MoveMenuNext a no-op.
			if (numItems <= 0)
			{
				return;
			}

			_scanMenu = new ScanMenuItem[numItems];

			numItems = 0;

			// Add Cancel menu item
			if ((_modelFlags & ScreenModelFlags.DragTarget) != 0)
			{
				_scanMenu[numItems++] = _scanningHelper.GetMenuItem(ScanAction.Cancel);
			}

			// Add Up menu item
			if (menuLayout == ScanMenuLayout.Both || menuLayout == ScanMenuLayout.Up)
			{
				_scanMenu[numItems++] = _scanningHelper.GetMenuItem(ScanAction.Up);
			}

			// Add Reset menu item
			if (menuLayout == ScanMenuLayout.Both || menuLayout == ScanMenuLayout.Reset)
			{
				_scanMenu[numItems] = _scanningHelper.GetMenuItem(ScanAction.Reset);
			}
		}

		private bool MoveMenuNext()
		{
			if (_scanState != ScanningState.Menu || _scanMenu == null)
			{
				return false;
			}

			// Past the last entry the menu hides and this returns false, so the same MoveScanNext
			// call goes on to scan the page at the restored state.
			if (_curMenuIdx != null)
			{
				_scanningHelper?.HighlightMenuItem(_scanMenu[(int)_curMenuIdx], false, _highlightInfo.Style, _highlightInfo.Color, _zoom);
			}

			if (_curMenuIdx == null)
			{
				_curMenuIdx = 0;
			}
			else
			{
				_curMenuIdx++;
				if (_curMenuIdx >= _scanMenu.Length)
				{
					// Unhighlight
					_curMenuIdx = null;

					// Return to noninput
					ShowMenu(false);

					return false;
				}
			}

			if (_speakCue)
			{
				SpeakMenuItem(_scanMenu[(int)_curMenuIdx]);
			}

			UpdateScreen();

			if (_curMenuIdx != null)
			{
				_scanningHelper?.HighlightMenuItem(_scanMenu[(int)_curMenuIdx], true, _highlightInfo.Style, _highlightInfo.Color, _zoom);
			}

			return true;
		}

		private void _scanningHelper_OnScanAction(ScanAction action)
		{
			TakeMenuAction(action);
		}

		private void TakeMenuAction(ScanAction action)
		{
			switch (action)
			{
				case ScanAction.Up:
					PopState();
					break;

				case ScanAction.Reset:
					Reset();
					break;

				case ScanAction.Cancel:
					base.OnSelect(OnSelectType.Cancel, null, 0, null);
					break;
			}
		}

		/// <summary>
		/// Handle user select of scanning menu item
		/// </summary>
		private void SelectCurMenuItem()
		{
			if (_curMenuIdx == null || _scanMenu == null)
			{
				Reset();
				return;
			}

			_currMenuX = 0;
			_currMenuY = 0;

			ScanMenuItem item = _scanMenu[(int)_curMenuIdx];
			if (item != null)
			{
				TakeMenuAction(item.Action);
			}
		}

		/// <summary>
		/// Speak the text for the scanning menu item
		/// </summary>
		/// <param name="menuItem"></param>
		private void SpeakMenuItem(ScanMenuItem menuItem)
		{
			if (menuItem == null)
			{
				return;
			}

			_mainWindow.AppMngr.SpeakAudioCue(menuItem.SpeakingText);
		}

		#endregion

		#region BuildScanModel

		protected class ScanModelItem
		{
			#region Properties

			public int GroupIndex { get; set; }
			public int ItemIndex { get; set; }
			public IScreenModelItem ScreenItem { get; set; }

			#endregion

			#region Constructors

			public ScanModelItem()
			{
			}

			public ScanModelItem(int groupIdx, int itemIdx, IScreenModelItem screenItem)
			{
				this.GroupIndex = groupIdx;
				this.ItemIndex = itemIdx;
				this.ScreenItem = screenItem;
			}

			#endregion
		}

		protected class ScanStateItem
		{
			#region Properties

			public Atom TopScanAtom { get; set; }
			public ScanningState State { get; set; }
			public int GroupIndex { get; set; }
			public int ItemIndex { get; set; }

			#endregion

			#region Constructors

			/// <summary>
			/// Construct with definitive data
			/// </summary>
			public ScanStateItem(Atom topScanAtom, ScanningState state, int groupIndex, int itemIndex)
			{
				this.TopScanAtom = topScanAtom;
				this.State = state;
				this.GroupIndex = groupIndex;
				this.ItemIndex = itemIndex;
			}

			#endregion
		}

		/// <summary>
		/// Build the model from scratch
		/// </summary>
		private void BuildScanModel()
		{
			// First pass: fill the model with page data

			// Set loop pass based on setting
			ScanPattern initPattern = _initScanPattern;

			Atom atom = _topScanAtom;

			bool refreshModelFlags = true;
			bool multiPage = false;

			if (atom == null)
			{
				// Start at the home page/book - or destination page from the gotolink on a regular atom
				atom = _mainWindow;

				multiPage = true;

				if (atom == null)
				{
					return;
				}
			}
			else if (atom.GroupScanType == GroupScanType.Custom)
			{
				// Followed a goto link to another page - use linear order
				initPattern = ScanPattern.Linear;
			}

			RebuildScreenModel(atom, refreshModelFlags, _modelFlags);
			if (_screenModel.Count == 0)
			{
				return;
			}

			// See if we have to divide up the model between multiple pages
			bool morePages = false;
			bool customPattern = false;
			Page currentPage = null;

			if (multiPage)
			{
				foreach (IScreenModelItem item in _screenModel)
				{
					Page page = item.TargetAtom?.PageOf();

					// Have to divide up scan model pages?
					if (page != currentPage)
					{
						if (currentPage != null)
						{
							morePages = true;
						}

						if (page != null && page.GroupScanType == GroupScanType.Custom)
						{
							customPattern = true;
						}

						currentPage = page;
					}
				}
			}

			List<PageScanItem> pageScanItemList = new List<PageScanItem>(10);
			// Only when the home view spans several pages and one of them is custom: each custom
			// page gets its own scan list, while all other pages share one list.
			if (multiPage && morePages && customPattern)
			{
				PageScanItem customPageScanItem = null;
				PageScanItem normalPageScanItem = null;

				currentPage = null;
				foreach (IScreenModelItem item in _screenModel)
				{
					Page page = item.TargetAtom?.PageOf();

					// Have to divide up scan model pages?
					if (page != currentPage)
					{
						if (page != null && page.GroupScanType == GroupScanType.Custom)
						{
							// Separate scanning model for custom arranged page
							customPageScanItem = new PageScanItem(page, 0);

							pageScanItemList.Add(customPageScanItem);
						}
						else
						{
							if (normalPageScanItem == null)
							{
								// One scanning model for Map Keys
								normalPageScanItem = new PageScanItem(page, 0);

								pageScanItemList.Add(normalPageScanItem);
							}

							customPageScanItem = normalPageScanItem;
						}

						currentPage = page;
					}

					if (customPageScanItem != null)
					{
						if ((item.Flags & ScreenModelItemFlags.IsTarget) != 0)
						{
							customPageScanItem.ContainsTargets = true;
						}

						customPageScanItem.ScanItemList.Add(new ScanModelItem(RESET_VAL, RESET_VAL, item));
					}
				}
			}
			else
			{
				currentPage = _screenModel[0].TargetAtom.PageOf();

				pageScanItemList.Add(new PageScanItem(currentPage, _screenModel.Count));

				PageScanItem pageScanItem = pageScanItemList[0];
				foreach (IScreenModelItem item in _screenModel)
				{
					if ((item.Flags & ScreenModelItemFlags.IsTarget) != 0)
					{
						pageScanItem.ContainsTargets = true;
					}

					pageScanItem.ScanItemList.Add(new ScanModelItem(RESET_VAL, RESET_VAL, item));
				}
			}

			int numGroups = 0;
			int numItemsInGroup = 0;

			// Divide atoms on page into groups and items
			foreach (PageScanItem pageScanItem in pageScanItemList)
			{
				List<ScanModelItem> scanItemList = pageScanItem.ScanItemList;

				// A page holding targets always uses the configured pattern, even on a custom
				// page, so targets keep their usual layout.
				if (pageScanItem.ContainsTargets)
				{
					// If any items on the page are destination needed for Select TO-FROM, use the original setting for scan pattern
					initPattern = _initScanPattern;
				}
				else if (multiPage)
				{
					if (pageScanItem.Page != null && pageScanItem.Page.GroupScanType == GroupScanType.Custom)
					{
						// Destination page has custom order - scan custom
						initPattern = ScanPattern.Linear;
					}
					else
					{
						// Use the original setting for scan pattern
						initPattern = _initScanPattern;
					}
				}

				// Sort
				switch (initPattern)
				{
					// TL->TR,BL->BR
					case ScanPattern.ColumnRow:
						scanItemList.Sort(SortTLTR);
						break;

					case ScanPattern.RowColumn:
						// TL->BL,TR->BR
						scanItemList.Sort(SortTLBR);
						break;

					case ScanPattern.Linear:
						scanItemList.Sort(SortLinear);
						break;
				}

				// Fill in the indexes
				if (initPattern == ScanPattern.Linear)
				{
					// Custom arranged Page - simple linear scanning
					int groupIndex = 0;

					foreach (ScanModelItem item in scanItemList)
					{
						item.GroupIndex = groupIndex++;
						item.ItemIndex = 0;
					}
				}
				else
				{
					FindWithinThreshold(scanItemList, scanItemList[0], 0, (initPattern == ScanPattern.ColumnRow));
				}

				pageScanItem.NumGroups = GetMaxGroups(scanItemList);

				int maxItems = GetMaxGroupItems(scanItemList);
				numGroups += pageScanItem.NumGroups;
				if (maxItems > numItemsInGroup)
				{
					numItemsInGroup = maxItems;
				}
			}

			// Second pass: create the scan model
			_scanModel = new IScreenModelItem[numGroups, numItemsInGroup];

			int pageGroupOffset = 0;
			foreach (PageScanItem pageScanItem in pageScanItemList)
			{
				foreach (ScanModelItem item in pageScanItem.ScanItemList)
				{
					// Groups of later pages are stacked below earlier ones. If page A has 3
					// groups, page B's group 0 lands in row 3.
					_scanModel[pageGroupOffset + item.GroupIndex, item.ItemIndex] = item.ScreenItem;
				}
				pageGroupOffset += pageScanItem.NumGroups;
			}
		}

		/// <summary>
		/// Assigns group indexes by recursion, one call per group, seeded from the first
		/// still-unassigned item. The list is pre-sorted, so groups come out top-down for rows or
		/// left-right for columns. Each unassigned item ends with a group and an item index.
		/// </summary>
		private void FindWithinThreshold(List<ScanModelItem> scanItemList, ScanModelItem item, int group, bool byCol)
		{
			if (item == null || scanItemList == null)
			{
				return;
			}

			// Initialize the current group index
			item.GroupIndex = group;

			// Put items potentially in the same group into the current group
			Rectangle itemBBox = item.ScreenItem.BoundingBox;

			float start = (byCol) ? itemBBox.X : itemBBox.Y;
			float size = (byCol) ? itemBBox.Width : itemBBox.Height;
			// The band runs from 5% to 95% of the seed's height, or of its width by column. For a
			// seed at Y=100 with height 40, the band is 102..138. Trimming the edges keeps items
			// that only touch the seed's border out of its group.
			int threshLo = (int)(start + (size * _rangeStart));
			int threshHi = (int)(start + (size * _rangeEnd));

			for (int i = 0; i < scanItemList.Count; i++)
			{
				ScanModelItem curItem = scanItemList[i];

				if (curItem.GroupIndex == RESET_VAL)
				{
					Rectangle curItemBBox = curItem.ScreenItem.BoundingBox;
					Rectangle intersectBBox = byCol ?
						new Rectangle(threshLo, curItemBBox.Y, threshHi - threshLo, curItemBBox.Height) :
						new Rectangle(curItemBBox.X, threshLo, curItemBBox.Width, threshHi - threshLo);
					// Any overlap with the band joins the group, so items of different heights can
					// share a row.
					if (!Rectangle.Intersect(curItemBBox, intersectBBox).IsEmpty)
					{
						curItem.GroupIndex = group;
					}
				}
			}

			// Put items potentially in the same item row or column into the current group
			for (int i = 0; i < scanItemList.Count; i++)
			{
				ScanModelItem item1 = scanItemList[i];

				if (item1.GroupIndex == group)
				{
					int maxItem = (byCol) ?
						item1.ScreenItem.BoundingBox.X + item1.ScreenItem.BoundingBox.Width :
						item1.ScreenItem.BoundingBox.Y + item1.ScreenItem.BoundingBox.Height;

					for (int ii = 0; ii < scanItemList.Count; ii++)
					{
						ScanModelItem item2 = scanItemList[ii];

						if (item2.GroupIndex == group)
						{
							if (item2 != item1)
							{
								// A member that starts at or past another member's far edge lies
								// wholly beyond it, so it is returned to the pool for a later
								// group.
								if (((byCol) ? item2.ScreenItem.BoundingBox.X :
									item2.ScreenItem.BoundingBox.Y) >= maxItem)
								{
									scanItemList[ii].GroupIndex = RESET_VAL;
								}
							}
						}
					}
				}
			}

			// Put item that are contained within another item bounding box
			// into a subordinate group
			for (int i = 0; i < scanItemList.Count; i++)
			{
				ScanModelItem item1 = scanItemList[i];

				if (item1.GroupIndex == group)
				{
					Rectangle item1BBox = item1.ScreenItem.BoundingBox;

					for (int ii = 0; ii < scanItemList.Count; ii++)
					{
						ScanModelItem item2 = scanItemList[ii];

						// Items nested inside another member's box are pushed to a later group
						// rather than scanned alongside their container.
						if (item2.GroupIndex == group && item2 != item1 && item1BBox.Contains(item2.ScreenItem.BoundingBox))
						{
							item2.GroupIndex = RESET_VAL;
						}
					}
				}
			}

			// Create item list for current group
			List<ScanModelItem> subItemList = new List<ScanModelItem>();
			foreach (ScanModelItem item3 in scanItemList)
			{
				if (item3.GroupIndex == group)
				{
					subItemList.Add(item3);
				}
			}

			// Sort the current group's item list into a column or row
			if (subItemList.Count > 0)
			{
				subItemList.Sort((item1, item2) =>
				{
					int id1 = (byCol) ? item1.ScreenItem.BoundingBox.Y : item1.ScreenItem.BoundingBox.X;
					int id2 = (byCol) ? item2.ScreenItem.BoundingBox.Y : item2.ScreenItem.BoundingBox.X;

					return id1 - id2;
				});

				// Fill in the item indexes
				for (int i = 0; i < subItemList.Count; i++)
				{
					subItemList[i].ItemIndex = i;
				}
			}

			// Determine if all atoms have group indexes
			foreach (ScanModelItem nextItem in scanItemList)
			{
				if (nextItem.GroupIndex == RESET_VAL)
				{
					// The break means only the first leftover item seeds the next group. That call
					// recurses again for any items still unassigned.
					FindWithinThreshold(scanItemList, nextItem, group + 1, byCol);
					break;
				}
			}
		}

		private int GetNumGroupItems(int groupIndex)
		{
			if (_scanModel == null)
			{
				return RESET_VAL;
			}

			// Returns -1 for no model or an out-of-range group. Count loops over that result
			// simply do not run.
			if (groupIndex < 0 || groupIndex > _scanModel.GetUpperBound(0))
			{
				return RESET_VAL;
			}

			int itemIndex = 0;

			for (; itemIndex <= _scanModel.GetUpperBound(1); itemIndex++)
			{
				if (_scanModel[groupIndex, itemIndex] == null)
				{
					return itemIndex;
				}
			}

			return itemIndex;
		}

		private int GetMaxGroups(List<ScanModelItem> scanItemList)
		{
			int result = -1;

			foreach (ScanModelItem item in scanItemList)
			{
				if (item.GroupIndex > result)
				{
					result = item.GroupIndex;
				}
			}

			// An empty list gives 0.
			return result + 1;
		}

		private int GetMaxGroupItems(List<ScanModelItem> scanItemList)
		{
			int result = -1;

			foreach (ScanModelItem item in scanItemList)
			{
				if (item.ItemIndex > result)
				{
					result = item.ItemIndex;
				}
			}

			return result + 1;
		}


		private int SortLinear(ScanModelItem item1, ScanModelItem item2)
		{
			// See if one has an explicit scan order - items without one
			// have a scan order of -1

			IScreenModelItem mitem1 = item1.ScreenItem;
			IScreenModelItem mitem2 = item2.ScreenItem;

			// Items with an explicit scan order come first, in ascending order. Those without one,
			// marked -1, follow in top-to-bottom, left-to-right order.
			if (mitem1.TargetAtom.ScanOrder != RESET_VAL && mitem2.TargetAtom.ScanOrder != RESET_VAL)
			{
				if (mitem1.TargetAtom.ScanOrder > mitem2.TargetAtom.ScanOrder)
				{
					return 1;
				}
				else if (mitem1.TargetAtom.ScanOrder < mitem2.TargetAtom.ScanOrder)
				{
					return -1;
				}

				return 0;
			}
			else if (mitem1.TargetAtom.ScanOrder == RESET_VAL && mitem2.TargetAtom.ScanOrder >= 0)
			{
				return 1;
			}
			else if (mitem1.TargetAtom.ScanOrder >= 0 && mitem2.TargetAtom.ScanOrder == RESET_VAL)
			{
				return -1;
			}

			// Sort top-to-bottom, left-to-right
			int mitem1X = mitem1.BoundingBox.X;
			int mitem1Y = mitem1.BoundingBox.Y;
			int mitem2X = mitem2.BoundingBox.X;
			int mitem2Y = mitem2.BoundingBox.Y;

			int diffY = mitem1Y - mitem2Y;
			if (diffY != 0)
			{
				return diffY;
			}

			return mitem1X - mitem2X;
		}

		/// <summary>
		/// Sort a scanning model item list top-bottom, left-right
		/// </summary>
		/// <param name="item1"></param>
		/// <param name="item2"></param>
		/// <returns></returns>
		private int SortTLBR(ScanModelItem item1, ScanModelItem item2)
		{
			int mitem1X = item1.ScreenItem.BoundingBox.X;
			int mitem1Y = item1.ScreenItem.BoundingBox.Y;
			int mitem2X = item2.ScreenItem.BoundingBox.X;
			int mitem2Y = item2.ScreenItem.BoundingBox.Y;

			int diffY = mitem1Y - mitem2Y;
			if (diffY != 0)
			{
				return diffY;
			}

			return mitem1X - mitem2X;
		}

		/// <summary>
		/// Sort a scanning model item list left-right, top-bottom
		/// </summary>
		/// <param name="item1"></param>
		/// <param name="item2"></param>
		/// <returns></returns>
		private int SortTLTR(ScanModelItem item1, ScanModelItem item2)
		{
			int mitem1X = item1.ScreenItem.BoundingBox.X;
			int mitem1Y = item1.ScreenItem.BoundingBox.Y;
			int mitem2X = item2.ScreenItem.BoundingBox.X;
			int mitem2Y = item2.ScreenItem.BoundingBox.Y;

			int diffX = mitem1X - mitem2X;
			if (diffX != 0)
			{
				return diffX;
			}

			return mitem1Y - mitem2Y;
		}

		#endregion

		// Used to mark the scanning model groups by page

		private class PageScanItem
		{
			#region Fields

			public readonly Page Page;
			public readonly List<ScanModelItem> ScanItemList;

			public int NumGroups;
			public bool ContainsTargets;

			#endregion

			#region Constructor

			public PageScanItem(Page page, int numItems)
			{
				this.Page = page;

				ScanItemList = (numItems > 0) ? new List<ScanModelItem>(numItems) : new List<ScanModelItem>();
			}

			#endregion
		}
	}
}
