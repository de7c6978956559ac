// Stand-in for Windows Media Center, the program that hosts the add-in, which cannot be had here:
// the add-in interfaces and the host object it is launched with.
using System.Collections;
using Microsoft.MediaCenter.Extensibility;

namespace Microsoft.MediaCenter.AddIn
{
    public interface IAddInModule
    {
        void Initialize(IDictionary appInfo, IDictionary entryPointInfo);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }

    /// <summary>
    /// What the host offers a launched add-in. CurrentExperience is what plays now, null before
    /// anything has played.
    /// </summary>
    public class AddInHost
    {
        public AddInHost()
        {
            AudioMixer = new AudioMixer();
            HostControl = new HostControl(this);
        }

        public AudioMixer AudioMixer { get; private set; }
        public HostControl HostControl { get; private set; }
        public MediaExperience CurrentExperience { get; internal set; }
    }
}
