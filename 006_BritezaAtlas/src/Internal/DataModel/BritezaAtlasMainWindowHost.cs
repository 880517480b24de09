/*
 * Main window host that hands input-method control to two callbacks supplied at construction and
 * keeps its own suspended flag. Resets send screen-model flags to one callback, while suspend and
 * resume send a pair of booleans to the other. It also carries the text measurement service that
 * drawing contexts are built with.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing;
using PelteMex.AppManager;
using ProjectSys;
using System;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace Briteza.Atlas.Internal.DataModel
{
    /// <summary>
    /// Implementation of the main window delegate interface.
    /// </summary>
    internal class BritezaAtlasMainWindowHost : MainWindowHost
    {
        #region private fields

        /// <summary>
        /// Flags sent by the parameterless ResetInputMethod.
        /// </summary>
        private const ScreenModelFlags _defaultScreenModelFlags = ScreenModelFlags.TempVoice | ScreenModelFlags.PermVoice;

        private Action<ScreenModelFlags> _screenModelChanged;
        private Action<bool, bool> _suspendAccessMethod;
        private bool _isInputMethodSuspended;

        #endregion private fields

        public BritezaAtlasMainWindowHost(BritezaAtlasTextMeasurementService textMeasurementService, Action<ScreenModelFlags> screenModelChanged, Action<bool, bool> suspendAccessMethod,
                                       MpsManager projectManager, IAppMngr appMngr, OpenPageManager openPageManager) :
            base(projectManager, appMngr, null, openPageManager, TranslationService.Instance)
        {
            TextMeasurementService = textMeasurementService;
            _screenModelChanged = screenModelChanged;
            _suspendAccessMethod = suspendAccessMethod;
        }

        /// <summary>
        /// The atom commander builds its drawing contexts with this service.
        /// </summary>
        public BritezaAtlasTextMeasurementService TextMeasurementService { get; }

        public override InputMethodType InputType
        {
            // Falls back to the enum default when the app manager or its settings cache is
            // missing.
            get => _appMngr?.SettingsCache?.InputMethodType ?? default(InputMethodType);
            // The assigned value is not stored; setting it re-targets the input handler at the
            // current mode handler and main window, and the getter keeps reading the settings
            // cache.
            set => _inputHandler.SetTarget(CurrentModeHandler, MainWindow);
        }

        public override void OnSizeChange(System.Drawing.Size size)
        {
            base.OnSizeChange(size);
        }

        public override void ResetInputMethod()
        {
            _screenModelChanged?.Invoke(_defaultScreenModelFlags);
        }

        public override void ResetInputMethod(ScreenModelFlags flags)
        {
            _screenModelChanged?.Invoke(flags);
        }

        public override void SuspendInputMethod()
        {
            // The flag is set before the callback runs, so it reads as suspended even if the
            // callback throws; the second argument is always false on suspend.
            _isInputMethodSuspended = true;
            _suspendAccessMethod?.Invoke(true, false);
        }

        public override void ResumeInputMethod(bool rebuild)
        {
            _isInputMethodSuspended = false;
            _suspendAccessMethod?.Invoke(false, rebuild);
        }

        public override bool IsInputMethodSuspended()
        {
            return _isInputMethodSuspended;
        }

        public override void Dispose()
        {
            base.Dispose();

            // Nulling the callbacks turns later reset, suspend and resume calls into no-ops apart
            // from the flag.
            _screenModelChanged = null;
            _suspendAccessMethod = null;
        }
    }
}
