// Stand-in for the Unity engine: the field copy that Instantiate does, as the engine's serializer would.
// - Scripts: the serialized fields (public or [SerializeField], not static/readonly/[NonSerialized],
//   of a serializable type) are copied; arrays, lists and [Serializable] classes are copied deeply;
//   references to objects inside the cloned hierarchy point to their clones. Other fields keep the
//   values the constructor gives them.
// - The stand-in's own components and assets (renderers, audio sources, materials...): every field
//   is copied (arrays and lists as new ones).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class ObjectCopier
	{
		const BindingFlags cFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		/// <summary>
		/// The engine's serializer stops nesting serializable classes at a depth of 10. This copy
		/// stops at 7, and values deeper than that come out null.
		/// </summary>
		const int cMaxDepth = 7;

		public static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			Behaviour sb = src as Behaviour;
			if (sb != null) ((Behaviour)dst).mEnabled = sb.mEnabled;
			dst.hideFlags = src.hideFlags;
			bool engineType = src.GetType().Assembly == typeof(Object).Assembly;
			for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(cFields))
				{
					if (f.IsLiteral) continue;
					if (engineType) f.SetValue(dst, CopyShallow(f.GetValue(src), map));
					else if (IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, 0));
				}
			}
		}

		public static void CopyAllFields(Object src, Object dst)
		{
			for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(cFields))
					if (!f.IsLiteral) f.SetValue(dst, t == typeof(Object) ? f.GetValue(src) : CopyShallow(f.GetValue(src), null));
		}

		static object Remap(Object o, Dictionary<Object, Object> map)
		{
			Object n;
			if (map != null && (object)o != null && map.TryGetValue(o, out n)) return n;
			return o;
		}

		static object CopyShallow(object value, Dictionary<Object, Object> map)
		{
			if (value == null) return null;
			Object o = value as Object;
			if ((object)o != null) return Remap(o, map);
			Array arr = value as Array;
			if (arr != null)
			{
				Array copy = (Array)arr.Clone();
				for (int i = 0; i < copy.Length && arr.Rank == 1; i++)
				{
					Object e = copy.GetValue(i) as Object;
					if ((object)e != null) copy.SetValue(Remap(e, map), i);
				}
				return copy;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object e in (IList)value) copy.Add(e is Object ? Remap((Object)e, map) : e);
				return copy;
			}
			return value;
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return IsSerializableType(f.FieldType, 0);
		}

		static bool IsSerializableType(Type t, int depth)
		{
			if (depth > 2) return false;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
			// Here an array or list whose element type is itself an array or list (int[][],
			// List<int[]>) passes and is copied, while the engine's serializer skips such nested
			// containers. Three levels, such as int[][][], fail the depth check above.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
			if (t.IsGenericType)
				return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(t.GetGenericArguments()[0], depth + 1);
			if (t.Assembly == typeof(Object).Assembly && t.IsValueType) return true;
			return t.IsSerializable && !t.IsAbstract && t != typeof(object) && !(t.Namespace ?? "").StartsWith("System");
		}

		static object CopyValue(object value, Type fieldType, Dictionary<Object, Object> map, int depth)
		{
			if (value == null)
			{
				// The engine's serializer never leaves these null.
				if (fieldType == typeof(string) || typeof(Object).IsAssignableFrom(fieldType) || depth >= cMaxDepth) return null;
				if (fieldType.IsArray) return Array.CreateInstance(fieldType.GetElementType(), 0);
				if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(fieldType);
				if (fieldType.IsClass && fieldType.IsSerializable && !fieldType.IsAbstract && fieldType.GetConstructor(Type.EmptyTypes) != null)
					return Activator.CreateInstance(fieldType);
				return null;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string) return value;
			Object o = value as Object;
			if ((object)o != null) return Remap(o, map);
			if (depth >= cMaxDepth) return null;
			Array arr = value as Array;
			if (arr != null)
			{
				Type et = type.GetElementType();
				Array copy = Array.CreateInstance(et, arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), et, map, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = type.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object e in (IList)value) copy.Add(CopyValue(e, et, map, depth + 1));
				return copy;
			}
			if (type.IsValueType) return value;
			// The copy is built from the value's runtime type, not the field's declared type, so a
			// subclass held in a base-class field stays a subclass and keeps its own fields. The
			// engine rebuilds a plain serializable class as the declared type.
			object result = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: RuntimeHelpers.GetUninitializedObject(type);
			ISerializationCallbackReceiver before = value as ISerializationCallbackReceiver;
			if (before != null) before.OnBeforeSerialize();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(cFields))
					if (IsSerialized(f)) f.SetValue(result, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
			ISerializationCallbackReceiver after = result as ISerializationCallbackReceiver;
			if (after != null) after.OnAfterDeserialize();
			return result;
		}
	}
}
