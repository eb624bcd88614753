/*
 * Port settings mapped to JSON: the HTTP port, the socket port and the server root path. All three
 * are kept as strings under the keys http, socket and serverRootPath.
 */
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;


namespace InteractiveTutorial.DataContracts
{
    [DataContract]
    public class LwsPortsConfig
    {
        [DataMember(Name = "http")]
        [JsonPropertyName("http")]
        public string HttpPort { get; set; }

        [DataMember(Name = "socket")]
        [JsonPropertyName("socket")]
        public string SocketPort { get; set; }

        [DataMember(Name = "serverRootPath")]
        [JsonPropertyName("serverRootPath")]
        public string ServerPath { get; set; }
    }
}
