/*
 * Defines button commands that drive an AccessIt device: sending keystrokes, moving the pointer,
 * clicking, stopping active event streams and typing the message window's text. Each command keeps
 * its parameters in properties that raise PropertyChanged only on a real change.
 * DeepCopyParameters copies those parameters to another handler, and Equals compares the type
 * first and then each parameter. GetAutoPopulateLabel builds a localized button caption from the
 * parameters. Execute starts an AccessItService call without awaiting it and hands the task to
 * FireAndForget with the shared logger. The generic base resolves the service lazily and supplies
 * the caption helpers AppendDesc and AppendDelay.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Snap.Core.LanguageModel.Impl;
using Briteza.AccessIt;
using Briteza.LanguageModel.Core;
using Snap.Core.Utilities;

namespace Snap.Core.Commands.AccessIt
{
    /// <summary>
    /// T is the concrete subclass, which lets the base Equals test the type. TM is the model that
    /// Execute receives: a language model for most commands, a page set for the message window
    /// command.
    /// </summary>
    public abstract class AccessItCommand<T, TM> : CommandHandler<TM>, IButtonAutoPopulator where T : class
    {
        private AccessItService _accessItService;

        /// <summary>
        /// Resolved from CoreIoc on first access and then cached per instance, so a command that is
        /// only created or labeled never resolves the service.
        /// </summary>
        protected AccessItService AccessItService => _accessItService ?? (_accessItService = CoreIoc.Provider.Resolve<AccessItService>());

        /// <summary>
        /// Created once per instance when it is constructed. Every Execute passes it to
        /// FireAndForget, which receives the unawaited service tasks.
        /// </summary>
        protected readonly ILogger Logger = CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger("AccessItCommands");

        public override bool ExtendsVisitMode => true;

        public override bool ParticipatesInVisitMode => false;

        /// <summary>
        /// Defaults to null so that subclasses without a symbol produce no auto-populated image.
        /// </summary>
        public virtual IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel) => null;

        public virtual string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel) => null;


        /// <summary>
        /// The base has no parameters, so there is nothing to copy.
        /// </summary>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler) { }

        /// <summary>
        /// Type-only equality: any handler that is a T counts as equal. Subclasses call this first
        /// and depend on it before casting other to their own type.
        /// </summary>
        public override bool Equals(CommandHandler other)
        {
            if (other is T)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The separator goes in only when input already has text. For example, ("", "Ctrl", "+")
        /// gives "Ctrl" and ("Ctrl", "A", "+") gives "Ctrl+A"; a null input also returns toAppend.
        /// </summary>
        protected string AppendDesc(string input, string toAppend, string seperator)
        {
            if (string.IsNullOrEmpty(input))
            {
                return toAppend;
            }

            return input + seperator + toAppend;
        }

        /// <summary>
        /// delay is in milliseconds, and zero or negative values leave the caption unchanged. With
        /// 1500 the value becomes 1.5f, the "0.#" format gives "1.5" (or "1,5" in cultures with a
        /// decimal comma), and the result is "1.5s". With 2000 it is "2s", and 1240 rounds to
        /// "1.2s".
        /// </summary>
        protected string AppendDelay(string input, int delay, CultureInfo ci)
        {
            if (delay <= 0)
            {
                return input;
            }

            var delayText = $"{(delay / 1000f).ToString("0.#", ci)}s";

            // The seconds text is placed into the localized delay format for ci, and the result is
            // appended after " + ".
            var format = nameof(Strings.AccessItEventDelayFormat).Localize(ci);
            var delayDesc = string.Format(ci, format, delayText);

            return AppendDesc(input, delayDesc, " + ");
        }
    }

    // This command results in the sending of keystrokes to AccessIt
    [CommandAttribute(nameof(Strings.AccessItSendKeyboardKeyCmdName), nameof(Strings.AccessItSendKeyboardKeyCmdDesc), CommandCategoryType.AccessIt, false, CommandScope.System)]
    public class AccessItSendKey : AccessItCommand<AccessItSendKey, ILanguageModel>
    {
        /// <summary>
        /// Maps the first key code of each left/right Alt, Shift and Ctrl key to the matching
        /// modifier-only event. Execute uses it to send a lone modifier key as a modifier instead
        /// of as an ordinary key.
        /// </summary>
        private static readonly Dictionary<byte, KeyboardEvent> _modifierMap =
            new Dictionary<byte, KeyboardEvent>
            {
                [KeyboardEvent.Key_LAlt.Keys[0]] = KeyboardEvent.LAlt,
                [KeyboardEvent.Key_RAlt.Keys[0]] = KeyboardEvent.RAlt,
                [KeyboardEvent.Key_LShift.Keys[0]] = KeyboardEvent.LShift,
                [KeyboardEvent.Key_RShift.Keys[0]] = KeyboardEvent.RShift,
                [KeyboardEvent.Key_LCtrl.Keys[0]] = KeyboardEvent.LCtrl,
                [KeyboardEvent.Key_RCtrl.Keys[0]] = KeyboardEvent.RCtrl,
            };

        /// <summary>
        /// Shared by all instances and resolved on first use through KeyCodeProvider. It converts
        /// between key text and key codes for a given culture.
        /// </summary>
        private static IAccessItKeyCodeProvider _keyCodeProvider;

        /// <summary>
        /// May hold a "0x"-prefixed hex code, text the provider can map to codes, or plain text to
        /// type.
        /// </summary>
        private string _keyText;
        private byte[] _keyCodes;
        /// <summary>
        /// Bit flags that are compared against KeyboardEvent.*.Modifiers.
        /// </summary>
        private byte _modifiers;
        private bool _hold;
        /// <summary>
        /// Milliseconds passed to the service and shown in the caption.
        /// </summary>
        private int _delay;

        private static IAccessItKeyCodeProvider KeyCodeProvider => _keyCodeProvider ?? (_keyCodeProvider = CoreIoc.Provider.Resolve<IAccessItKeyCodeProvider>());

        public string KeyText { get => _keyText; set { if (string.Equals(_keyText, value, StringComparison.Ordinal)) return; _keyText = value; OnPropertyChanged("KeyText"); } }
        /// <summary>
        /// The comparison is by reference, so assigning a new array with identical contents still
        /// raises PropertyChanged.
        /// </summary>
        public byte[] KeyCodes { get => _keyCodes; set { if (Equals(_keyCodes, value)) return; _keyCodes = value; OnPropertyChanged("KeyCodes"); } }
        public byte Modifiers { get => _modifiers; set { if (_modifiers == value) return; _modifiers = value; OnPropertyChanged("Modifiers"); } }
        public bool Hold { get => _hold; set { if (_hold == value) return; _hold = value; OnPropertyChanged("Hold"); } }
        public int Delay { get => _delay; set { if (_delay == value) return; _delay = value; OnPropertyChanged("Delay"); } }


        /// <summary>
        /// At least one of text, codes or modifiers must be set. Hold and Delay on their own do not
        /// make the command valid.
        /// </summary>
        public override bool IsValid(IPageSet pageSet)
        {
            if (!string.IsNullOrEmpty(KeyText))
                return true;

            if (KeyCodes?.Length > 0)
                return true;

            if (Modifiers != 0)
                return true;

            return false;
        }

        public override bool Equals(CommandHandler other)
        {
            if (!base.Equals(other)) { return false; }
            // This cast is safe because base.Equals has already confirmed the type.
            var o = (AccessItSendKey)other;

            if (Modifiers != o.Modifiers) { return false; }
            if (Hold != o.Hold) { return false; }
            if (Delay != o.Delay) { return false; }

            // Two null arrays are equal, but a null array and an empty array are not. Two non-null
            // arrays are compared element by element.
            if (KeyCodes != null && o.KeyCodes == null) { return false; } else if (KeyCodes == null && o.KeyCodes != null) { return false; } else if (KeyCodes != null && o.KeyCodes != null && !KeyCodes.SequenceEqual(o.KeyCodes)) { return false; }
            if (KeyText != null && o.KeyText == null) { return false; } else if (KeyText == null && o.KeyText != null) { return false; } else if (KeyText != null && o.KeyText != null && !KeyText.Equals(o.KeyText, StringComparison.Ordinal)) { return false; }

            return true;
        }

        /// <summary>
        /// KeyCodes is cloned so that later edits to one array cannot affect the other. When the
        /// source KeyCodes is null, the destination keeps whatever codes it already had.
        /// </summary>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            var ak = dstCommandHandler as AccessItSendKey;
            if (ak != null)
            {
                ak.KeyText = KeyText;
                ak.Modifiers = Modifiers;
                ak.Hold = Hold;
                ak.Delay = Delay;

                if (KeyCodes != null)
                {
                    ak.KeyCodes = new byte[KeyCodes.Length];
                    KeyCodes.CopyTo(ak.KeyCodes, 0);
                }
            }
        }

        /// <summary>
        /// Builds modifiers in the fixed order Ctrl, Shift, Alt, Gui, joined with "+", then the
        /// key, then the delay. For example, LCtrl|LShift with KeyText "A" and Delay 500 gives the
        /// localized "Ctrl+Shift+A", followed by " + " and the 0.5s description.
        /// </summary>
        public override string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // ci is null when languageModel is null, and it is passed on unchanged to Localize and
            // the provider.
            var ci = languageModel?.CultureInfo;
            var output = "";
            var joiner = "+";

            var mod = Modifiers;
            if (mod > 0)
            {
                // The left and right variants of a modifier share one label, so having both flags
                // set still produces a single "Ctrl".
                if (mod.HasFlag(KeyboardEvent.LCtrl.Modifiers) || mod.HasFlag(KeyboardEvent.RCtrl.Modifiers))
                {
                    output = AppendDesc(output, nameof(Strings.AccessItModifier_Ctrl).Localize(ci), joiner);
                }
                if (mod.HasFlag(KeyboardEvent.LShift.Modifiers) || mod.HasFlag(KeyboardEvent.RShift.Modifiers))
                {
                    output = AppendDesc(output, nameof(Strings.AccessItModifier_Shift).Localize(ci), joiner);
                }
                if (mod.HasFlag(KeyboardEvent.LAlt.Modifiers) || mod.HasFlag(KeyboardEvent.RAlt.Modifiers))
                {
                    output = AppendDesc(output, nameof(Strings.AccessItModifier_Alt).Localize(ci), joiner);
                }
                if (mod.HasFlag(KeyboardEvent.LGui.Modifiers) || mod.HasFlag(KeyboardEvent.RGui.Modifiers))
                {
                    output = AppendDesc(output, nameof(Strings.AccessItModifier_Gui).Localize(ci), joiner);
                }
            }

            // KeyText takes precedence. Stored codes appear only when KeyText is empty and the
            // provider can turn them into text; otherwise the key part is left out.
            if (!string.IsNullOrEmpty(KeyText))
            {
                output = AppendDesc(output, KeyText, joiner);
            }
            else if (KeyCodes?.Length > 0)
            {
                if (KeyCodeProvider.TryGetTextForKeyCodesWithCulture(KeyCodes, ci, out var txt))
                {
                    output = AppendDesc(output, txt, joiner);
                }
            }

            output = AppendDelay(output, Delay, ci);

            if (Hold)
            {
                // The hold description is prepended with no separator, after the delay has already
                // been added.
                output = Strings.AccessItSendKeyboardKeyHoldDesc + output;
            }

            return output;
        }

        // ReSharper disable once FunctionTooLong
        public override void Execute(ILanguageModel languageModel)
        {
            // keys starts from the stored KeyCodes, so when KeyText does not resolve and a
            // modifier or Hold is set, the stored codes are sent instead.
            byte[] keys = KeyCodes;
            var mod = Modifiers;

            if (!string.IsNullOrEmpty(KeyText))
            {
                // A hex string becomes a single code, so "0x41" gives 65. A value above 0xFF
                // throws OverflowException and bad digits throw FormatException; either one stops
                // Execute before anything is sent.
                if (KeyText?.StartsWith("0x", StringComparison.Ordinal) == true)
                {
                    // string is hex number
                    var kc = Convert.ToByte(KeyText, 16);
                    keys = new[] { kc };
                }
                else if (KeyCodeProvider.TryGetKeyCodesForTextWithCulture(KeyText, languageModel?.CultureInfo, out var codes))
                {
                    keys = codes;
                } 
                else if (Hold == false && mod == 0)
                {
                    // Plain text is only sent as a one-shot stroke.
                    keys = null;
                    mod = 0;
                    AccessItService.StrokeAndWait(KeyText,Delay).FireAndForget(Logger);
                }
            }

            // Nothing is sent when there is neither a modifier nor a key code.
            if (mod != 0 || keys?.Length > 0)
            {

                // With no modifier and a single code such as Key_LShift's code, _modifierMap turns
                // it into LShift's modifier byte plus that event's keys (or no keys if it has
                // none).
                if (mod == 0 && keys?.Length == 1)
                {
                    if (_modifierMap.TryGetValue(keys[0], out var ke))
                    {
                        keys = ke.Keys.Count > 0 ? ke.Keys.ToArray() : null;
                        mod = ke.Modifiers;
                         }
                }

                // The event starts from the modifier byte, and one WithKey event is added for each
                // code, in array order.
                var ev = KeyboardEvent.WithModifier(mod);
                if (keys?.Length > 0)
                {
                    foreach (var k in keys)
                    {
                        ev += KeyboardEvent.WithKey(k);
                    }
                }             
                // Hold selects PressAndWait instead of StrokeAndWait, and both calls receive
                // Delay.
                if (Hold)
                {
                    AccessItService.PressAndWait(ev, Delay).FireAndForget(Logger);
                }
                else
                {
                    AccessItService.StrokeAndWait(ev, Delay).FireAndForget(Logger);
                }
            }
        }
    }

    [CommandAttribute(nameof(Strings.AccessItSendMouseMovementCmdName), nameof(Strings.AccessItSendMouseMovementCmdDesc), CommandCategoryType.AccessIt, false, CommandScope.System)]
    public class AccessItSendMove : AccessItCommand<AccessItSendMove, ILanguageModel>
    {
        /// <summary>
        /// X and Y are a relative offset: negative Y is up and negative X is left.
        /// </summary>
        private float _x, _y;
        private bool _moveContinuously;
        private int _delay;

        public float X { get => _x; set { if (_x == value) return; _x = value; OnPropertyChanged("X"); } }
        public float Y { get => _y; set { if (_y == value) return; _y = value; OnPropertyChanged("Y"); } }
        public bool MoveContinuously { get => _moveContinuously; set { if (_moveContinuously == value) return; _moveContinuously = value; OnPropertyChanged("MoveContinuously"); } }
        public int Delay { get => _delay; set { if (_delay == value) return; _delay = value; OnPropertyChanged("Delay"); } }

        /// <summary>
        /// The Euclidean length rounded half away from zero. For example, (3,4) gives 5, (1,1)
        /// gives 1.414 which rounds to 1, and (0.5,0) gives 1.
        /// </summary>
        public int ComputeDistance() => (int)Math.Round(Math.Sqrt(Math.Pow(X, 2) + Math.Pow(Y, 2)), MidpointRounding.AwayFromZero);

        public override bool IsValid(IPageSet pageSet)
        {
            // Both offsets within 1e-06 of zero make the move invalid.
            if (DoubleExtensions.IsZero(X, 1e-06) && DoubleExtensions.IsZero(Y, 1e-06))
                return false;

            return true;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            var ak = dstCommandHandler as AccessItSendMove;
            if (ak != null)
            {
                ak.X = X;
                ak.Y = Y;
                ak.MoveContinuously = MoveContinuously;
                ak.Delay = Delay;
            }
        }

        public override bool Equals(CommandHandler other)
        {
            if (!base.Equals(other)) { return false; }
            var o = (AccessItSendMove)other;

            // A tolerance of 0.1 per axis, so X values of 1.05 and 1.0 compare equal.
            if (Math.Abs(X - o.X) > 0.1f) { return false; }
            if (Math.Abs(Y - o.Y) > 0.1f) { return false; }
            if (MoveContinuously != o.MoveContinuously) { return false; }
            if (Delay != o.Delay) { return false; }

            return true;
        }

        /// <summary>
        /// The caption is an arrow followed by a space and the rounded distance. Double arrows mark
        /// continuous movement, and the delay is added only for one-shot moves. For example, X=-3,
        /// Y=-4, one-shot with Delay 0 gives "↖ 5".
        /// </summary>
        public override string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            string GetDirectionString()
            {
                // isVert is true when Y is within 1e-05 of zero, which rules out up and down;
                // isHoriz does the same for X and rules out left and right.
                bool isVert = DoubleExtensions.IsZero(Y, 1e-05);
                bool isHoriz = DoubleExtensions.IsZero(X, 1e-05);
                bool isUp = !isVert && (Y < 0);
                bool isDown = !isVert && (Y > 0);
                bool isLeft = !isHoriz && (X < 0);
                bool isRight = !isHoriz && (X > 0);

                if (isUp && isLeft)
                {
                    return MoveContinuously ? "⇖" : "↖";
                }

                if (isUp && isRight)
                {
                    return MoveContinuously ? "⇗" : "↗";
                }

                if (isDown && isLeft)
                {
                    return MoveContinuously ? "⇙" : "↙";
                }

                if (isDown && isRight)
                {
                    return MoveContinuously ? "⇘" : "↘";
                }

                if (isUp)
                {
                    return MoveContinuously ? "⇑" : "↑";
                }

                if (isDown)
                {
                    return MoveContinuously ? "⇓" : "↓";
                }

                if (isLeft)
                {
                    return MoveContinuously ? "⇐" : "←";
                }

                if (isRight)
                {
                    return MoveContinuously ? "⇒" : "→";
                }

                // When both offsets are about zero there is no arrow, and the caption becomes "
                // 0".
                return "";
            }

            var axis = GetDirectionString();
            var dist = ComputeDistance();
            var output = $"{axis} {dist}";


            if (MoveContinuously == false)
            {
                return AppendDelay(output, Delay, languageModel?.CultureInfo);
            }
            return output;
        }

        public override void Execute(ILanguageModel languageModel)
        {
            // The offsets are rounded half away from zero and clamped to the short range that the
            // service takes. For example, X=40000.4 becomes 32767 and Y=-2.5 becomes -3.
            var xx = (int)Math.Round(X, MidpointRounding.AwayFromZero);
            var yy = (int)Math.Round(Y, MidpointRounding.AwayFromZero);

            xx = xx.Clamp((int)short.MinValue, (int)short.MaxValue);
            yy = yy.Clamp((int)short.MinValue, (int)short.MaxValue);

            if (MoveContinuously)
            {
                // Continuous movement ignores Delay.
                AccessItService.MoveContinuously((short)xx, (short)yy).FireAndForget(Logger);
            }
            else
            {
                AccessItService.MoveAndWait((short)xx, (short)yy, Delay).FireAndForget(Logger);
            }
        }
    }

    [CommandAttribute(nameof(Strings.AccessItSendMouseClicksCmdName), nameof(Strings.AccessItSendMouseClicksCmdDesc), CommandCategoryType.AccessIt, false, CommandScope.System)]
    public class AccessItSendClick : AccessItCommand<AccessItSendClick, ILanguageModel>
    {
        private static AccessItClickTypeValueConverter _clickTypeValueConverter;

        /// <summary>
        /// Created on first use and shared by all instances. It turns a ClickType into its
        /// localized name.
        /// </summary>
        private static AccessItClickTypeValueConverter ClickTypeValueConverter => _clickTypeValueConverter ?? (_clickTypeValueConverter = new AccessItClickTypeValueConverter());

        private AccessItClickType _clickButton;
        private bool _hold;
        private int _delay;

        public AccessItClickType ClickType { get => _clickButton; set { if (_clickButton == value) return; _clickButton = value; OnPropertyChanged("ClickType"); } }
        public bool Hold { get => _hold; set { if (_hold == value) return; _hold = value; OnPropertyChanged("Hold"); } }
        public int Delay { get => _delay; set { if (_delay == value) return; _delay = value; OnPropertyChanged("Delay"); } }

     
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            var ak = dstCommandHandler as AccessItSendClick;
            if (ak != null)
            {
                ak.ClickType = ClickType;
                ak.Hold = Hold;
                ak.Delay = Delay;
            }
        }

        public override bool Equals(CommandHandler other)
        {
            if (!base.Equals(other)) { return false; }
            var o = (AccessItSendClick)other;

            if (ClickType != o.ClickType) { return false; }
            if (Hold != o.Hold) { return false; }
            if (Delay != o.Delay) { return false; }

            return true;
        }

        /// <summary>
        /// The caption is an optional hold prefix, then the click name, then the delay. For
        /// example, a held click with Delay 250 gives the hold text, the name, " + ", and the 0.3s
        /// description ("0.#" rounds 0.25).
        /// </summary>
        public override string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            var pre = "";
            if (Hold)
            {
                pre += Strings.AccessItSendMouseClickHoldDesc;
            }

            var clickName = ClickTypeValueConverter.ConvertUsingCultureInfo(ClickType, typeof(string), null, languageModel?.CultureInfo);

            return pre + AppendDelay(clickName, Delay, languageModel?.CultureInfo);
        }

        public override void Execute(ILanguageModel languageModel)
        {
            // ClickType, Hold and Delay are passed straight to the service.
            AccessItService.ClickAndWait(ClickType, Hold, Delay)
                .FireAndForget(Logger);
        }
    }

    [CommandAttribute(nameof(Strings.AccessItResetCmdName), nameof(Strings.AccessItResetCmdDesc), CommandCategoryType.AccessIt, false, CommandScope.System)]
    public class AccessItReset : AccessItCommand<AccessItReset, ILanguageModel>
    {
        /// <summary>
        /// Identifies this command's symbol in SymbolLibrary.
        /// </summary>
        private const int _accessITResetID = 43658;

        /// <summary>
        /// Bit flags for Flags. They are static fields, not constants, and each bit selects one
        /// event stream to stop.
        /// </summary>
        public static byte ReleaseKeys = 0x01;
        public static byte ReleaseClicks = 0x02;
        public static byte StopMoves = 0x04;
        public static byte StopText = 0x08;

        /// <summary>
        /// The default, 0x0F, stops all four streams.
        /// </summary>
        private byte _stop = (byte)(ReleaseKeys | ReleaseClicks | StopMoves | StopText);

        public byte Flags { get => _stop; set { if (_stop == value) return; _stop = value; OnPropertyChanged("Flags"); } }

        /// <summary>
        /// A Flags value of zero would stop nothing, so it makes the command invalid.
        /// </summary>
        public override bool IsValid(IPageSet pageSet) => Flags != 0;

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (dstCommandHandler is AccessItReset ak)
            {
                ak.Flags = Flags;
            }
        }

        public override bool Equals(CommandHandler other)
        {
            if (!base.Equals(other)) { return false; }
            var o = (AccessItReset)other;

            if (Flags != o.Flags) { return false; }

            return true;
        }

        public override void Execute(ILanguageModel languageModel)
        {
            // Each set bit adds its stream. For example, Flags 0x05 gives Keys|Moves; bits above
            // 0x08 are ignored.
            var resetStream = AccessItEventStream.None;

            if (Flags.HasFlag(ReleaseKeys)) resetStream |= AccessItEventStream.Keys;
            if (Flags.HasFlag(ReleaseClicks)) resetStream |= AccessItEventStream.Clicks;
            if (Flags.HasFlag(StopMoves)) resetStream |= AccessItEventStream.Moves;
            if (Flags.HasFlag(StopText)) resetStream |= AccessItEventStream.Text;

            AccessItService.Stop(resetStream)
                .FireAndForget(Logger);
        }

        public override string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize(nameof(Strings.AccessItResetCmdName), languageModel.CultureInfo);
        }

        /// <summary>
        /// The resource image is resolved on each call, and a delegate returning its Data is passed
        /// to SymbolLibrary together with the fixed id.
        /// </summary>
        public override IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            IBritezaImage symbol = CoreIoc.Provider.Resolve<IResourceService>().GetImage("accessit_reset.emf");

            return SymbolLibrary.FactoryLibrarySymbolImage(
                _accessITResetID,
                () =>
                {
                    return symbol.Data;
                });
        }
    }

    [CommandAttribute(nameof(Strings.AccessItSendMessageWindowTextCmdName), nameof(Strings.AccessItSendMessageWindowTextCmdDesc), CommandCategoryType.AccessIt, false, CommandScope.PageSet)]
    public class AccessItSendMessageWindowText : AccessItCommand<AccessItSendMessageWindowText, IPageSet>, IShareMessageWindowAction
    {
        /// <summary>
        /// Identifies this command's symbol in SymbolLibrary.
        /// </summary>
        private const int _sendMessageWindowAccessITID = 43686;

        public IBritezaImage GetShareDestinationImage(IPageSet pageSet)
        {
            return CoreIoc.Provider.Resolve<IResourceService>().GetImage("accessit_transmitting_tophat.emf");
        }

        /// <summary>
        /// The share target's label is the localized "AccessIt" key.
        /// </summary>
        public string GetShareDestinationLabel(CultureInfo cultureInfo) => Localizer.Instance.Localize("AccessIt", cultureInfo);

        /// <summary>
        /// Empty or missing text, including a null page set or message window, sends nothing. The
        /// Stroke task is awaited so that its failures reach the caller, and Execute hands that
        /// task to FireAndForget.
        /// </summary>
        public async Task ShareMessageWindowSelectedTextAsync(IPageSet pageSet)
        {
            string selectedText = pageSet?.MessageWindow?.GetEffectiveText();
            if (!string.IsNullOrEmpty(selectedText))
            {
                await AccessItService.Stroke(selectedText);
            }
        }

        public override void Execute(IPageSet pageSet)
        {
            ShareMessageWindowSelectedTextAsync(pageSet).FireAndForget(Logger);
        }

        public override string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize(nameof(Strings.AccessItSendMessageWindowTextCmdName), languageModel.CultureInfo);
        }

        public override IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            IBritezaImage symbol = CoreIoc.Provider.Resolve<IResourceService>().GetImage("accessit_sendmessagewindow.emf");

            return SymbolLibrary.FactoryLibrarySymbolImage(
                _sendMessageWindowAccessITID,
                () =>
                {
                    return symbol.Data;
                });
        }
    }
}
