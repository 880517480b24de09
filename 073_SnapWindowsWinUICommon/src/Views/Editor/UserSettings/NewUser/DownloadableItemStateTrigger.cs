/*
 * Activates a XAML visual state when a bound download fetch state equals a chosen target state.
 * Each of the two dependency properties is registered with a change callback that runs the same
 * equality check, so the result is right whichever property is set first.
 */
using Microsoft.UI.Xaml;

using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Views.Common;


namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public class DownloadableItemStateTrigger : StateTriggerBase
{
    public static readonly DependencyProperty DownloadableItemStateProperty = DependencyPropertyHelper.CreateDependencyProperty<DownloadableItemStateTrigger>(
        nameof(DownloadableItemState),
        OnStateChanged);

    private static void OnStateChanged(DownloadableItemStateTrigger trigger, DependencyPropertyChangedEventArgs args)
    {
        // Compares the current state with the target and passes the result to SetActive, so a
        // state that moves away from the target turns the trigger off again.
        trigger.SetActive(trigger.DownloadableItemState == trigger.TriggerValue);
    }

    public DownloadableItemFetchState DownloadableItemState
    {
        get => (DownloadableItemFetchState)GetValue(DownloadableItemStateProperty);
        set => SetValue(DownloadableItemStateProperty, value);
    }

    public static readonly DependencyProperty TriggerValueProperty = DependencyPropertyHelper.CreateDependencyProperty<DownloadableItemStateTrigger>(
        nameof(TriggerValue),
        OnTriggerValueChanged);

    private static void OnTriggerValueChanged(DownloadableItemStateTrigger trigger, DependencyPropertyChangedEventArgs args)
    {
        // Repeats the state check so that changing only the target also re-evaluates activation.
        trigger.SetActive(trigger.DownloadableItemState == trigger.TriggerValue);
    }

    public DownloadableItemFetchState TriggerValue
    {
        get => (DownloadableItemFetchState)GetValue(TriggerValueProperty);
        set => SetValue(TriggerValueProperty, value);
    }
}
