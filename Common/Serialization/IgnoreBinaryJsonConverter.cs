/*
 * Makes Json.NET skip byte arrays and streams: they are written as nothing and always read back as
 * null, so binary payloads never appear in the serialized output.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Common.Serialization
{
  public class IgnoreBinaryJsonConverter : JsonConverter
  {
    public override bool CanConvert( Type objectType )
    {
      // Uses IsAssignableFrom, so a Stream subclass such as a file or memory stream also matches,
      // not only the exact types.
      return typeof( byte[] ).IsAssignableFrom( objectType ) ||
             typeof( Stream ).IsAssignableFrom( objectType );                   
    }

    public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
    {
      // do nothing
      return null;
    }

    public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
    {
      // do nothing
    }
  }
}
