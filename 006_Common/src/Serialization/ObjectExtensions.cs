using System.Text;
using Newtonsoft.Json;

namespace Common.Serialization
{
	public static class ObjectExtensions
	{

    public static byte[] AsBytes<T>( this T instance )
		{
			byte[] result;
			var json = JsonConvert.SerializeObject(instance, Formatting.None, new JsonSerializerSettings
			{ ReferenceLoopHandling = ReferenceLoopHandling.Ignore, TypeNameHandling = TypeNameHandling.All, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple } );
			result = Encoding.Default.GetBytes( json );
			return result;
		}

    public static T Deserialize<T>( this byte[] bytes )
    {
      var json = Encoding.Default.GetString(bytes);
      return (T)JsonConvert.DeserializeObject(json, typeof(T), new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, TypeNameHandling = TypeNameHandling.All, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple });
    }
  }
}
