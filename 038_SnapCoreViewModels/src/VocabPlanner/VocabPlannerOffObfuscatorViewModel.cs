/*
 * Supplies the two localized lines of text for the layer that VocabPlannerModeViewModel shows
 * while the vocab planner is disabled. The text is filled once in the constructor and can be
 * refreshed by calling Localize again.
 */
using System;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.VocabPlanner
{
    public class VocabPlannerOffObfuscatorViewModel : SnapViewModelBase, ILocalizable
    {
        public VocabPlannerOffObfuscatorViewModel()
        {
            this.Localize();
        }

        private string _offText1;
        public string OffText1
        {
            get => this._offText1;
            private set
            {
                // The ordinal equality check skips a change notification when re-localizing leaves
                // the text the same.
                if (string.Equals(this._offText1, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._offText1 = value;
                this.RaisePropertyChanged(() => this.OffText1);
            }
        }

        private string _offText2;
        public string OffText2
        {
            get => this._offText2;
            private set
            {
                if (string.Equals(this._offText2, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._offText2 = value;
                this.RaisePropertyChanged(() => this.OffText2);
            }
        }

        /// <summary>
        /// Reads both lines from the VocabFilterOff strings, which lets a language change update an
        /// open layer in place.
        /// </summary>
        public void Localize()
        {
            this.OffText1 = Strings.VocabFilterOff1;
            this.OffText2 = Strings.VocabFilterOff2;
        }
    }
}
