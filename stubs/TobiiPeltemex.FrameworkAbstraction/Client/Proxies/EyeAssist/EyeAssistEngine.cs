// Stand-in for the Framework Abstraction client SDK: the EyeAssist engine, with its settings kept in memory.
using Tobii.Interaction;
using TobiiPeltemex.EyeAssist.Client.Settings;

namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeAssist
{
    public class EyeAssistEngine
    {
        public EyeAssistEngine()
        {
            SettingsProvider = new SettingsProvider();
            EyeXHost = new Host();
        }

        public SettingsProvider SettingsProvider { get; }

        public Host EyeXHost { get; }
    }
}
