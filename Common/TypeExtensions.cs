/*
 * Gathers reflection helpers for type relationships, attribute checks and discovery. IsA,
 * IsAssignableToGenericType and IsSubclassOfRawGeneric each handle open generic definitions
 * differently. IsA searches every type in GetParentTypes, IsAssignableToGenericType checks
 * interfaces and then the base-class chain, and IsSubclassOfRawGeneric checks only base classes.
 * FindDerivedTypes and GetExtensionMethods scan whole assemblies, so they cost more as more types
 * are loaded.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Common.Collections;

namespace Common
{
  public static class TypeExtensions
  {
    public static bool IsA<T>(this System.Type type)
    {
      return type.IsA(typeof(T));
    }

    public static IList<System.Type> FindDerivedTypes( this System.Type type, Assembly assembly )
    {
      IList<System.Type> types = new List<System.Type>();

      // IsAssignableFrom is true for the type itself, for interfaces and for abstract types, so
      // all of these are included in the result.
      foreach ( System.Type itype in assembly.GetTypes() )
      {
        if ( type.IsAssignableFrom( itype ) )
        {
          types.Add( itype );
        }
      }

      return types;
    }

    public static T GetDefaultValueForType<T>()
    {
      return default(T);
    }

    public static object GetDefaultValueOrNull( this System.Type type )
    {
      // The generic method is bound by reflection so default(T) can be produced for a Type known
      // only at run time. Value types give a boxed zero value, and reference types give null.
      var method = typeof( TypeExtensions ).GetTypeInfo().GetMethod( "GetDefaultValueForType" );
      var generic = method.MakeGenericMethod( type );
      return generic.Invoke( null, new object[ 0 ] );
    }

    public static bool SameAssemblyAs<T>( this System.Type type )
    {
      // Comparing full names checks the assembly name, version, culture and public key token, not
      // only the simple name.
      return type.GetTypeInfo().Assembly.FullName == typeof( T ).GetTypeInfo().Assembly.FullName;
    }

    public static bool SameAssemblyAs( this System.Type type1, System.Type type2 )
    {
      return type1.GetTypeInfo().Assembly.FullName == type2.GetTypeInfo().Assembly.FullName;
    }

    /// <summary>
    /// Tests against an open definition such as IEnumerable&lt;&gt;. For example, List&lt;int&gt;
    /// matches through the interfaces it implements.
    /// </summary>
    public static bool IsAssignableToGenericType( this System.Type givenType, System.Type genericType )
    {
      return givenType.GetTypeInfo().IsAssignableToGenericType( genericType );
    }

    public static bool IsAssignableToGenericType( this TypeInfo givenType, System.Type genericType )
    {
      // GetInterfaces already includes the interfaces of base types. The walk up the base chain
      // below is still needed to match generic base classes.
      var interfaceTypes = givenType.GetInterfaces();

      foreach ( var it in interfaceTypes )
      {
        var itTypeInfo = it.GetTypeInfo();
        if ( itTypeInfo.IsGenericType && itTypeInfo.GetGenericTypeDefinition() == genericType )
          return true;
      }

      if ( givenType.IsGenericType && givenType.GetGenericTypeDefinition() == genericType )
        return true;

      System.Type baseType = givenType.BaseType;
      if ( baseType == null )
        return false;

      return IsAssignableToGenericType( baseType.GetTypeInfo(), genericType );
    }

    /// <summary>
    /// When no assemblies are passed, only the assembly that declares the extended type is
    /// searched.
    /// </summary>
    static IEnumerable<MethodInfo> GetExtensionMethodsInternal( this System.Type extendedType, params Assembly[] assemblies )
    {
      if ( assemblies.NullOrEmpty() )
        assemblies = new Assembly[] { extendedType.GetTypeInfo().Assembly };

      // Static classes are sealed in metadata, so this filter keeps the classes that can declare
      // extension methods.
      var query = from type in assemblies.SelectMany( x => x.GetTypes().Select( y => y.GetTypeInfo() ) )
                  where type.IsSealed && !type.IsGenericType && !type.IsNested
                  from method in type.GetMethods( BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic )
                  select new { type, method };

      // The first parameter must equal the extended type exactly. Extensions declared on a base
      // class or as generic methods are not matched.
      return query.Where( a => a.method.IsDefined( typeof( ExtensionAttribute ), false ) )
               .Where( a => a.method.GetParameters()[0].ParameterType == extendedType )
                .Select( a => a.method );
    }

    /// <summary>
    /// Searches the type and each interface it implements, but not its base classes.
    /// </summary>
    public static IEnumerable<MethodInfo> GetExtensionMethods( this System.Type extendedType, params Assembly[] assemblies )
    {
      var result = new List<MethodInfo>();

      // get from type itself
      result.AddRange( extendedType.GetExtensionMethodsInternal( assemblies ) );

      // Get extensions from all interfaces
      result.AddRange( extendedType.GetTypeInfo().GetInterfaces().SelectMany( x => x.GetExtensionMethodsInternal( assemblies ) ) );

      return result;
    }

    public static MethodInfo GetExtensionMethod( this System.Type extendedType, string name, params Assembly[] assemblies )
    {
      // Returns the first method with that name in search order, or null if there is none, so
      // overloads are not told apart.
      return extendedType.GetExtensionMethods( assemblies ).FirstOrDefault( x => x.Name == name );
    }

    /// <summary>
    /// Walks from the type itself up its base classes, comparing generic definitions. For example,
    /// List&lt;int&gt; matches List&lt;&gt;. Interfaces are never checked.
    /// </summary>
    public static bool IsSubclassOfRawGeneric( this System.Type subclass, System.Type rawGeneric )
    {
      while ( subclass != null && subclass != typeof( object ) )
      {
        var cur = subclass.GetTypeInfo().IsGenericType ? subclass.GetGenericTypeDefinition() : subclass;
        if ( rawGeneric == cur )
        {
          return true;
        }
        subclass = subclass.GetTypeInfo().BaseType;
      }
      return false;
    }

    public static bool IsEnum( this System.Type type )
    {
      return type.IsEnum;
    }

    public static bool IsA( this System.Type type, System.Type baseType )
    {
      // will return true even if type is IList<Type> and baseType is IList<>
      if ( baseType.IsGenericTypeDefinition && type.GetParentTypes().Concat( new[] { type } ).Any( type1 => ( type1.IsGenericType || type1.IsGenericTypeDefinition ) && type1.GetGenericTypeDefinition() == baseType ) )
      {
        return true;
      }

      return baseType.IsAssignableFrom( type );
    }

    /// <summary>
    /// Recursively collects all interfaces and base classes, including object for classes.
    /// List.Contains keeps each type only once.
    /// </summary>
    public static IEnumerable<System.Type> GetParentTypes( this System.Type type )
    {
      IList<System.Type> parentTypes = new List<System.Type>();

      foreach ( System.Type interfaceType in type.GetInterfaces() )
      {
        // add all the implemented interfaces
        if ( !parentTypes.Contains( interfaceType ) )
        {
          parentTypes.Add( interfaceType );
        }

        // add all the inherited interface too
        foreach ( System.Type inheritedInterface in interfaceType.GetParentTypes() )
        {
          if ( !parentTypes.Contains( inheritedInterface ) )
          {
            parentTypes.Add( inheritedInterface );
          }
        }
      }

      if ( type.BaseType != null )
      {
        // if the base type is not already in the list add it
        if ( !parentTypes.Contains( type.BaseType ) )
        {
          parentTypes.Add( type.BaseType );
        }

        // add all the inherited interface too
        foreach ( System.Type inheritedParent in type.BaseType.GetParentTypes() )
        {
          if ( !parentTypes.Contains( inheritedParent ) )
          {
            parentTypes.Add( inheritedParent );
          }
        }
      }

      return parentTypes;
    }

    public static IEnumerable<System.Type> FindDerivedTypes( this System.Type type )
    {
      // skip system assemblies
      // this isn't a complete option if the assembly isn't already loaded or exists in the current context, but we'll accept that
      var domainAssemblies = System.AppDomain.CurrentDomain.GetAssemblies().Where( assembly => !AssemblyExtensions.IsSystem( assembly ) );
      var derivedTypes = new List<System.Type>();

      foreach ( Assembly domainAssembly in domainAssemblies )
      {
        // The result includes types from every non-system assembly that is already loaded. Each
        // assembly is scanned with the overload above.
        derivedTypes.AddRange( type.FindDerivedTypes( domainAssembly ) );
      }

      return derivedTypes.ToArray();
    }

    public static bool ContainsAttribute<T>( this System.Type type, bool inheritance ) where T : System.Attribute
    {
      return type.ContainsAttribute<T>( inheritance, false );
    }

    public static bool ContainsAttribute<T>( this System.Type type, bool typeInheritance, bool attributeInheritance ) where T : System.Attribute
    {
      // typeInheritance sets whether attributes on base classes are also searched.
      var result = type.GetCustomAttributes( typeof( T ), typeInheritance ).Length > 0;
      if ( !result && attributeInheritance )
      {
        result = type.GetCustomAttributes( typeof( T ), typeInheritance ).Any( attrib => attrib.GetType().IsA<T>() );
      }

      return result;
    }
  }
}
