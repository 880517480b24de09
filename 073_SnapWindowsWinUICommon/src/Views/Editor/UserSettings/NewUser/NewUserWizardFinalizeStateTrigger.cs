/*
 * State trigger for a visual state that turns on when a bound finalize status equals a fixed
 * TriggerValue. Both property callbacks run the same comparison, so the result is correct
 * whichever property is set first.
 */
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public class NewUserWizardFinalizeStateTrigger : StateTriggerBase
{
    /// <summary>
    /// Changes to this property call OnStateChanged, which re-runs the comparison.
    /// </summary>
    public static readonly DependencyProperty FinalizeStateProperty =
        DependencyPropertyHelper.CreateDependencyProperty<NewUserWizardFinalizeStateTrigger>(
            nameof(FinalizeState), (trigger, args) => OnStateChanged(trigger, args));

    public NewUserWizardFinalizeViewModel.FinalizeStatus FinalizeState
    {
        get => (NewUserWizardFinalizeViewModel.FinalizeStatus)GetValue(FinalizeStateProperty);
        set => SetValue(FinalizeStateProperty, value);
    }

    public static readonly DependencyProperty TriggerValueProperty =
        DependencyPropertyHelper.CreateDependencyProperty<NewUserWizardFinalizeStateTrigger>(
            nameof(TriggerValue), (trigger, args) => OnTriggerValueChanged(trigger, args));

    public NewUserWizardFinalizeViewModel.FinalizeStatus TriggerValue
    {
        get => (NewUserWizardFinalizeViewModel.FinalizeStatus)GetValue(TriggerValueProperty);
        set => SetValue(TriggerValueProperty, value);
    }

    /// <summary>
    /// Example: with TriggerValue already set, FinalizeState becoming equal activates the trigger,
    /// and moving to any other value deactivates it.
    /// </summary>
    private static void OnStateChanged(NewUserWizardFinalizeStateTrigger trigger, DependencyPropertyChangedEventArgs args)
    {
        trigger.SetActive(trigger.FinalizeState == trigger.TriggerValue);
    }

    /// <summary>
    /// Covers TriggerValue arriving after FinalizeState, such as when XAML sets the properties in
    /// the other order.
    /// </summary>
    private static void OnTriggerValueChanged(NewUserWizardFinalizeStateTrigger trigger, DependencyPropertyChangedEventArgs args)
    {
        trigger.SetActive(trigger.FinalizeState == trigger.TriggerValue);
    }
}
