/*
 * Data-contract models of server answers: a theme's layout style with named groups of home-screen
 * plugin buttons, and the terminal's groups and hospital name. ServerInfo has no contract
 * attributes and just pairs a name with a URL.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace PanaceaLib.ServerResponses
{
    [DataContract]
    public class Theme
    {
        [DataMember(Name = "layoutStyle")]
        public string LayoutStyle { get; set; }

        [DataMember(Name = "groups")]
        public List<ThemeGroup> Groups { get; set; } = new List<ThemeGroup>();
    }

    [DataContract]
    public class ThemeGroup
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "appearancePlugins")]
        public List<AppearancePlugin> AppearancePlugins { get; set; } = new List<AppearancePlugin>();
    }

    /// <summary>
    ///     A plugin's button on the home screen.
    /// </summary>
    [DataContract]
    public class AppearancePlugin : PropertyChangedBase
    {
        /// <summary>
        /// Visibility carries no DataMember, so it is not read from the server answer; each set
        /// raises PropertyChanged for Visibility, even when the value is unchanged.
        /// </summary>
        private Visibility _visibility = Visibility.Visible;

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "showAlways")]
        public bool ShowAlways { get; set; }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }
    }

    [DataContract]
    public class TerminalInfo
    {
        [DataMember(Name = "terminalGroups")]
        public List<string> TerminalGroups { get; set; }

        [DataMember(Name = "hospitalName")]
        public string HospitalName { get; set; }
    }

    public class ServerInfo
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
