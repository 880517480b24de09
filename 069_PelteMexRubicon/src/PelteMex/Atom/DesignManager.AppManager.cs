using PelteMex.AppManager;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing;

namespace PelteMex.Atom
{
    public partial class DesignManager
    {
        private readonly IAppMngr _appMngr;

        /// <summary>
        /// The app's design manager: the preferences start from the user's settings.
        /// </summary>
        public DesignManager(IAppMngr appMngr) : this()
        {
            _appMngr = appMngr;
            LoadPrefsFromSettings();
        }

        /// <summary>
        /// Reads the grid and ruler preferences from the user's settings; a setting that is missing
        /// keeps the current value.
        /// </summary>
        public void LoadPrefsFromSettings()
        {
            var settings = LWDataManager.Settings;
            GridVisible = settings.GetBoolean("GridVisible", GridVisible);
            GridSize = settings.GetInteger("GridSpacing", GridSize);
            GridSnap = settings.GetBoolean("SnapToGrid", GridSnap);
            RulersVisible = settings.GetBoolean("ShowRulers", RulersVisible);
            RulerUnitType = settings.GetEnum("DisplayUnits", RulerUnitType);
        }

        /// <summary>
        /// Marks every open window of the app for redrawing as a whole.
        /// </summary>
        public void InvalidateOpenWindows()
        {
            if (_appMngr == null)
                return;

            foreach (var host in _appMngr.AppUI.OpenWindows)
                host.Invalidate(AtomDC.InvalidateAll);
        }
    }
}
