/*
 * A packet that carries a step's data path, sent under the key propVal, and an import flag.
 * LoadStep wraps LoadStepData under the data key of a PacketBase message.
 */
using AddinNETFramework;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace InteractiveTutorial.DataContracts
{

	[DataContract]
	public class LoadStep : PacketBase
	{
		[DataMember(Name = "data")]
		[JsonPropertyName("data")]
		public LoadStepData Data { get; set; }
	}

	[DataContract]
	public class LoadStepData
	{
		[DataMember(Name = "propVal")]
		[JsonPropertyName("propVal")]
		public string DataPath { get; set; }

		[DataMember(Name = "isImport")]
		[JsonPropertyName("isImport")]
		public bool IsImport { get; set; }
	}
}
