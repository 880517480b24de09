/*
 * Turns a codepoint into a Windows-style Alt code sequence. The sequence holds left Alt, strokes
 * keypad 0, strokes the decimal digits on the keypad, then releases Alt. A fixed table first swaps
 * some codepoints for smaller codes. Separately, the helper keeps one NumLock enforcer for the
 * last device it was given and runs it on request, building a new one when a different device is
 * passed.
 */
using System.Collections.ObjectModel;
using Briteza.AccessIt.Keyboards.Utility;

namespace Briteza.AccessIt.Keyboards.Helpers;
public class WindowsKeyboardHelper : IKeyboardHelper
{
    /// <summary>
    /// Device the cached enforcer was built for; each TryEnsureKeyboardState call compares against
    /// it to decide whether to rebuild.
    /// </summary>
    private IAccessItDevice _CurDevice;
    private NumLockEnforcer _CurEnforcer;

    /// <summary>
    /// Returns a list of events for codepoints that are characters that
    /// are outside the ascii character set.
    /// </summary>
    public IEnumerable<KeyboardEvent> GetKeystrokesForUnicode(int codepoint)
    {
        var events = new List<KeyboardEvent>();
        var k = new List<KeyboardEvent>();

        // For codepoint 233 the result is LAlt press, Keypad_0 stroke, keypad 2, 3 and 3 strokes,
        // then LAlt release, so the number is typed as 0233.
        k.Add(KeyboardEvent.LAlt + KeyboardEvent.Press);
        k.Add(KeyboardEvent.Keypad_0 + KeyboardEvent.Stroke);

        int code = codepoint;
        code = MaybeMapCodepointToAltCode(code);

        var nums = new List<KeyboardEvent>();
        // Digits come out least significant first (233 gives 3, 3, 2), which is why the list is
        // reversed below. A code of zero or less adds no digits and leaves only Alt, keypad 0 and
        // the release.
        while(code > 0) {
            int number = code % 10;
            code /= 10;

            nums.Add(NumKeys[number] + KeyboardEvent.Stroke);
        }
        nums.Reverse();

        k.AddRange(nums);

        k.Add(KeyboardEvent.LAlt + KeyboardEvent.Release);

        events.AddRange(k);

        return events;
    }

    public void TryEnsureKeyboardState(IAccessItDevice device)
    {
        if (device == null) {
            return;
        }

        // A null enforcer means first use. A different device needs its own enforcer, because each
        // enforcer listens to the LED reports of the device it was built with.
        if(_CurEnforcer == null || device != _CurDevice) {
            _CurDevice = device;
            _CurEnforcer = NumLockEnforcer.Factory(_CurDevice);
        }

        _CurEnforcer.Enforce();
    }    

    private int MaybeMapCodepointToAltCode(int codepoint)
    {
        // Codepoints without an entry pass through unchanged. For example, 8364 becomes 128 and is
        // typed as keypad 0, 1, 2, 8.
        if(!AltcodeMap.ContainsKey(codepoint)) {
            return codepoint;
        }

        return AltcodeMap[codepoint];
    }
    /// <summary>
    /// Indexed by digit value, so NumKeys[d] is the keypad key for digit d.
    /// </summary>
    private static readonly KeyboardEvent[] NumKeys = new KeyboardEvent[]
    {
        KeyboardEvent.Keypad_0,
        KeyboardEvent.Keypad_1,
        KeyboardEvent.Keypad_2,
        KeyboardEvent.Keypad_3,
        KeyboardEvent.Keypad_4,
        KeyboardEvent.Keypad_5,
        KeyboardEvent.Keypad_6,
        KeyboardEvent.Keypad_7,
        KeyboardEvent.Keypad_8,
        KeyboardEvent.Keypad_9
    };

    private static Dictionary<int, int> _altcodeMap = null;
    private static ReadOnlyDictionary<int, int> _readOnlyAltcodeMap = null;
    private static ReadOnlyDictionary<int, int> AltcodeMap 
    { 
        get 
        {
            // Built once on first access and handed out only through the read-only wrapper.
            if(_altcodeMap == null) {
                _altcodeMap = new Dictionary<int, int> {
                    { 8364, 128 },
                    { 8218, 130 },
                    { 402, 131 },
                    { 8222, 132 },
                    { 8230, 133 },
                    { 8224, 134 },
                    { 8225, 135 },
                    { 710, 136 },
                    { 8240, 137 },
                    { 352, 138 },
                    { 8249, 139 },
                    { 338, 140 },
                    { 381, 142 },
                    { 8216, 145 },
                    { 8217, 146 },
                    { 8220, 147 },
                    { 8221, 148 },
                    { 8226, 149 },
                    { 8211, 150 },
                    { 8212, 151 },
                    { 732, 152 },
                    { 8482, 153 },
                    { 353, 154 },
                    { 8250, 155 },
                    { 339, 156 },
                    { 382, 158 },
                    { 376, 159 }
                };
                _readOnlyAltcodeMap 
                    = new ReadOnlyDictionary<int, int>(_altcodeMap);
            }
            return _readOnlyAltcodeMap;
        } 
    }
}
