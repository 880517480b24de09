/*
 * Selects a touched item when the finger goes down on it or, with a hold time, once the finger has
 * rested on the same item that long. The mouse handlers record the press, the current item and
 * timestamps. OnUpdate, called repeatedly, compares Environment.TickCount with those timestamps to
 * fire a deferred selection and to end the release pause. After a selection with a positive
 * release time, presses and moves are ignored until that pause has passed.
 */
using System;

using PelteMex.LWData;

namespace PelteMex.Atom
{
	public class InputMethodTouchEnter : InputMethod
	{
		public const String SETTING_HOLDTIME = "TouchEnterHoldTime";
		public const String SETTING_RELEASETIME = "TouchEnterReleaseTime";

		public const int DEFAULT_HOLDTIME = 0;
		public const int DEFAULT_RELEASETIME = 0;

		/// <summary>
		/// Timestamp value meaning no timer is running; both timer properties test against it.
		/// </summary>
		private const int RESET_VAL = -1;

		private int _holdTime;
		private int _releaseTime;

		private int _clickStart;
		private int _releaseStart;

		private Boolean _mouseDown;

		private IScreenModelItem _curItem;
		private AtlasCore.Base.Input.MouseEventArgs _curArgs;

		private Boolean WaitingOnReleaseTime
		{
			get { return _releaseStart != RESET_VAL; }
		}

		private Boolean ClickInProgress
		{
			get { return _clickStart != RESET_VAL; }
		}

		public InputMethodTouchEnter(IInputHandler inputHandler, Atom atom) :
			base(inputHandler, atom)
		{
			_type = InputMethodType.TouchEnter;

			_clickStart = RESET_VAL;
			_releaseStart = RESET_VAL;
		}

		public override void Reset(ScreenModelFlags flags)
		{
			_clickStart = RESET_VAL;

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

		public override void OnMouseDown(AtlasCore.Base.Input.MouseEventArgs e)
		{
			// A press during the release pause only restarts that pause, so rapid taps keep
			// extending it.
			if (WaitingOnReleaseTime == true)
			{
                if (_releaseTime > 0)
                {
                    _releaseStart = Environment.TickCount;
                }

                return;
			}

			_mouseDown = true;

			_curItem = HitTest(e.Location);
			_curArgs = e;

			// With a hold time the selection is left to OnUpdate, and the item stays highlighted
			// meanwhile.
			if (_holdTime > 0)
			{
				_clickStart = Environment.TickCount;
				
				HighlightItem(_curItem, true, true);

				return;
			}

			if (_curItem != null &&
				_curArgs != null)
			{
				DoSelection(_curItem, e);

				if (_releaseTime > 0)
				{
					_releaseStart = Environment.TickCount;
				}
			}
		}

		public override void OnMouseMove(AtlasCore.Base.Input.MouseEventArgs e)
		{
			if (_mouseDown == false ||
				WaitingOnReleaseTime == true)
			{
				return;
			}

			_curArgs = e;

			IScreenModelItem item = HitTest(e.Location);
			// Staying on the same item keeps the running hold timer, so small movements do not
			// restart it.
			if (item == _curItem)
			{
				return;
			}

			if (_curItem != null)
			{
				_curItem.PendingSelectionPercentage = 0;
				HighlightItem(_curItem, false, false);
			}

			// Sliding onto another item restarts the hold count from zero; with no hold time,
			// moving never selects.
			_clickStart = RESET_VAL;
			
			if (item != null &&
				_holdTime > 0)
			{
				_clickStart = Environment.TickCount;
			}

			_curItem = item;
			
			if (_curItem != null)
			{
				HighlightItem(_curItem, true, true);
			}
		}

		public override void OnMouseUp(AtlasCore.Base.Input.MouseEventArgs e)
		{
			if (_mouseDown == false)
			{
				return;
			}

			if (_curItem != null)
			{
				_curItem.PendingSelectionPercentage = 0;
				HighlightItem(_curItem, false, false);
			}

			_mouseDown = false;
			_clickStart = RESET_VAL;
		}

		protected override void OnUpdate()
		{
			int curTime = System.Environment.TickCount;

			if (WaitingOnReleaseTime == true)
			{
				if (curTime - _releaseStart >= _releaseTime)
				{
					_releaseStart = RESET_VAL;
				}
				else
				{
					return;
				}
			}

			if (!ClickInProgress)
			{
				return;
			}

			// Example: with a 500 ms hold time and a press at tick 1000, an update at 1400 does
			// nothing and the first at 1500 or later selects once, because the timestamp is
			// cleared first.
			if (curTime - _clickStart >= _holdTime)
			{
				_clickStart = RESET_VAL;

				if (_curItem != null &&
					_curArgs != null)
				{
					DoSelection(_curItem, _curArgs);

					if (_releaseTime > 0)
					{
						_releaseStart = Environment.TickCount;
					}
				}
			}
		}
	}
}
