namespace Snap.Windows.Adapter.Contracts.HardwareInfo
{
    public enum AdapterHardwareType
    {
        WindowsGeneric,
        ISeries12,
        ISeries15,
        ISeries12Plus,
        ISeries15Plus,
        Indi10,
        Indi7,
        I110FirstGeneration,
        I110SecondGeneration,
        ISeries13,
        ISeries16,
        EyeMobilePlus,
        ISeriesTD13,
        ISeriesTD16,
        I110ThirdGeneration
    }
}
