/*
 * Lets Json.NET write an IPAddress as its string form and read it back with IPAddress.Parse, which
 * throws on a malformed address.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace SOLSALOR.Etc
{
	class IPAddressConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(IPAddress);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(value.ToString());
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return IPAddress.Parse((string)reader.Value);
		}
	}
}
