// Stand-in for the dotMemory profiler: a snapshot of the objects that the static fields of one
// assembly reach, taken with reflection from the process's own objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using JetBrains.dotMemoryUnit.Properties;

namespace JetBrains.dotMemoryUnit.Client {
  internal class ObjectRecord {
    public readonly long Id;
    public readonly Type Type;
    public readonly long Size;
    public readonly Generation Generation;
    public readonly HashSet<long> Referrers = new HashSet<long>();
    public bool HeldByStatic;

    public ObjectRecord(long id, Type type, long size, Generation generation) {
      Id = id;
      Type = type;
      Size = size;
      Generation = generation;
    }
  }

  internal class HeapSnapshot {
    private const long LargeObjectSize = 85000;
    private const BindingFlags AllFields = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    private static readonly ConditionalWeakTable<object, object> ourIds = new ConditionalWeakTable<object, object>();
    private static long ourNextId;
    private static readonly Dictionary<Type, FieldInfo[]> ourFields = new Dictionary<Type, FieldInfo[]>();
    private static readonly Dictionary<Type, long> ourValueSizes = new Dictionary<Type, long>();

    public readonly Dictionary<long, ObjectRecord> Objects = new Dictionary<long, ObjectRecord>();
    private readonly Queue<KeyValuePair<object, ObjectRecord>> myPending = new Queue<KeyValuePair<object, ObjectRecord>>();

    /// <summary>
    /// Unlike dotMemory, which records every object on the managed heap, this walk starts only from
    /// the static fields of one assembly, so objects held only by locals, thread stacks or GC
    /// handles are left out of every snapshot.
    /// </summary>
    public static HeapSnapshot Take(Assembly assembly) {
      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();

      var snapshot = new HeapSnapshot();
      foreach (var type in LoadableTypes(assembly).Where(type => !type.ContainsGenericParameters)) {
        foreach (var field in type.GetFields(AllFields | BindingFlags.Static).Where(field => !field.IsLiteral && !field.FieldType.IsPointer)) {
          object value;
          try {
            value = field.GetValue(null);
          } catch (TypeInitializationException) {
            continue;
          }
          snapshot.Visit(value, field.FieldType.IsValueType, null);
        }
      }
      while (snapshot.myPending.Count > 0) {
        var next = snapshot.myPending.Dequeue();
        snapshot.WalkInto(next.Key, next.Value);
      }
      return snapshot;
    }

    private static IEnumerable<Type> LoadableTypes(Assembly assembly) {
      if (assembly == null) return new Type[0];
      try {
        return assembly.GetTypes();
      } catch (ReflectionTypeLoadException exception) {
        return exception.Types.Where(type => type != null);
      }
    }

    // A value stored inline (a struct) hands its references on to the object that holds it.
    private void Visit(object value, bool inline, ObjectRecord referrer) {
      if (value == null) return;
      if (!inline) {
        Reach(value, referrer);
        return;
      }
      var type = value.GetType();
      if (type.IsPrimitive || type.IsEnum) return;
      foreach (var field in FieldsOf(type))
        Visit(field.GetValue(value), field.FieldType.IsValueType, referrer);
    }

    private void Reach(object value, ObjectRecord referrer) {
      var id = (long)ourIds.GetValue(value, _ => ourNextId++);
      ObjectRecord record;
      if (!Objects.TryGetValue(id, out record)) {
        var size = SizeOf(value);
        record = new ObjectRecord(id, value.GetType(), size, GenerationOf(value, size));
        Objects.Add(id, record);
        myPending.Enqueue(new KeyValuePair<object, ObjectRecord>(value, record));
      }
      if (referrer == null)
        record.HeldByStatic = true;
      else if (referrer != record)
        record.Referrers.Add(referrer.Id);
    }

    private void WalkInto(object value, ObjectRecord record) {
      if (value is MemberInfo || value is Assembly || value is Module || value is string) return;
      // a proxy to another domain: its fields are read by remoting, not from this heap
      if (RemotingServices.IsTransparentProxy(value)) return;

      var handler = value as Delegate;
      if (handler != null) {
        foreach (var part in handler.GetInvocationList())
          Visit(part.Target, false, record);
        return;
      }

      var array = value as Array;
      if (array != null) {
        var elementType = array.GetType().GetElementType();
        if (elementType.IsPrimitive || elementType.IsPointer) return;
        foreach (var item in array)
          Visit(item, elementType.IsValueType, record);
        return;
      }

      foreach (var field in FieldsOf(value.GetType()))
        Visit(field.GetValue(value), field.FieldType.IsValueType, record);
    }

    private static FieldInfo[] FieldsOf(Type type) {
      FieldInfo[] fields;
      if (!ourFields.TryGetValue(type, out fields)) {
        var list = new List<FieldInfo>();
        for (var current = type; current != null; current = current.BaseType)
          list.AddRange(current.GetFields(AllFields | BindingFlags.Instance).Where(field => !field.FieldType.IsPointer));
        ourFields[type] = fields = list.ToArray();
      }
      return fields;
    }

    // A plain estimate: a two-word header plus the fields, the elements or the characters.
    private static long SizeOf(object value) {
      long header = 2 * IntPtr.Size;
      var text = value as string;
      if (text != null) return header + 2L * text.Length;
      var array = value as Array;
      if (array != null) return header + array.LongLength * ValueSize(array.GetType().GetElementType());
      return header + FieldsOf(value.GetType()).Sum(field => ValueSize(field.FieldType));
    }

    private static long ValueSize(Type type) {
      if (!type.IsValueType) return IntPtr.Size;
      long size;
      if (!ourValueSizes.TryGetValue(type, out size)) {
        var plain = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
        ourValueSizes[type] = size = plain.IsPrimitive
          ? Buffer.ByteLength(Array.CreateInstance(plain, 1))
          : FieldsOf(plain).Sum(field => ValueSize(field.FieldType));
      }
      return size;
    }

    private static Generation GenerationOf(object value, long size) {
      if (size >= LargeObjectSize) return Generation.LOH;
      return GC.GetGeneration(value) >= GC.MaxGeneration ? Generation.Gen2 : Generation.Gen1;
    }
  }
}
