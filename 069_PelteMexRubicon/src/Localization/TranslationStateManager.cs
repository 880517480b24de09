/*
 * Handles a language change by resetting the translation service cache and invalidating the main
 * window of each open workspace, so the windows redraw and look up their text again.
 */
using Autofac;
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Localization
{
    public class TranslationStateManager
    {
        private readonly ITranslationService _translationService;
        private readonly ILifetimeScope _lifetimeScope;

        public TranslationStateManager(ITranslationService translationService, ILifetimeScope lifetimeScope)
        {
            _translationService = translationService;
            _lifetimeScope = lifetimeScope;
        }

        public void SetCurrentLanguage(string languageId)
        {
            _translationService.ResetCache();
            // ResolveOptional returns null when no UI manager is registered, and in that case only
            // the cache is reset.
            var appManagerUi = _lifetimeScope.ResolveOptional<IAppManagerUI>();
            if (appManagerUi != null)
            {
                foreach (var workspace in appManagerUi.OpenWindows)
                {
                    // The null-conditional operators skip null workspaces and workspaces that have
                    // no main window.
                    workspace?.MainWindow?.Invalidate();
                }
            }
        }
    }
}
