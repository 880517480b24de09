// Stand-in for the Framework Abstraction client SDK: gaze interaction not bound to screen regions.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeTracking.RegionInteraction.Config
{
    public class UnboundRegionInteractionConfig
    {
    }
}
