using PanaceaLib.ServerResponses;

namespace PanaceaLib
{
    /// <summary>
    ///     What the developer page lists of a plugin.
    /// </summary>
    public class Plugin
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string RealVersion { get; set; }
        public bool IsInitialized { get; set; }
    }

    /// <summary>
    ///     A plugin loaded from the Plugins folder.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }

        /// <summary>
        ///     The plugin's button on the home screen.
        /// </summary>
        AppearancePlugin MainButton { get; set; }

        /// <summary>
        ///     Opens the plugin, as its home-screen button does.
        /// </summary>
        void Call();
    }
}
