/*
 * Drives a four-digit passcode dialog in two modes. In entry mode it counts down to an automatic
 * cancel until the first key press, then packs the four digits into an int and accepts them if
 * they match the stored passcode or the MasterPasscode constant. In generation mode it asks for
 * the code twice and, when both entries agree, saves it to the global settings and turns it on.
 * Digit and Backspace presses both go through UpdatePinEntry, which fills the byte slots and the
 * four displayed Number properties. One UI timer is shared by the countdown and the short pause
 * after the fourth digit, and input is ignored while that pause runs.
 */
namespace Snap.Core.ViewModels.Common
{
    using System;

    using MvvmCross.Commands;

    using Snap.Core.Common;
    using Snap.Core.DataModel;
    using Snap.Core.EntityModel;
    using Snap.Core.Ioc;
    using Snap.Core.Locale;
    using Snap.Core.Services;
    using Snap.Core.Utilities;
    using Snap.Core.ViewModels.Utilities;

    /// <summary>
    /// View model providing the capability to show a passcode entry dialog box.
    /// </summary>
    public class PasscodeViewModel : ModalViewModel, IDisposable
    {
        /// <summary>
        /// The number that represents the backspace button.
        /// </summary>
        public const int BackspaceNumber = 255;

        private const int MasterPasscode = 132_352;
        /// <summary>
        /// Pause in milliseconds after the fourth digit before the entry is checked or the dialog
        /// closes, so the last digit stays visible briefly.
        /// </summary>
        private const int LastNumberDelay = 450;
        /// <summary>
        /// Interval in milliseconds between auto-close countdown updates; together with
        /// MaxAutoCloseTimeouts this gives a countdown of ten ticks.
        /// </summary>
        private const int AutoCloseUpdateTimeout = 1_000;
        private const int MaxAutoCloseTimeouts = 10;
        /// <summary>
        /// Number of digits in a passcode; it sizes _pinEntries, bounds _curIdx and limits the
        /// shift in GeneratePasscode to 0, 8, 16 and 24 bits.
        /// </summary>
        private const int NumEntries = 4;

        private readonly IGlobalSettings _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();

        /// <summary>
        /// One byte per digit slot, packed by GeneratePasscode; a zero means the slot is empty or
        /// cleared.
        /// </summary>
        private readonly byte[] _pinEntries = new byte[NumEntries];

        private readonly PasscodeMode _mode;
        /// <summary>
        /// True only while the entry-mode countdown is running; the first key press clears it, and
        /// CancelCommand uses it to tell the countdown apart from the post-entry pause.
        /// </summary>
        private bool _autoCloseActive;
        private int _autoCloseCount;
        /// <summary>
        /// Index of the next slot to fill, from 0 to NumEntries; reaching NumEntries triggers the
        /// check of the entry.
        /// </summary>
        private int _curIdx;
        private UITimer _timer;
        /// <summary>
        /// In generation mode, the packed value of the first entry, which the confirming entry must
        /// match.
        /// </summary>
        private int _verificationPin;
        /// <summary>
        /// True in generation mode between the first entry being accepted and the confirming entry
        /// being checked.
        /// </summary>
        private bool _verifying;
        private string _number1;
        private string _number2;
        private string _number3;
        private string _number4;
        private string _enterPasscodeTitleLabel;
        private string _createPasscodeTitleLabel;
        private string _promptLabel;
        private string _verifyPasscodeLabel;
        private string _passcodeNoMatchLabel;
        private string _invalidPasscodeLabel;
        private string _cancelButtonLabel;
        private string _passcodeClosingLabel;
        private string _passcodeClosingFormat;

        /// <summary>
        /// Initializes a new instance of the <see cref="PasscodeViewModel"/> class.
        /// </summary>
        /// <param name="resultAction">Action to take when the view is closed.</param>
        /// <param name="mode">The mode in which to show the view.</param>
        public PasscodeViewModel(Action<ModalResult> resultAction, PasscodeMode mode)
            : base(resultAction)
        {
            var mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
            _timer = new UITimer(mainThreadDispatcher);

            _mode = mode;

            // The backspace icon is mirrored for right-to-left layouts.
            BackspaceImage = CoreIoc.Provider.Resolve<IResourceService>().GetImage(SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft ? "passcode_backspace_rtl.emf" : "passcode_backspace.emf");

            // Must run before the branches below, which copy the freshly localized labels into
            // PromptLabel, Title and PasscodeClosingLabel.
            Localize();

            if (_mode == PasscodeMode.Generation)
            {
                PromptLabel = EnterPasscodeTitleLabel;
                Title = CreatePasscodeTitleLabel;

                // Generation mode has no inactivity countdown, so the timer stays idle until the
                // first four digits are in.
                return;
            }

            Title = EnterPasscodeTitleLabel;
            // Shows the full count before the first tick, e.g. the format filled with 10.
            PasscodeClosingLabel = string.Format(PasscodeClosingFormat, MaxAutoCloseTimeouts);
            _autoCloseActive = true;
            // Each timer callback advances the countdown in OnAutoCloseTimeout until it closes the
            // dialog.
            _timer.Start(AutoCloseUpdateTimeout, () => OnAutoCloseTimeout());
        }

        /// <summary>
        /// Gets the backspace image.
        /// </summary>
        public IBritezaImage BackspaceImage { get; }

        /// <summary>
        /// Gets the 1st passcode entry.
        /// </summary>
        public string Number1
        {
            get => _number1;
            private set
            {
                if (string.Equals(_number1, value, StringComparison.Ordinal))
                {
                    return;
                }

                _number1 = value;

                RaisePropertyChanged(() => Number1);
            }
        }

        /// <summary>
        /// Gets the 2nd passcode entry.
        /// </summary>
        public string Number2
        {
            get => _number2;
            private set
            {
                if (string.Equals(_number2, value, StringComparison.Ordinal))
                {
                    return;
                }

                _number2 = value;

                RaisePropertyChanged(() => Number2);
            }
        }

        /// <summary>
        /// Gets the 3rd passcode entry.
        /// </summary>
        public string Number3
        {
            get => _number3;
            private set
            {
                if (string.Equals(_number3, value, StringComparison.Ordinal))
                {
                    return;
                }

                _number3 = value;

                RaisePropertyChanged(() => Number3);
            }
        }

        /// <summary>
        /// Gets the 4th passcode entry.
        /// </summary>
        public string Number4
        {
            get => _number4;
            private set
            {
                if (string.Equals(_number4, value, StringComparison.Ordinal))
                {
                    return;
                }

                _number4 = value;

                RaisePropertyChanged(() => Number4);
            }
        }

        /// <summary>
        /// The command to execute to delete a passcode entry.
        /// </summary>
        public IMvxCommand BackspaceCommand => Commands.Get(() =>
        {
            // BackspaceNumber lies outside the digit range, so UpdatePinEntry treats it as a
            // delete rather than a digit.
            UpdatePinEntry(BackspaceNumber);
        }, nameof(BackspaceCommand));

        /// <summary>
        /// The command to execute to enter a passcode entry.
        /// </summary>
        public IMvxCommand NumberPressedCommand => Commands.Get<int>((number) =>
        {
            // The value is truncated to a byte, so a number of 255 reaches UpdatePinEntry as a
            // backspace.
            UpdatePinEntry((byte)number);
        }, nameof(NumberPressedCommand));

        /// <summary>
        /// The command to execute to cancel data entry.
        /// </summary>
        public IMvxCommand CancelCommand => Commands.Get(() =>
        {
            // Cancel is ignored after the timer has been released on closing, and during the pause
            // after the fourth digit; while the countdown is running the timer is also running,
            // but cancelling is still allowed.
            if (_timer == null || (_timer.IsRunning && !_autoCloseActive))
            {
                return;
            }

            Close(ModalResult.Cancel);
        }, nameof(CancelCommand));

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Gets the enter passcode title label.
        /// </summary>
        public string EnterPasscodeTitleLabel
        {
            get => _enterPasscodeTitleLabel;
            private set
            {
                if (string.Equals(_enterPasscodeTitleLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _enterPasscodeTitleLabel = value;

                RaisePropertyChanged(() => EnterPasscodeTitleLabel);
            }
        }

        /// <summary>
        /// Gets the create passcode title label.
        /// </summary>
        public string CreatePasscodeTitleLabel
        {
            get => _createPasscodeTitleLabel;
            private set
            {
                if (string.Equals(_createPasscodeTitleLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _createPasscodeTitleLabel = value;

                RaisePropertyChanged(() => CreatePasscodeTitleLabel);
            }
        }

        /// <summary>
        /// Gets the prompt label. This will either be the same text as one of
        /// <see cref="EnterPasscodeTitleLabel"/>,
        /// <see cref="CreatePasscodeTitleLabel" />, <see cref="VerifyPasscodeLabel" />
        /// or <see cref="InvalidPasscodeLabel"/>.
        /// </summary>
        public string PromptLabel
        {
            get => _promptLabel;
            private set
            {
                if (string.Equals(_promptLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _promptLabel = value;

                RaisePropertyChanged(() => PromptLabel);
            }
        }

        /// <summary>
        /// Gets the verify passcode label.
        /// </summary>
        public string VerifyPasscodeLabel
        {
            get => _verifyPasscodeLabel;
            private set
            {
                if (string.Equals(_verifyPasscodeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _verifyPasscodeLabel = value;

                // Raising change notifications for the two commands makes bound views read them
                // again.
                RaisePropertyChanged(() => BackspaceCommand);
                RaisePropertyChanged(() => NumberPressedCommand);
                RaisePropertyChanged(() => VerifyPasscodeLabel);
            }
        }

        /// <summary>
        /// Gets the passcode no match label.
        /// </summary>
        public string PasscodeNoMatchLabel
        {
            get => _passcodeNoMatchLabel;
            private set
            {
                if (string.Equals(_passcodeNoMatchLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _passcodeNoMatchLabel = value;

                RaisePropertyChanged(() => BackspaceCommand);
                RaisePropertyChanged(() => NumberPressedCommand);
                RaisePropertyChanged(() => PasscodeNoMatchLabel);
            }
        }

        /// <summary>
        /// Gets the invalid passcode label.
        /// </summary>
        public string InvalidPasscodeLabel
        {
            get => _invalidPasscodeLabel;
            private set
            {
                if (string.Equals(_invalidPasscodeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _invalidPasscodeLabel = value;

                RaisePropertyChanged(() => BackspaceCommand);
                RaisePropertyChanged(() => NumberPressedCommand);
                RaisePropertyChanged(() => InvalidPasscodeLabel);
            }
        }

        /// <summary>
        /// Gets the cancel button label.
        /// </summary>
        public string CancelButtonLabel
        {
            get => _cancelButtonLabel;
            private set
            {
                if (string.Equals(_cancelButtonLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancelButtonLabel = value;

                RaisePropertyChanged(() => CancelButtonLabel);
            }
        }

        /// <summary>
        /// Gets the label for when the screen will close due to inactivity.
        /// </summary>
        public string PasscodeClosingLabel
        {
            get => _passcodeClosingLabel;

            private set
            {
                if (string.Equals(_passcodeClosingLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _passcodeClosingLabel = value;

                RaisePropertyChanged(() => PasscodeClosingLabel);
            }
        }

        private string PasscodeClosingFormat
        {
            get => _passcodeClosingFormat;

            set
            {
                if (string.Equals(_passcodeClosingFormat, value, StringComparison.Ordinal))
                {
                    return;
                }

                _passcodeClosingFormat = value;

                RaisePropertyChanged(() => PasscodeClosingFormat);
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <inheritdoc/>
        protected void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _timer?.Dispose();
            _timer = null;
        }

        /// <inheritdoc/>
        public void Localize()
        {
            EnterPasscodeTitleLabel = Strings.EnterPasscodeTitle;
            CreatePasscodeTitleLabel = Strings.CreatePasscodeTitle;
            CancelButtonLabel = Strings.GenericCancel;

            VerifyPasscodeLabel = Strings.VerifyPasscodeTitle;
            PasscodeNoMatchLabel = Strings.PasscodeNoMatch;
            InvalidPasscodeLabel = Strings.InvalidPasscode;
            PasscodeClosingFormat = Strings.PasscodeClosingFormat;

            // PromptLabel and Title hold copies of labels set above, so views are told to re-read
            // them.
            RaisePropertyChanged(() => PromptLabel);
            RaisePropertyChanged(() => Title);
        }

        /// <inheritdoc/>
        protected override void OnClosing(ModalResult result)
        {
            // Releasing the timer here makes CancelCommand return early for any press after
            // closing.
            _timer?.Dispose();
            _timer = null;

            base.OnClosing(result);
        }

        private void UpdatePinEntry(byte number)
        {
            // The first key press stops the countdown and hides its label; this must come before
            // the IsRunning check below, or the still-running countdown timer would swallow the
            // press.
            if (_autoCloseActive)
            {
                _autoCloseActive = false;
                PasscodeClosingLabel = null;
                _timer.Stop();
            }

            // While the pause after the fourth digit is running, further presses are ignored.
            if (_timer == null || _timer.IsRunning)
            {
                return;
            }
           
            // With every slot already filled, the index is stepped back by one and the press is
            // dropped.
            if (_curIdx >= NumEntries)
            {
                _curIdx--;

                return;
            }

            if (number == BackspaceNumber)
            {
                // Backspace moves back to the last filled slot and empties it; at index 0 it stays
                // at 0. E.g. after two digits _curIdx is 2, so a backspace sets it to 1 and clears
                // slot 1 and Number2.
                _curIdx--;

                if (_curIdx < 0)
                {
                    _curIdx = 0;
                }

                _pinEntries[_curIdx] = 0;
            }
            else
            {
                _pinEntries[_curIdx] = number;
            }

            // The display property for the slot just written is updated; for a backspace
            // StringFromNumber returns null, which blanks it.
            if (_curIdx == 0)
            {
                Number1 = StringFromNumber(number);
            }
            else if (_curIdx == 1)
            {
                Number2 = StringFromNumber(number);
            }
            else if (_curIdx == 2)
            {
                Number3 = StringFromNumber(number);
            }
            else if (_curIdx == 3)
            {
                Number4 = StringFromNumber(number);
            }

            // A backspace leaves _curIdx on the emptied slot, so the next digit refills it.
            if (number == BackspaceNumber)
            {
                return;
            }

            _curIdx++;

            // Only the fourth digit falls through to the checks below.
            if (_curIdx < NumEntries)
            {
                return;
            }

            // First entry in generation mode: after the pause, its packed value is kept for
            // comparison, the prompt asks for verification and the slots are cleared for the
            // second entry.
            if (_mode == PasscodeMode.Generation && !_verifying)
            {
                _timer.Start(LastNumberDelay, () =>
                {
                    // Stopping the timer first lets the next keypress through the IsRunning check.
                    _timer.Stop();

                    GeneratePasscode(out _verificationPin);
                    _verifying = true;

                    PromptLabel = VerifyPasscodeLabel;

                    ClearValues();
                });
            }
            else if (_mode == PasscodeMode.Generation)
            {
                // Reset before comparing, so a mismatch sends the next four digits back through
                // the first-entry path.
                _verifying = false;

                GeneratePasscode(out var checkPin);

                if (checkPin != _verificationPin)
                {
                    PromptLabel = PasscodeNoMatchLabel;
                    ClearValues();

                    return;
                }

                // The confirmed code is stored and enabled, settings are saved, and the dialog
                // closes with Ok after the pause.
                _globalSettings.Passcode = _verificationPin;
                _globalSettings.PasscodeEnabled = true;

                _globalSettings.Save(true);
                _timer.Start(LastNumberDelay, () => Close(ModalResult.Ok));
            }
            else if (_mode == PasscodeMode.Entry)
            {
                GeneratePasscode(out var enteredPin);

                // The entered digits are accepted if they match the stored passcode or the
                // MasterPasscode constant.
                if ((enteredPin == _globalSettings.Passcode) || (enteredPin == MasterPasscode))
                {
                    _timer.Start(LastNumberDelay, () => Close(ModalResult.Ok));
                }
                else
                {
                    // A wrong code is shown for the length of the pause, then the prompt changes
                    // to the invalid message and the slots are cleared for a new try.
                    _timer.Start(LastNumberDelay, () =>
                    {
                        _timer.Stop();

                        PromptLabel = InvalidPasscodeLabel;

                        ClearValues();
                    });
                }
            }
        }

        /// <summary>
        /// Zeroes every slot, blanks the four displayed digits and resets the index, so the next
        /// press fills the first slot.
        /// </summary>
        private void ClearValues()
        {
            for (var i = 0; i < NumEntries; i++)
            {
                _pinEntries[i] = 0;
            }

            Number1 = Number2 = Number3 = Number4 = null;

            _curIdx = 0;
        }

        /// <summary>
        /// Runs on each countdown tick: the label shows the remaining ticks, e.g. 7 after the third
        /// tick, and the tenth tick cancels the dialog.
        /// </summary>
        private void OnAutoCloseTimeout()
        {
            _autoCloseCount++;

            PasscodeClosingLabel = string.Format(PasscodeClosingFormat, MaxAutoCloseTimeouts - _autoCloseCount);

            if (_autoCloseCount >= MaxAutoCloseTimeouts)
            {
                Close(ModalResult.Cancel);
            }
        }

        /// <summary>
        /// Packs the slots little-endian, slot i into bits 8i to 8i+7. E.g. digits 1, 2, 3, 4 give
        /// 1 + 512 + 196608 + 67108864 = 67305985.
        /// </summary>
        private void GeneratePasscode(out int passcode)
        {
            passcode = 0;

            for (var i = 0; i < NumEntries; i++)
            {
                passcode += (_pinEntries[i] << (i * 8));
            }
        }

        private string StringFromNumber(int number)
        {
            if (number == BackspaceNumber)
            {
                return null;
            }

            // Generation mode shows the digit itself so the user can read the new code; entry mode
            // masks each digit with a bullet.
            return _mode == PasscodeMode.Generation ? number.ToString() : "•";
        }
    }
}
