/*
 * FAC part of the adapter contract: mode getters and setters, capability checks, and commands to
 * enable, calibrate and open windows. The matching change notifications are declared on
 * IAdapterServiceCallback.
 */
namespace Snap.Windows.Adapter.Contracts.FAC
{
    public interface IFacApi
    {
        AdapterWindowsControlMode Fac_GetWindowsControlMode();
        void Fac_SetWindowsControlMode(AdapterWindowsControlMode mode);

        AdapterInteractionMode Fac_GetInteractionMode();
        void Fac_SetInteractionMode(AdapterInteractionMode mode);

        AdapterTrackedEye Fac_GetTrackedEye();

        bool Fac_IsWakeOnGazeEnabled();
        bool Fac_IsBlinkActivationSupported();

        bool Fac_IsWindowsControlSupported();
        bool Fac_IsWindowsControlModeSupported(AdapterWindowsControlMode mode);

        void Fac_SuppressWindowsControl(bool suppress);
        void Fac_SetIsEnabled(bool enabled);
        void Fac_Calibrate();
        void Fac_ShowTrackStatusWindow();
        void Fac_OpenSettingsApplication();
        /// <summary>
        /// Nullable, so a call can return no settings at all.
        /// </summary>
        AdapterFacSettings? Fac_GetSettingsSnapshot();
    }
}
