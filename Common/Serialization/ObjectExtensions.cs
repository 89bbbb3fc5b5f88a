using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Common.Serialization
{
	public static class ObjectExtensions
	{

    public static byte[] AsBytes<T>( this T instance )
		{
			var json = JsonConvert.SerializeObject(instance, Formatting.None, new JsonSerializerSettings
			{ ReferenceLoopHandling = ReferenceLoopHandling.Ignore, TypeNameHandling = TypeNameHandling.All, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple } );
			return Encoding.Default.GetBytes( json );
		}

    public static T Deserialize<T>( this byte[] bytes )
    {
      var json = Encoding.Default.GetString(bytes);
      // The type names that AsBytes writes are read back, but only those that KnownTypesBinder finds in T.
      return (T)JsonConvert.DeserializeObject(json, typeof(T), new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, TypeNameHandling = TypeNameHandling.All, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple, SerializationBinder = new KnownTypesBinder(typeof(T)) });
    }

    /// <summary>
    /// Binds a type name only to a known type: T, its generic arguments and the types of its public
    /// properties and fields, or a type (with known generic arguments) assignable to one of them other
    /// than object. A type once bound is known too, with its members. Any other name throws.
    /// </summary>
    private sealed class KnownTypesBinder : DefaultSerializationBinder
    {
      private readonly HashSet<Type> _known = new HashSet<Type>();

      public KnownTypesBinder( Type root ) => Add( root );

      private void Add( Type type )
      {
        if (type == null || !_known.Add(type)) return;
        foreach (var argument in type.IsArray ? new[] { type.GetElementType() } : type.GetGenericArguments()) Add(argument);
        if (type.Assembly == typeof(object).Assembly) return;
        foreach (var property in type.GetProperties()) Add(property.PropertyType);
        foreach (var field in type.GetFields()) Add(field.FieldType);
      }

      private bool IsKnown( Type type ) => _known.Contains(type)
        || (type.IsArray ? IsKnown(type.GetElementType()) : type.GetGenericArguments().All(IsKnown)) && _known.Any(known => known != typeof(object) && known.IsAssignableFrom(type));

      public override Type BindToType( string assemblyName, string typeName )
      {
        var type = base.BindToType(assemblyName, typeName);
        if (!IsKnown(type)) throw new JsonSerializationException($"Type '{typeName}, {assemblyName}' is not a known type of this payload.");
        Add(type);
        return type;
      }
    }
  }
}
