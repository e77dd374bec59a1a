// Stand-in for the Unity engine's serialization rules and Instantiate's cloning.
// A field is serialized when it is an instance field, not readonly, not [NonSerialized], and public or [SerializeField];
// in the engine stand-in's own types every instance field not marked [NonSerialized] counts. A serialized field holds
// a primitive, enum, string, an engine value type, an Object reference, a [Serializable] class or struct, or a 1-D
// array or List<T> of those. A null serializable class, array or list is created empty, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	internal static class Serializer
	{
		const int MaxDepth = 10;

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly engine = typeof(Object).Assembly;

		/// <summary>Creates an object as the engine does: its constructor and field initializers run, then empty serialized fields are filled.</summary>
		internal static object CreateObject(Type type)
		{
			object o = Construct(type);
			FillEmpty(o, 0);
			return o;
		}

		/// <summary>Runs the type's parameterless constructor, or makes it uninitialized where it has none.</summary>
		static object Construct(Type type)
		{
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				return FormatterServices.GetUninitializedObject(type);
			}
		}

		internal static FieldInfo[] SerializedFields(Type type)
		{
			if (!fieldCache.TryGetValue(type, out FieldInfo[] fields))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (IsSerialized(f))
						{
							list.Add(f);
						}
					}
				}
				fields = list.ToArray();
				fieldCache[type] = fields;
			}
			return fields;
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
			{
				return false;
			}
			bool engineType = f.DeclaringType.Assembly == engine;
			if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
			{
				return false;
			}
			return IsSerializableType(f.FieldType, engineType);
		}

		internal static bool IsSerializableType(Type t, bool engineType = false)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), engineType);
			}
			if (IsList(t))
			{
				return IsSerializableType(t.GetGenericArguments()[0], engineType);
			}
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract)
			{
				return false;
			}
			return t.IsSerializable || t.Assembly == engine && engineType;
		}

		static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		static bool IsSerializableClass(Type t)
		{
			return !t.IsValueType && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && (t.IsArray || IsList(t) || t.IsSerializable) && IsSerializableType(t);
		}

		/// <summary>Creates empty the null serializable classes, arrays and lists in the object's serialized fields.</summary>
		internal static void FillEmpty(object o, int depth)
		{
			if (o == null || depth > MaxDepth)
			{
				return;
			}
			foreach (FieldInfo f in SerializedFields(o.GetType()))
			{
				object v = f.GetValue(o);
				if (v == null && IsSerializableClass(f.FieldType))
				{
					v = CreateEmpty(f.FieldType, depth);
					f.SetValue(o, v);
				}
				else if (v != null && !f.FieldType.IsValueType && !(v is Object) && !(v is string) && !(v is IList) && v.GetType().Assembly != engine)
				{
					FillEmpty(v, depth + 1);
				}
			}
		}

		internal static object CreateEmpty(Type t, int depth)
		{
			if (t.IsArray)
			{
				return Array.CreateInstance(t.GetElementType(), 0);
			}
			if (IsList(t))
			{
				return Activator.CreateInstance(t);
			}
			object o = Construct(t);
			FillEmpty(o, depth + 1);
			return o;
		}

		/// <summary>Copies a serialized value: Object references through the remap, classes, arrays and lists anew.</summary>
		internal static object Copy(object value, Type type, IDictionary<Object, Object> remap, int depth)
		{
			if (value == null)
			{
				return IsSerializableClass(type) && depth < MaxDepth ? CreateEmpty(type, depth) : null;
			}
			if (value is Object obj)
			{
				return remap != null && remap.TryGetValue(obj, out Object mapped) ? mapped : value;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || depth >= MaxDepth)
			{
				return value;
			}
			if (value is Array array)
			{
				Type element = t.GetElementType();
				Array copy = Array.CreateInstance(element, array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(Copy(array.GetValue(i), element, remap, depth + 1), i);
				}
				return copy;
			}
			if (IsList(t))
			{
				Type element = t.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
				{
					copy.Add(Copy(item, element, remap, depth + 1));
				}
				return copy;
			}
			if (!IsSerializableType(t, true))
			{
				return value;
			}
			object result = t.IsValueType ? value : Construct(t);
			CopyFields(value, result, remap, depth + 1);
			return result;
		}

		internal static void CopyFields(object from, object to, IDictionary<Object, Object> remap, int depth)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
			{
				f.SetValue(to, Copy(f.GetValue(from), f.FieldType, remap, depth));
			}
		}
	}

	/// <summary>Instantiate: clones a GameObject hierarchy with its components, or a component's object, or an asset.</summary>
	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceObject == null)
			{
				Object copy = (Object)Serializer.CreateObject(original.GetType());
				Serializer.CopyFields(original, copy, null, 0);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject so)
				{
					so.Enable();
				}
				return copy;
			}
			Dictionary<Object, Object> remap = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(sourceObject, remap);
			foreach (KeyValuePair<Object, Object> pair in remap.ToArray())
			{
				if (pair.Key is Component c)
				{
					Serializer.CopyFields(c, pair.Value, remap, 0);
				}
			}
			clone.name = sourceObject.name + "(Clone)";
			Transform t = clone.transform;
			if (position.HasValue)
			{
				t.SetParent(parent, false);
				t.position = position.Value;
				t.rotation = rotation.Value;
			}
			else if (parent != null)
			{
				if (worldPositionStays)
				{
					Transform st = sourceObject.transform;
					t.SetParent(parent, false);
					t.rotation = st.rotation;
					t.position = st.position;
				}
				else
				{
					t.SetParent(parent, false);
				}
			}
			foreach (GameObject go in remap.Values.OfType<GameObject>())
			{
				go.isAsset = false;
			}
			clone.RefreshActiveState();
			return remap[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> remap)
		{
			GameObject go = new GameObject(source.name, false);
			go.isAsset = true;
			go.tag = source.tag;
			go.layer = source.layer;
			if (!source.activeSelf)
			{
				go.SetActive(false);
			}
			remap[source] = go;
			foreach (Component c in source.components)
			{
				Component copy = (Component)Serializer.CreateObject(c.GetType());
				copy.attachedGameObject = go;
				go.components.Add(copy);
				remap[c] = copy;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childCopy = CloneTree(child.gameObject, remap);
				childCopy.transform.parentTransform = go.transform;
				go.transform.children.Add(childCopy.transform);
			}
			return go;
		}
	}
}
