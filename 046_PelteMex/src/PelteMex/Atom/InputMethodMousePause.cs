using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.LWData;
using System;

namespace PelteMex.Atom
{
    #region InputMethodMousePause
    public class InputMethodMousePause : InputMethod
    {
        public const string SETTING_HOLDTIME = "MousePauseHoldTime";
        public const string SETTING_SELECTTYPE = "MousePauseSelectType";
        /// <summary>
        /// Milliseconds, compared against Environment.TickCount, so 1500 gives a 1.5 s dwell.
        /// </summary>
        public const int DEFAULT_HOLDTIME = 1500;
        public const MousePauseSelectType DEFAULT_SELECTTYPE = MousePauseSelectType.Pause;

        //Members to reset us
        private int _holdTime;

        private MousePauseSelectType _selType;

        // Internal state fields
        private int _clickStart;    // Tick count when clicked (or time set as current selection)
        private IScreenModelItem _curItem;
        private MouseEventArgs _mouseArgs;
        private Atom _prevSelectedAtom;

        // settings names (different than Capability)
        private const string SETTING_HIGHLIGHTSTYLE = "MousePauseHighlightStyle";
        private const string SETTING_HIGHLIGHTCOLOR = "MousePauseHighlightColor";

        /// <summary>
        /// Marks that no dwell timer is running.
        /// </summary>
        private const int RESET_VAL = -1;

        public InputMethodMousePause(IInputHandler inputHandler, Atom atom) : base(inputHandler, atom)
        {
            _type = InputMethodType.MousePause;
            Setting_HighlightColor = SETTING_HIGHLIGHTCOLOR;
            Setting_HighlightStyle = SETTING_HIGHLIGHTSTYLE;

            // The setting names are assigned before this call, so the hold time, select type and
            // highlight are read from the MousePause keys.
            _clickStart = RESET_VAL;

            ReloadSettings();
        }

        public override void Reset(ScreenModelFlags flags)
        {
            base.Reset(flags);

            // A rebuilt model stops any dwell that was in progress.
            _clickStart = RESET_VAL;
        }

        public override void ReloadSettings()
        {
            _holdTime = LWDataManager.Settings.GetInteger(SETTING_HOLDTIME, DEFAULT_HOLDTIME);
            _selType = LWDataManager.Settings.GetEnum(SETTING_SELECTTYPE, DEFAULT_SELECTTYPE);

            if (_targetAtom != null && _selType == MousePauseSelectType.ExternalSwitch)
            {
                LWDataManager.Settings.GetInteger(SETTING_SWITCH1KEY, 37);
            }

            base.ReloadSettings();
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            // Repeated reports of the same position are ignored. The first move is always
            // processed.
            if ((_mouseArgs != null) && (_mouseArgs.Location == e.Location))    // Sometimes we get mouse move 0,0
                return;

            _mouseArgs = e;

            IScreenModelItem anItem = HitTest(e.Location);

            // Same item; nothing to do.
            if (anItem == _curItem)
            {
                // Both null means the pointer is still over empty space. Clearing
                // _prevSelectedAtom lets the pointer re-enter the atom it last selected.
                if (anItem == null || _curItem == null)
                {
                    _prevSelectedAtom = null;   // after dragging and dropping, we need to be able to move to
                                                // the atom we just left.  _prevSelectedAtom is not nec. the _curItem as 
                                                // a consequence of the pause timer, etc. Just clear this field so that 
                                                // we can reselect _curItem after a drop.
                    return;
                }
                else if (anItem.Identifier == _curItem.Identifier)  // we don't compare the pointers _curItem . _curItem beccomes 
                    return;                                     // a dead object when we dispose it, so this check takes a different value though positinon is still the same 
        
            }

            // Don't reselect the previous item in the case that the user pauses, makes a selection,
            // then moves the mouse in and out of the given item.
            if ((anItem != null) && (_prevSelectedAtom != null) && (anItem.TargetAtom == _prevSelectedAtom) && (anItem.TargetAtom.BoundingBox == _prevSelectedAtom.BoundingBox))
                return;

            // Reached only when the pointer has entered a different item or empty space, so the
            // dwell restarts below.
            _prevSelectedAtom = null;   // after dragging and dropping, we need to be able to move to
                                        // the atom we just left.  _prevSelectedAtom is not nec. the _curItem as 
                                        // a consequence of the pause timer, etc. Just clear this field so that 
                                        // we can reselect _curItem after a drop.

            _clickStart = RESET_VAL;

            // The old item's highlight and progress are cleared before the new item is
            // highlighted.
            if (_curItem != null)
            {
                HighlightItem(_curItem, false, true);
                _curItem.PendingSelectionPercentage = 0;
            }

            if (anItem != null)
            {
                anItem.HighlightColor = HighlightInfo.Color;
                HighlightItem(anItem, true, true);

                // The timer runs only in Pause mode. ExternalSwitch mode waits for ScanSelect1
                // instead.
                if (_selType == MousePauseSelectType.Pause)
                    _clickStart = Environment.TickCount;
            }

            _curItem = anItem;
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            // A real click on the highlighted item cancels its pending dwell and records its atom.
            // Moving out and back in then does not select it a second time.
            IScreenModelItem anItem = HitTest(e.Location);

            //We want to treat the pause select as a full down/up click only for 
            //the same item.
            if (anItem == _curItem && anItem != null)
            {
                _prevSelectedAtom = anItem.TargetAtom;

                if (_curItem != null)
                {
                    HighlightItem(_curItem, false, true);
                }

                _clickStart = RESET_VAL;
            }

            base.OnMouseUp(e);
        }

        public override void OnSysButtonDown(SysButton eBtn)
        {
            // Requires an earlier mouse move, because _mouseArgs supplies the coordinates. With no
            // current item, DoSelection returns without selecting.
            if ((eBtn == SysButton.ScanSelect1) && (_selType == MousePauseSelectType.ExternalSwitch))
            {
                if (_mouseArgs != null)
                    DoSelection(_curItem, new MouseEventArgs(MouseButtons.Left, 0, _mouseArgs.X, _mouseArgs.Y, 0));
            }
            else
                base.OnSysButtonDown(eBtn);
        }

        #region Protected Methods

        /// <summary>
        /// Allows the inclusion of time dependant behaviors.
        /// </summary>
        protected override void OnUpdate()
        {
            if (_clickStart == RESET_VAL)
                return;

            if (_selType != MousePauseSelectType.Pause)
                return;

            // Check the select timer.
            int now = Environment.TickCount;
            // Unchecked int subtraction keeps the elapsed time correct across a TickCount wrap.
            if (now - _clickStart >= _holdTime)
            {
                _clickStart = RESET_VAL;
                if (_curItem != null)
                {
                    _prevSelectedAtom = _curItem.TargetAtom;
                    DoSelection(_curItem, new MouseEventArgs(MouseButtons.Left, 0, _mouseArgs.X, _mouseArgs.Y, 0));
                }
            }
            else
            {
                // Stays between 0 and 99 in this branch. For example, 600 ms into a 1500 ms hold
                // gives 600 / 1500 * 100 = 40.
                int percVal = (int)((float)(now - _clickStart) / (float)_holdTime * 100.0f);
                _curItem.HighlightColor = HighlightInfo.Color;
                _curItem.PendingSelectionPercentage = percVal;
            }
        }

        #endregion Protected Methods

        /// <summary>
        /// The isZoomed argument is ignored, so this method never zooms an item.
        /// </summary>
        protected override void HighlightItem(IScreenModelItem item, bool highlight, bool doHighlightEvent, bool isZoomed = false)
        {
            if (item == null)
                return;

            item.Highlighted = highlight;
            item.HighlightStyle = _highlightInfo.Style;
            item.HighlightColor = _highlightInfo.Color;
            
            base.HighlightItem(item, highlight, doHighlightEvent, false);
        }

    }
    #endregion
}
