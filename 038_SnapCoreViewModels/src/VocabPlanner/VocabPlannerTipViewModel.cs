/*
 * Backs the vocab planner tip panel: localized tip text and OK label, a lightbulb image, and an OK
 * command that runs the caller's onDone action. The constructor localizes at once, and Localize
 * can be called again to refresh both strings.
 */
using MvvmCross.Commands;
using Snap.Core.Locale;
using System;
using Snap.Core.Common;

namespace Snap.Core.ViewModels.VocabPlanner
{
    public class VocabPlannerTipViewModel : SnapViewModelBase, ILocalizable
    {
        private string _tipText;
        private string _okButtonText;

        public VocabPlannerTipViewModel(Action onDone)
        {
            OkCommand = new MvxCommand(onDone);
            // The image is resolved once through the container when the panel is created.
            LightbulbImage = Ioc.CoreIoc.Provider.Resolve<Services.IResourceService>().GetImage("vocab_planner_lightbulb.emf");
            Localize();
        }

        public IBritezaImage LightbulbImage { get; }

        public string TipText
        {
            get => _tipText;
            private set
            {
                // Ordinal comparison skips the notification when re-localizing produces the same
                // text.
                if (string.Equals(_tipText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _tipText = value;
                RaisePropertyChanged(nameof(TipText));
            }
        }

        public string OkButtonText
        {
            get => _okButtonText;
            private set
            {
                if (string.Equals(_okButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _okButtonText = value;
                RaisePropertyChanged(nameof(OkButtonText));
            }
        }

        public IMvxCommand OkCommand { get; }

        /// <summary>
        /// Sets both strings through their setters, so bound views are notified only of strings
        /// that actually change.
        /// </summary>
        public void Localize()
        {
            TipText = Strings.VocabFilterTip;
            OkButtonText = Strings.GenericOK;
        }
    }
}
