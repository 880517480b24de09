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
        case HardwareType.IPad:
        case HardwareType.Android:
        case HardwareType.GenericPC:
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
        case HardwareType.I113x64:
        case HardwareType.I116x64:
        case HardwareType.I113Arm:
        case HardwareType.I116Arm:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Types with no case here fall back to their enum name, so I113Arm and I116Arm yield "I113Arm"
    /// and "I116Arm".
    /// </summary>
    public static string GetMisaDexDeviceType(this IHardwareInfo hardwareInfo)
    {
      switch(hardwareInfo.HardwareType)
      {
        case HardwareType.IPad:
          return "iPad";
        case HardwareType.GenericPC:
          return "GenericPC";
        case HardwareType.I112x64:
          return "I12";
        case HardwareType.I115x64:
          return "I15";
        case HardwareType.I112Arm:
          return "I12Plus";
        case HardwareType.I115Arm:
          return "I15Plus";
        case HardwareType.I110x64:
          return "Indi";
        case HardwareType.I110GibbonTouch:
          return "GibbonTouch";
        case HardwareType.I110Arm:
          return "Indi7";
        case HardwareType.I113x64:
          return "I113";
        case HardwareType.I116x64:
          return "I116";
        case HardwareType.SurfaceProFunded:
          return "SurfaceProFunded";
        // This type maps to "I110Arm", while HardwareType.I110Arm itself maps to "Indi7".
        case HardwareType.TobiiDeviceWithGibbonGazeHardware:
          return "I110Arm";
        default:
          return hardwareInfo.HardwareType.ToString();
      }
    }
  }
}
