using System.Runtime.Serialization;

namespace PanaceaLib.Components
{
    /// <summary>
    ///     A message between the playing terminal and its remote control on the paired terminal.
    /// </summary>
    [DataContract]
    public class MediaPlayerMessage
    {
        [DataMember(Name = "action")]
        public string Action { get; set; }

        [DataMember(Name = "position")]
        public float Position { get; set; }

        [DataMember(Name = "duration")]
        public float Duration { get; set; }

        [DataMember(Name = "volume")]
        public float Volume { get; set; }
    }
}
