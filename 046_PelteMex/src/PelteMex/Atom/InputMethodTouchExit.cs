/*
 * Selects the item under the finger when it is lifted rather than when it is pressed. A press
 * highlights the hit item. With a hold time, a lift selects only after OnUpdate has seen the
 * finger stay on one item that long and set _okToSelect. With a release time, the lift starts a
 * pause, and OnUpdate performs the selection when the pause ends, using the last stored event
 * args. Highlights use this method's own style and colour setting keys.
 */
using System;
using System.Drawing;

using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Audio;
using PelteMex.LWData;

namespace PelteMex.Atom
{
	public class InputMethodTouchExit : InputMethod
	{
		public const String SETTING_HOLDTIME = "TouchExitHoldTime";
		public const String SETTING_RELEASETIME = "TouchExitReleaseTime";

		private const String SETTING_HIGHLIGHTSTYLE = "TouchExitHighlightStyle";
		private const String SETTING_HIGHLIGHTCOLOR = "TouchExitHighlightColor";

		public const int DEFAULT_HOLDTIME = 0;
		public const int DEFAULT_RELEASETIME = 0;

		private const int RESET_VAL = -1;

		private int _holdTime;
		private int _releaseTime;

		private int _clickStart;
		private int _releaseStart;

		/// <summary>
		/// Set once a lift may select: at the press when there is no hold time, or when OnUpdate
		/// finds the hold time has passed.
		/// </summary>
		private Boolean _okToSelect;
		private Boolean _mouseDown;

		private IScreenModelItem _curItem;
		private MouseEventArgs _curArgs;

		private Boolean ClickInProgress
		{
			get { return _clickStart != RESET_VAL; }
		}

		private Boolean WaitingOnReleaseTime
		{
			get { return _releaseStart != RESET_VAL; }
		}

		public InputMethodTouchExit(IInputHandler inputHandler, Atom atom) :
			base(inputHandler, atom)
		{
			_type = InputMethodType.TouchExit;

			// Keys for the highlight settings, assigned before the ReloadSettings call at the end
			// of construction.
			Setting_HighlightColor = SETTING_HIGHLIGHTCOLOR;
			Setting_HighlightStyle = SETTING_HIGHLIGHTSTYLE;

			_clickStart = RESET_VAL;
			_releaseStart = RESET_VAL;
			
			ReloadSettings();
		}

		public override void Reset(ScreenModelFlags flags)
		{
			_clickStart = RESET_VAL;
			_releaseStart = RESET_VAL;

			_okToSelect = false;
			_mouseDown = false;

			_curItem = null;
			_curArgs = null;

			base.Reset(flags);
		}

		public override void ReloadSettings()
		{
			_holdTime = LWDataManager.Settings.GetInteger(SETTING_HOLDTIME, DEFAULT_HOLDTIME);
			_releaseTime = LWDataManager.Settings.GetInteger(SETTING_RELEASETIME, DEFAULT_RELEASETIME);

			base.ReloadSettings();
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			// A press during a pending release pause calls the parameterless Reset and is
			// otherwise ignored.
			if (WaitingOnReleaseTime == true)
			{
				Reset();

				return;
			}

            _mouseDown = true;
				
            _curItem = HitTest(e.Location);
            _curArgs = e;

			if (_curItem != null)
			{
				HighlightItem(_curItem, true, true);
			}
				
            if (_holdTime > 0)
            {
                _okToSelect = false;
                _clickStart = Environment.TickCount;
				
                return;
            }

			_okToSelect = true;
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
            if (_mouseDown == false)
            {
                return;
            }

			IScreenModelItem item = HitTest(e.Location);

			// Make sure that we are still on the same item
			if (item == _curItem)
			{
				// if they both null,
				// if they are both the same AtomIdentifier,
				// we do not need to do anything
				if (item == null || _curItem == null)
				{
					return;
				}
				else if (item.Identifier == _curItem.Identifier)
				{
					return;
				}
			}

			// Reached only when the finger has moved to a different item, so the hold timer
			// restarts for the new one.
			_curArgs = e;

            _clickStart = RESET_VAL;

			if (_curItem != null)
			{
				HighlightItem(_curItem, false, true);
				_curItem.PendingSelectionPercentage = 0;
			}
				
            // With no hold time, _okToSelect keeps its value from the press, so lifting on a newly
            // reached item still selects it.
            if (item != null && _holdTime > 0)
            {
                _okToSelect = false;
                _clickStart = Environment.TickCount;
            }

			_curItem = item;

			if (_curItem != null)
			{
				HighlightItem(item, true, true);
			}
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			if (_curItem != null)
			{
				_curItem.PendingSelectionPercentage = 0;
				HighlightItem(_curItem, false, false);
			}

			_mouseDown = false;

			// Lifting before the hold time has passed clears the timer without selecting.
			if (_okToSelect == true &&
				_curItem != null)
			{
				if (_releaseTime > 0)
				{
					_releaseStart = Environment.TickCount;

					return;
				}
				
				DoSelection(_curItem, e);
			}
			else
			{
				_clickStart = RESET_VAL;
			}
		}

		protected override void OnUpdate()
		{
			int curTime = System.Environment.TickCount;

			if (WaitingOnReleaseTime == true)
			{
				// Example: with a 300 ms release time and a lift at tick 2000, updates before 2300
				// return early and the first at or after 2300 selects once. While waiting, the
				// hold logic below is skipped.
				if (_curItem != null &&
					curTime - _releaseStart >= _releaseTime)
				{
					_releaseStart = RESET_VAL;
					DoSelection(_curItem, _curArgs);
				}

				return;
			}

			if (!ClickInProgress)
			{
				return;
			}

			if (curTime - _clickStart >= _holdTime)
			{
				_okToSelect = true;
				_clickStart = RESET_VAL;

				if (_curItem != null &&
					_curItem.Highlighted == false)
				{
					HighlightItem(_curItem, true, true);
				}
			}
		}

		/// <summary>
		/// Writes this method's highlight style and colour onto the item before the base call; a
		/// null item is ignored.
		/// </summary>
		protected override void HighlightItem(IScreenModelItem item, bool highlight, bool doHighlightEvent, bool isZoomed = false)
		{
			if (item == null)
			{
				return;
			}

			item.Highlighted = highlight;
			item.HighlightStyle = _highlightInfo.Style;
			item.HighlightColor = _highlightInfo.Color;

			base.HighlightItem(item, highlight, doHighlightEvent);
		}
	}
}
