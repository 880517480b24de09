using PelteMex.AtlasCore.Base.Input;
using System;

namespace PelteMex.Atom
{
    #region InputMethodGazeInteraction
    /// <summary>
    /// Reached through InputMethod.Factory, which creates only one instance per process.
    /// </summary>
    public class InputMethodGazeInteraction : InputMethod
    {
        private IGazeInteractionHelper _gazeInteractionHelper;

        public InputMethodGazeInteraction(IInputHandler inputHandler, Atom atom) : base(inputHandler, atom)
        {
            _type = InputMethodType.GazeInteraction;
            // A helper must be registered before the first gaze method is created. If Create
            // returns null, the Initialize call throws.
            _gazeInteractionHelper = GazeInteractionHelperFactory.Create();
            _gazeInteractionHelper.Initialize(this, LWData.LWDataManager.Settings);
            METHODNAME = "InputMethodGazeInteraction";

            ReloadSettings();
        }

        public override void Reset(ScreenModelFlags flags)
        {
            // Reset methods don't rebuild the touch map.
            base.Reset(flags);
        }

        public override void ReloadSettings()
        {
            base.ReloadSettings();
        }

        /// <summary>
        /// Both scan switches go to the gaze helper instead of the chain. Every other button is
        /// forwarded.
        /// </summary>
        public override void OnSysButtonDown(SysButton eBtn)
        {
            if (eBtn == SysButton.ScanSelect1 || eBtn == SysButton.ScanSelect2)
                _gazeInteractionHelper?.SwitchPressed();
            else
                base.OnSysButtonDown(eBtn);
        }

        public override void OnSysButtonUp(SysButton eBtn)
        {
            if (eBtn == SysButton.ScanSelect1 || eBtn == SysButton.ScanSelect2)
                _gazeInteractionHelper?.SwitchReleased();
            else
                base.OnSysButtonUp(eBtn);
        }

        #region Protected Methods
        /// <summary>
        /// Because Reset only empties the model, this is where the model and the helper's regions
        /// are rebuilt after any Reset.
        /// </summary>
        protected override void OnUpdate()
        {
            // The screen model could be built on entry with no screen model (e.g. rebuild flag wasn't set),
            // if that's the case, no hits are possible, so rebuild
            if (_screenModel.Count == 0)
                RebuildEyeModel();
        }

        /// <summary>
        /// Copies this method's style and color onto the item so that the renderer draws the gaze
        /// highlight with them.
        /// </summary>
        protected override void HighlightItem(IScreenModelItem item, bool highlight, bool doHighlightEvent, bool isZoomed = false)
        {
            if (item == null)
                return;

            item.Highlighted = highlight;
            item.HighlightStyle = _highlightInfo.Style;
            item.HighlightColor = _highlightInfo.Color;
            item.Zoomed = isZoomed;

            base.HighlightItem(item, highlight, doHighlightEvent, isZoomed);
        }

        private void RebuildEyeModel()
        {
            if (_gazeInteractionHelper != null)
            {
                //We need to also tel the gaze interaction helper about the new regions by adding them
                RebuildScreenModel(null, false, _modelFlags);
                // Clears the helper first so its regions match the rebuilt model exactly. An item
                // that fails to register is logged and skipped, and the rest are still added.
                _gazeInteractionHelper?.ClearAll();
                foreach (var item in _screenModel)
                {
                    try
                    {
                        _gazeInteractionHelper.AddRegionForItem(item);
                    }
                    catch (Exception ex)
                    {
                        Log($"RebuildEyeModel: error adding region for item '{item.ExternalId}: {ex}");
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Passes false so that the atom's OnHighlight event is not raised for gaze highlights.
        /// </summary>
        public void DoHighlight(IScreenModelItem item, bool highlighted)
        {
            // There is now only one caller here.  This does what selection lost because the above overide.
             HighlightItem(item, highlighted, false);
        }
        #endregion

    }
    #endregion
}
