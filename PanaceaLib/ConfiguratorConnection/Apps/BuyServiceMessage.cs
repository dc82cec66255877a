using System.Runtime.Serialization;

namespace PanaceaLib.ConfiguratorConnection.Apps
{
    /// <summary>
    ///     The services_changed message sent when a purchase ends; Data is null when it was cancelled.
    /// </summary>
    [DataContract]
    public class BuyServiceMessage
    {
        [DataMember(Name = "data")]
        public object Data { get; set; }
    }
}
