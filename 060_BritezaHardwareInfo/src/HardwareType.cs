namespace Briteza.HardwareInfo {
    /// <summary>
    /// Default 0 is IOSIPad, so an unset value reads as an iPad.
    /// </summary>
    public enum HardwareType {
        IOSIPad = 0,
        IOSIPhone = 1,
        WindowsGeneric = 2,
        ISeries12 = 3,
        ISeries15 = 4,
        ISeries12Plus = 5,
        ISeries15Plus = 6,
        Indi10 = 7,
        Indi7 = 8,
        I110FirstGeneration = 9,
        I110SecondGeneration = 10,
        ISeries13 = 11,
        ISeries16 = 12,
        EyeMobilePlus = 13,
        ISeriesTD13 = 14,
        ISeriesTD16 = 15,
        I110ThirdGeneration = 16,
    }
}
