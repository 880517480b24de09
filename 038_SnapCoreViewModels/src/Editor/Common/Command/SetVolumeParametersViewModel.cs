/*
 * Edits the volume percentage of a SetVolume command and keeps a text form of the level next to
 * the numeric value. Text entered by the user is checked by IsValid. When it parses to a number
 * from 0 to 100, it is written through VolumeLevel to the command, which then refreshes the text;
 * invalid text is dropped. Localize fills the titles from resources.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class SetVolumeParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel
    {
        private const int MinValue = 0;
        private const int MaxValue = 100;
        private readonly SetVolume _command;
        private readonly string _parentTitleKey;
        private string _parentTitle;
        private string _pageDescription;
        private string _volumeLevelText;
        private string _pageTitle;

        public SetVolumeParametersViewModel(SetVolume SetVolumeCommand, string parentTitleKey)
        {
            _command = SetVolumeCommand;
            _parentTitleKey = parentTitleKey;
            // Seeds the text from the command's current percentage so the field shows the stored
            // value.
            _volumeLevelText = VolumeLevel.ToString();
            Localize();
        }

        public string ParentTitle
        {
            get => _parentTitle;
            private set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _parentTitle = value;
                RaisePropertyChanged(nameof(ParentTitle));
            }
        }

        public string PageDescription
        {
            get => _pageDescription;
            private set
            {
                if (string.Equals(_pageDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageDescription = value;
                RaisePropertyChanged(nameof(PageDescription));
            }
        }

        /// <summary>
        /// Reads and writes the command's VolumePercent directly. This setter does no range check
        /// itself; only the text path applies IsValid.
        /// </summary>
        public int VolumeLevel
        {
            get => _command.VolumePercent;
            set
            {
                if (VolumeLevel == value)
                {
                    return;
                }

                _command.VolumePercent = value;
                // Re-derives the text from the number, which normalizes it. Example: entering
                // "007" when the level is 5 stores 7, and the text becomes "7". If the level was
                // already 7, this setter returns early and "007" stays.
                _volumeLevelText = VolumeLevel.ToString();
                RaisePropertyChanged(nameof(VolumeLevelText));
                RaisePropertyChanged(nameof(VolumeLevel));
            }
        }

        public string UnitsText => "%";

        public string VolumeLevelText
        {
            get { return _volumeLevelText; }
            set
            {
                if (string.Equals(_volumeLevelText, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Text that fails IsValid, such as "150" or "abc", is not stored and raises no
                // notification, so the field keeps its previous value.
                if (IsValid(value, out var newVolume))
                {
                    _volumeLevelText = value;
                    RaisePropertyChanged(nameof(VolumeLevelText));
                    VolumeLevel = newVolume;
                }
            }
        }

        public Snap.Core.Commands.CommandHandler Command
        {
            get
            {
                return _command;
            }
        }

        public string PageTitleText
        {
            get => _pageTitle;
            private set
            {
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageTitle = value;
                RaisePropertyChanged(nameof(PageTitleText));
            }
        }

        public Type ActualViewModelType => GetType();

        public void Localize()
        {
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            PageTitleText = Strings.SetVolumeCustomCmdNameKey;
            PageDescription = Strings.SetVolumeCustomDialogTitle;
        }

        /// <summary>
        /// Succeeds only for text that int.TryParse accepts with a result from 0 to 100 inclusive;
        /// null or empty text fails. On failure, value may still hold the parsed number.
        /// </summary>
        public bool IsValid(string str, out int value)
        {
            if (!int.TryParse(str, out value) || value < MinValue || value > MaxValue)
            {
                return false;
            }

            return true;
        }
    }
}
