using System.Runtime.Serialization;

namespace PanaceaLib
{
    /// <summary>
    ///     The hospital server's answer: success, the result and the error message.
    /// </summary>
    [DataContract]
    public class ServerResponse<T>
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        [DataMember(Name = "result")]
        public T Result { get; set; }

        [DataMember(Name = "error")]
        public string Error { get; set; }
    }
}
