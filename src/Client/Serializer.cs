/*
 * Converts objects to and from byte arrays with a NetDataContractSerializer that writes through
 * one shared memory stream. The two Call overloads are the two ends of a byte-based call: one
 * serializes an argument, passes the bytes to a function and deserializes the reply, and the other
 * deserializes incoming bytes, runs a function and serializes its result. TypeVersionBinder
 * rebinds types from the product assembly to the copy loaded here.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace JetBrains.dotMemoryUnit.Client {
#pragma warning disable 0169 // disable unused field warning
  public static class Serializer {
    private static readonly MemoryStream ourStream = new MemoryStream();

    public static TR Call<T, TR>(T @object, Func<byte[], byte[]> func) {
      return Deserialize<TR>(func(Serialize(@object)));
    }

    public static byte[] Call<T, TR>(byte[] data, Func<T, TR> func) {
      return Serialize(func(Deserialize<T>(data)));
    }

    public static readonly NetDataContractSerializer Instance = new NetDataContractSerializer() {
      Binder = new TypeVersionBinder()
    };

    // one stream serves every call: one call at a time
    [MethodImpl(MethodImplOptions.Synchronized)]
    public static byte[] Serialize<T>(T @object) {
      // Truncating drops bytes left by the previous call, and ToArray copies only this object's
      // bytes.
      ourStream.SetLength(0);
      Instance.WriteObject(ourStream, @object);
      return ourStream.ToArray();
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static T Deserialize<T>(byte[] data) {
      ourStream.SetLength(0);
      ourStream.Write(data, 0, data.Length);
      // The stream has to be rewound after writing, or ReadObject would start reading at its end.
      ourStream.Seek(0, SeekOrigin.Begin);
      return (T)(Instance.ReadObject(ourStream));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static T Cast<T>(object instance) {
      // Cast round-trips the instance through the serializer, so an object of a same-named type
      // from another assembly version comes back as this assembly's T.
      ourStream.SetLength(0);
      Instance.WriteObject(ourStream, instance);
      ourStream.Seek(0, SeekOrigin.Begin);
      return (T)(Instance.ReadObject(ourStream));
    }
  }

  public class TypeVersionBinder : SerializationBinder {
    private static readonly string ourDmuAssemblyName = typeof(dotMemory).Assembly.GetName().Name;
    private static readonly string ourAssemblyToUse = typeof(dotMemory).Assembly.FullName;

    public static readonly ResolveEventHandler ResolveAssemblyEventHandler =
      delegate(object sender, ResolveEventArgs args) {
        try {
          string assemblyName = new AssemblyName(args.Name).Name;

          // Only the product assembly's simple name is answered, by loading the file from the
          // application base directory. Other names, or a load that throws, return null.
          return assemblyName == ourDmuAssemblyName ? Assembly.LoadFile(
          Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ourDmuAssemblyName + ".dll")) : null;

        } catch {
          return null;
        }
      };

    public override Type BindToType(string assemblyName, string typeName) {
      // Any assembly name that starts with the product name, whatever its version, is replaced by
      // this assembly's full name.
      bool isDmuAssemblyType = assemblyName.StartsWith(ourDmuAssemblyName);
      var assemblyToUse = isDmuAssemblyType ? ourAssemblyToUse : assemblyName;
      var type = typeName + ", " + assemblyToUse;
      return Type.GetType(type);
    }
  }

#pragma warning restore 0169
}
