/*
 * Three auto-scan-after-speaking options, valued 0 to 2 in declaration order.
 */
namespace Briteza.Access.BasicAccess
{
    public enum AutoScanAfterSpeaking
    {
        Switch,
        Immediate,
        SpeakingFinished,
    }
}
