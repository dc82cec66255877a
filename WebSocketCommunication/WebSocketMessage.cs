using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebSocketCommunication
{
    /// <summary>
    /// One websocket message: a verb and its payload, sent and received as
    /// <c>{"verb": "...", "object": ...}</c>.
    /// </summary>
    public class WebSocketMessage
    {
        [JsonProperty("verb")]
        public string Verb { get; set; }

        [JsonProperty("object")]
        public JToken Object { get; set; }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(WebSocketMessage message)
        {
            Message = message;
        }

        public WebSocketMessage Message { get; private set; }
    }
}
