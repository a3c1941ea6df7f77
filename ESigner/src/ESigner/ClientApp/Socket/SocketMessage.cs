/*
 * Describes the JSON envelope sent both ways over the local WebSocket. Requests carry Type,
 * RequestId and optionally Pin, TerminalIndex or Data. Replies reuse it with Success, Message and
 * the echoed RequestId.
 */
using System;
using System.Net.WebSockets;
using System.Text.Json.Serialization;

namespace ESigner.ClientApp.Socket
{
    public class SocketMessage
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonPropertyName("data")]
        public object Data { get; set; }

        [JsonPropertyName("requestId")]
        public string RequestId { get; set; }

        [JsonPropertyName("pin")]
        public string Pin { get; set; }

        [JsonPropertyName("terminalIndex")]
        public int? TerminalIndex { get; set; }

        /// <summary>
        /// System.Text.Json uses this parameterless constructor to create instances when it
        /// deserializes requests.
        /// </summary>
        public SocketMessage() { }

        public SocketMessage(string type, bool success, string message)
        {
            Type = type;
            Success = success;
            Message = message;
        }
    }
}
