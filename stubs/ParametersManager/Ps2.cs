// Stand-in for the PS2 parameters manager: a parameters manager whose files are kept per active
// configuration, with consistency switched off and on around bulk writes.
using System.Diagnostics;
using ParametersManager.Architecture;

namespace Ps2ParametersManager
{
    public interface IPs2ParametersManagerPort
    {
        void SetActiveConfiguration(Ps2ParametersManagerBrick.eConfId configuration);

        void DisableConsistency();

        void EnableConsistency();

        void UpdateParameters();
    }

    public class Ps2ParametersManagerBrick : ParametersManagerBrick, IPs2ParametersManagerPort
    {
        public enum eConfId
        {
            RAM,
            eConf_ROM,
            eConf_E12,
            eConf_E21,
            eConf_RWPrivate
        }

        public eConfId ActiveConfiguration { get; private set; } = eConfId.RAM;

        public override string FilesConfiguration => ActiveConfiguration.ToString();

        public void SetActiveConfiguration(eConfId configuration)
        {
            ActiveConfiguration = configuration;
            Trace.WriteLine($"{Name} active configuration {configuration}");
        }

        public void DisableConsistency() => Trace.WriteLine($"{Name} consistency off");

        public void EnableConsistency() => Trace.WriteLine($"{Name} consistency on");

        public void UpdateParameters() => Trace.WriteLine($"{Name} parameters updated");
    }
}
