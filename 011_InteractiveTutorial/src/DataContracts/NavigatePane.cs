/*
 * A packet asking a pane to navigate. NavigatePaneData holds a source and a destination URL under
 * the keys source and dest, and NavigatePane carries it under data.
 */
using AddinNETFramework;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace InteractiveTutorial.DataContracts
{

	[DataContract]
	public class NavigatePaneData
	{
		[DataMember(Name = "source")]
		[JsonPropertyName("source")]
		public string Source { get; set; }

		[DataMember(Name = "dest")]
		[JsonPropertyName("dest")]
		public string DestUrl { get; set; }
	}

	[DataContract]
	public class NavigatePane : PacketBase
	{
		[DataMember(Name = "data")]
		[JsonPropertyName("data")]
		public NavigatePaneData Data { get; set; }
	}
}
