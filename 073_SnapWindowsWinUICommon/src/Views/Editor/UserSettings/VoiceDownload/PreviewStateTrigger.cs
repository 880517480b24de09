/*
 * A visual state trigger that turns on when a bound voice preview state equals a configured target
 * value. Both dependency properties recompute the result when they change, so the trigger stays
 * correct whichever of the two XAML sets first.
 */
using Microsoft.UI.Xaml;
using Snap.Core.Services;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload;

public class PreviewStateTrigger : StateTriggerBase
{
    public static readonly DependencyProperty PreviewStateProperty = DependencyPropertyHelper.CreateDependencyProperty<PreviewStateTrigger>(nameof(PreviewState), OnStateChanged);

    public static readonly DependencyProperty TriggerValueProperty = DependencyPropertyHelper.CreateDependencyProperty<PreviewStateTrigger>(nameof(TriggerValue), OnTriggerValueChanged);

    public VoicePreviewState PreviewState
    {
        get => (VoicePreviewState)GetValue(PreviewStateProperty);
        set => SetValue(PreviewStateProperty, value);
    }

    public VoicePreviewState TriggerValue
    {
        get => (VoicePreviewState)GetValue(TriggerValueProperty);
        set => SetValue(TriggerValueProperty, value);
    }

    private static void OnStateChanged(PreviewStateTrigger trigger, DependencyPropertyChangedEventArgs args)
    {
        // Equality of the two enum values is the only activation condition; any mismatch
        // deactivates the trigger.
        trigger.SetActive(trigger.PreviewState == trigger.TriggerValue);
    }

    private static void OnTriggerValueChanged(PreviewStateTrigger trigger, DependencyPropertyChangedEventArgs args)
    {
        trigger.SetActive(trigger.PreviewState == trigger.TriggerValue);
    }
}
