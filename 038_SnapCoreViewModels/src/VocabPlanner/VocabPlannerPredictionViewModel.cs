/*
 * Drives a three-slot prediction bar. UpdatePredictions fills the three text slots from a list
 * after dropping blank entries. Each of the three commands reports its slot's current text to the
 * prediction manager passed to the constructor. The tint color is fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using Snap.Core.Common;

namespace Snap.Core.ViewModels.VocabPlanner
{
    public class VocabPlannerPredictionViewModel : SnapViewModelBase
    {
        private readonly IVocabPlannerPredictionManager _vocabPlannerPredictionManager;

        /// <summary>
        /// The manager receives every selection. Each command is bound to a fixed slot number from
        /// 1 to 3 that OnPredictionButtonSelected maps to a text property.
        /// </summary>
        public VocabPlannerPredictionViewModel(IVocabPlannerPredictionManager vocabPlannerPredictionManager, BritezaColor tintColor)
        {
            this._vocabPlannerPredictionManager = vocabPlannerPredictionManager;

            this.PredictionOneCommand = new MvxCommand(() => this.OnPredictionButtonSelected(1));
            this.PredictionTwoCommand = new MvxCommand(() => this.OnPredictionButtonSelected(2));
            this.PredictionThreeCommand = new MvxCommand(() => this.OnPredictionButtonSelected(3));

            this.TintColor = tintColor;
        }

        private string _predictionOne;
        public string PredictionOne
        {
            get => this._predictionOne;
            // The setter is public, unlike most properties in these view models, so slots can also
            // be set from outside. Ordinal equality keeps an unchanged value from raising a
            // notification.
            set
            {
                if (string.Equals(this._predictionOne, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._predictionOne = value;
                this.RaisePropertyChanged(() => this.PredictionOne);
            }
        }

        private string _predictionTwo;
        public string PredictionTwo
        {
            get => this._predictionTwo;
            set
            {
                if (string.Equals(this._predictionTwo, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._predictionTwo = value;
                this.RaisePropertyChanged(() => this.PredictionTwo);
            }
        }

        private string _predictionThree;
        public string PredictionThree
        {
            get => this._predictionThree;
            set
            {
                if (string.Equals(this._predictionThree, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._predictionThree = value;
                this.RaisePropertyChanged(() => this.PredictionThree);
            }
        }

        public IMvxCommand PredictionOneCommand { get; }
        public IMvxCommand PredictionTwoCommand { get; }
        public IMvxCommand PredictionThreeCommand { get; }

        public BritezaColor TintColor { get; }

        /// <summary>
        /// Keeps non-blank entries in their original order and fills up to three slots, leaving any
        /// extra entries unused. For example, the input a space, "to", "go", null, "me", "you"
        /// filters down to "to", "go", "me", "you", so the slots become "to", "go" and "me". A null
        /// list or one with no usable entries sets all three slots to null.
        /// </summary>
        public void UpdatePredictions(IReadOnlyList<string> predictions)
        {
            var filteredPredictions = predictions?.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
            var predictionCount = filteredPredictions?.Count ?? 0;
            this.PredictionOne = predictionCount > 0 ? filteredPredictions[0] : null;
            this.PredictionTwo = predictionCount > 1 ? filteredPredictions[1] : null;
            this.PredictionThree = predictionCount > 2 ? filteredPredictions[2] : null;
        }

        /// <summary>
        /// Forwards the text currently in the chosen slot, which is null if that slot was not
        /// filled by the last update. Any number other than 1, 2 or 3 does nothing.
        /// </summary>
        private void OnPredictionButtonSelected(int predictionButtonNumber)
        {
            switch (predictionButtonNumber)
            {
                case 1:
                    this._vocabPlannerPredictionManager.OnPredictionSelected(this.PredictionOne);
                    break;
                case 2:
                    this._vocabPlannerPredictionManager.OnPredictionSelected(this.PredictionTwo);
                    break;
                case 3:
                    this._vocabPlannerPredictionManager.OnPredictionSelected(this.PredictionThree);
                    break;
            }
        }
    }
}
