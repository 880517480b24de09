using Briteza.HardwareInfo;

namespace Snap.Core.Utilities
{
  public static class BritezaHardwareInfoExtensions
  {
    /// <summary>
    /// Any type not listed here, including enum values added later, counts as true.
    /// </summary>
    public static bool IsTobiiPeltemexHardware(this IHardwareInfo hardwareInfo)
    {
      switch(hardwareInfo.HardwareType)
      {
        case HardwareType.IOSIPad:
        case HardwareType.WindowsGeneric:
        case HardwareType.Unknown:
          return false;
        default:
          return true;
      }
    }

    /// <summary>
    /// True only for the four I113/I116 variants.
    /// </summary>
    public static bool IsGibbonGazeHardware(this IHardwareInfo hardwareInfo)
    {
      switch(hardwareInfo.HardwareType)
      {
        case HardwareType.ISeries13:
        case HardwareType.ISeries16:
        case HardwareType.ISeriesTD13:
        case HardwareType.ISeriesTD16:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Types with no case here fall back to their enum name, so ISeriesTD13 and ISeriesTD16 yield
    /// "ISeriesTD13" and "ISeriesTD16".
    /// </summary>
    public static string GetMyTdDeviceType(this IHardwareInfo hardwareInfo)
    {
      switch(hardwareInfo.HardwareType)
      {
        case HardwareType.IOSIPad:
          return "iPad";
        case HardwareType.WindowsGeneric:
          return "GenericPC";
        case HardwareType.ISeries12:
          return "I12";
        case HardwareType.ISeries15:
          return "I15";
        case HardwareType.ISeries12Plus:
          return "I12Plus";
        case HardwareType.ISeries15Plus:
          return "I15Plus";
        case HardwareType.Indi10:
          return "Indi";
        case HardwareType.I110FirstGeneration:
          return "GibbonTouch";
        case HardwareType.Indi7:
          return "Indi7";
        case HardwareType.ISeries13:
          return "I113";
        case HardwareType.ISeries16:
          return "I116";
        case HardwareType.EyeMobilePlus:
          return "SurfaceProFunded";
        // This type maps to "I110Arm", while HardwareType.Indi7 maps to "Indi7".
        case HardwareType.I110SecondGeneration:
          return "I110Arm";
        default:
          return hardwareInfo.HardwareType.GetName();
      }
    }

    /// <summary>
    /// The type's own name, as sent: ToString() of a value that aliases share gives any of their
    /// names, so the seventeen types of the first version, and Unknown, are named here.
    /// </summary>
    public static string GetName(this HardwareType hardwareType) =>
      (uint)hardwareType < (uint)Names.Length ? Names[(int)hardwareType]
        : hardwareType == HardwareType.Unknown ? "Unknown" : hardwareType.ToString();

    private static readonly string[] Names =
    {
      "IOSIPad", "IOSIPhone", "WindowsGeneric", "ISeries12", "ISeries15", "ISeries12Plus", "ISeries15Plus", "Indi10", "Indi7",
      "I110FirstGeneration", "I110SecondGeneration", "ISeries13", "ISeries16", "EyeMobilePlus", "ISeriesTD13", "ISeriesTD16",
      "I110ThirdGeneration"
    };
  }
}
