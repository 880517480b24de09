/*
 * A visual state trigger that is active exactly when InstallState equals TriggerValue. Both are
 * dependency properties, and each change callback re-evaluates the same comparison, so they can be
 * set or bound in either order.
 */
using Microsoft.UI.Xaml;
using Snap.Core.Services;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings;

public class SymbolSetInstallStateTrigger : StateTriggerBase
{
    public static readonly DependencyProperty InstallStateProperty = DependencyPropertyHelper.CreateDependencyProperty<SymbolSetInstallStateTrigger>("InstallState", OnStateChanged);
    public InstallState InstallState
    {
        get => (InstallState)GetValue(InstallStateProperty);
        set => SetValue(InstallStateProperty, value);
    }
    public static readonly DependencyProperty TriggerValueProperty = DependencyPropertyHelper.CreateDependencyProperty<SymbolSetInstallStateTrigger>("TriggerValue", OnTriggerValueChanged);

    public InstallState TriggerValue
    {
        get => (InstallState)GetValue(TriggerValueProperty);
        set => SetValue(TriggerValueProperty, value);
    }

    /// <summary>
    /// For example, if TriggerValue is already set and InstallState changes to the same value,
    /// SetActive(true) is called; changing it to any other value calls SetActive(false).
    /// </summary>
    static void OnStateChanged(SymbolSetInstallStateTrigger trigger, DependencyPropertyChangedEventArgs args) =>
        trigger.SetActive(trigger.InstallState == trigger.TriggerValue);

    static void OnTriggerValueChanged(SymbolSetInstallStateTrigger trigger, DependencyPropertyChangedEventArgs args) =>
        trigger.SetActive(trigger.TriggerValue == trigger.InstallState);
}
