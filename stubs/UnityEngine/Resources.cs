// Stand-in for the Unity engine's Resources: assets read from plain files under Resources.root.
//
// Resources.Load(path) reads Resources/<path>.<ext> (path segments match case-insensitively, as in Unity):
// - <path>.json, a ScriptableObject: its serialized fields as a JSON object, { "field": value, ... }, with
//   "$type": "Namespace.TypeName" when the type asked for is not the asset's own (an abstract base, or Load(path)).
//   Fields not given keep their defaults; a null serializable class, array or list is created empty, as Unity does.
// - <path>.json, a prefab: { "prefab": GO } where GO is { "name": ..., "active": true, "tag": ..., "layer": 0,
//   "components": [ { "type": "Namespace.TypeName", "fields": { ... } }, ... ], "children": [ GO, ... ] }.
//   Every GameObject has a Transform; listing "UnityEngine.Transform" or "UnityEngine.RectTransform" sets its fields
//   (m_LocalPosition, m_LocalRotation, m_LocalScale; m_AnchorMin, m_AnchorMax, m_SizeDelta, m_Pivot, m_AnchoredPosition).
//   The root is named after the file unless it gives a name. A Behaviour's "m_Enabled": false leaves it disabled, as the
//   editor's unticked box does: it is awoken with its GameObject but gets no OnEnable, Start or Update until enabled.
// - any other file (<path>.txt, .bytes, .csv, .xml, ..., or a .json that is neither of the above): a TextAsset of its
//   text or bytes.
// Field values: numbers, strings and booleans as such; enums by name ("A, B" for flags) or number; vectors, colours,
//   rects and [Serializable] classes as an object of their fields ({ "x": 1, "y": 2 }) or an array of them in order
//   ([1, 2]); arrays and lists as arrays. A reference to an Object is { "ref": "Child/Sub" } (a GameObject of the
//   same prefab by its path from the root, "" for the root), with "component": "TypeName" for one of its components
//   (the field's type when not named), or { "asset": "Path/To/Asset" } (another asset, loaded as the field's type).
// Persistent listeners: an event field (a Button's m_OnClick, a Toggle's onValueChanged, a Slider's, InputField's or
//   Dropdown's m_OnValueChanged, an InputField's m_OnEndEdit, or any UnityEvent field) is { "calls": [ CALL, ... ] },
//   CALL being { "target": { "ref": "Path", "component": "TypeName" }, "method": "MethodName" } to call the method with
//   the event's own arguments (none for onClick), or with "mode": "Void" (no argument) or a fixed argument:
//   "mode": "Int", "intArgument": 1 | "Float", "floatArgument" | "String", "stringArgument" | "Bool", "boolArgument" |
//   "Object", "objectArgument": { "ref": ... } or { "asset": ... }. They are called before the listeners added at run
//   time, and Instantiate points them at the clone's objects.
// Art and sound (Texture2D, Sprite, Material, Shader, AudioClip, Font, Mesh) is never read from a file: it is a blank
// placeholder named after the path (a 1x1 clear texture, a sprite of it, a 1 second silent clip, ...). Load(path)
// without a type finds a texture only where an image file is (<path>.png or .jpg, an empty file will do), else null, as
// for any path without a file. Assets are cached by path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static string rootFolder;
		static readonly Dictionary<string, List<Object>> cache = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		/// <summary>The Resources folder; by default the first folder named Resources found walking up from the program's folder.</summary>
		public static string root
		{
			get
			{
				if (rootFolder == null)
				{
					for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
					{
						string candidate = Path.Combine(d.FullName, "Resources");
						if (Directory.Exists(candidate))
						{
							rootFolder = candidate;
							break;
						}
					}
				}
				return rootFolder;
			}
			set
			{
				rootFolder = value;
				ClearCache();
			}
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		/// <summary>The asset at the path as that type, or null when there is none.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			path = path.Replace('\\', '/').Trim('/');
			if (!cache.TryGetValue(path, out List<Object> loaded))
			{
				loaded = new List<Object>();
				cache[path] = loaded;
			}
			loaded.RemoveAll(o => !o);
			Object found = loaded.FirstOrDefault(o => systemTypeInstance.IsInstanceOfType(o));
			if (found == null && typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				GameObject prefab = Load(path, typeof(GameObject)) as GameObject;
				return prefab != null ? prefab.GetComponent(systemTypeInstance) : null;
			}
			if (found == null)
			{
				found = Read(path, systemTypeInstance, loaded);
			}
			return systemTypeInstance.IsInstanceOfType(found) ? found : null;
		}

		internal static void ClearCache()
		{
			cache.Clear();
		}

		/// <summary>Assets are kept while the game runs: there is nothing to unload.</summary>
		public static void UnloadUnusedAssets()
		{
		}

		static string FileOf(string path, Func<string, bool> extension)
		{
			string dir = root;
			if (dir == null)
			{
				return null;
			}
			string[] segments = path.Split('/');
			for (int i = 0; i < segments.Length - 1 && dir != null; i++)
			{
				string exact = Path.Combine(dir, segments[i]);
				dir = Directory.Exists(exact) ? exact : Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), segments[i], StringComparison.OrdinalIgnoreCase));
			}
			if (dir == null)
			{
				return null;
			}
			string last = segments[segments.Length - 1];
			return Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), last, StringComparison.OrdinalIgnoreCase) && extension(Path.GetExtension(f).ToLowerInvariant()))
				.OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
		}

		static Object Read(string path, Type type, List<Object> loaded)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (IsArt(type))
			{
				return Placeholder(path, name, type, loaded);
			}
			string json = type == typeof(TextAsset) ? null : FileOf(path, e => e == ".json");
			JObject data = null;
			if (json != null)
			{
				try
				{
					data = JToken.Parse(File.ReadAllText(json)) as JObject;
				}
				catch (Exception e)
				{
					throw new InvalidDataException(json + ": " + e.Message, e);
				}
			}
			if (data != null && data["prefab"] is JObject prefab)
			{
				return new AssetReader(json).ReadPrefab(prefab, name, loaded);
			}
			Type assetType = data != null && data["$type"] != null ? FindType((string)data["$type"]) : type;
			if (data != null && typeof(ScriptableObject).IsAssignableFrom(assetType) && !assetType.IsAbstract)
			{
				return new AssetReader(json).ReadScriptableObject(data, assetType, name, loaded);
			}
			string file = FileOf(path, e => true);
			if (file != null && type == typeof(Object) && (file.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)))
			{
				return Placeholder(path, name, typeof(Texture2D), loaded);
			}
			if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
			{
				TextAsset text = new TextAsset { name = name, data = File.ReadAllBytes(file) };
				loaded.Add(text);
				return text;
			}
			return null;
		}

		static bool IsArt(Type type)
		{
			return type != typeof(Object) && new[] { typeof(Texture2D), typeof(Sprite), typeof(Material), typeof(Shader), typeof(AudioClip), typeof(Font), typeof(Mesh) }
				.Any(t => type.IsAssignableFrom(t));
		}

		static Object Placeholder(string path, string name, Type type, List<Object> loaded)
		{
			Object o;
			if (type.IsAssignableFrom(typeof(Texture2D)))
			{
				o = new Texture2D(1, 1);
			}
			else if (type == typeof(Sprite))
			{
				Texture2D texture = Load<Texture2D>(path);
				o = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			}
			else if (type == typeof(Material))
			{
				o = new Material(Shader.Find("Standard")) { mainTexture = Load<Texture2D>(path) };
			}
			else if (type == typeof(Shader))
			{
				o = Shader.Find(name);
			}
			else if (type == typeof(AudioClip))
			{
				o = new AudioClip { length = 1f };
			}
			else
			{
				o = (Object)Activator.CreateInstance(type, true);
			}
			if (type != typeof(Shader))
			{
				o.name = name;
			}
			loaded.Add(o);
			return o;
		}

		/// <summary>A type by its full name (nested types with '.' or '+') or, failing that, its plain name, in any loaded assembly.</summary>
		internal static Type FindType(string typeName)
		{
			if (types.TryGetValue(typeName, out Type known))
			{
				return known;
			}
			Type[] all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
			{
				try
				{
					return a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					return e.Types.Where(t => t != null).ToArray();
				}
			}).ToArray();
			Type found = all.FirstOrDefault(t => t.FullName == typeName || t.FullName.Replace('+', '.') == typeName)
				?? all.FirstOrDefault(t => t.Name == typeName && typeof(Object).IsAssignableFrom(t));
			if (found == null)
			{
				throw new TypeLoadException("No type named " + typeName);
			}
			types[typeName] = found;
			return found;
		}

		/// <summary>Reads one asset file's objects and the values of their serialized fields.</summary>
		class AssetReader
		{
			readonly string file;
			GameObject prefabRoot;

			internal AssetReader(string file)
			{
				this.file = file;
			}

			internal ScriptableObject ReadScriptableObject(JObject data, Type type, string name, List<Object> loaded)
			{
				ScriptableObject so = (ScriptableObject)Serializer.CreateObject(type);
				so.name = name;
				loaded.Add(so);
				Fill(so, data);
				so.Enable();
				return so;
			}

			internal GameObject ReadPrefab(JObject data, string name, List<Object> loaded)
			{
				List<KeyValuePair<Component, JObject>> fields = new List<KeyValuePair<Component, JObject>>();
				prefabRoot = Build(data, null, fields);
				if (data["name"] == null)
				{
					prefabRoot.name = name;
				}
				loaded.Add(prefabRoot);
				foreach (KeyValuePair<Component, JObject> f in fields)
				{
					Fill(f.Key, f.Value);
				}
				return prefabRoot;
			}

			GameObject Build(JObject data, Transform parent, List<KeyValuePair<Component, JObject>> fields)
			{
				GameObject go = new GameObject((string)data["name"] ?? "GameObject", true);
				JObject[] components = (data["components"] as JArray ?? new JArray()).OfType<JObject>().ToArray();
				Type[] types = components.Select(c => FindType((string)c["type"])).ToArray();
				go.AttachTransform((Transform)Serializer.CreateObject(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform)));
				if (parent != null)
				{
					go.transform.parentTransform = parent;
					parent.children.Add(go.transform);
				}
				go.tag = (string)data["tag"] ?? go.tag;
				go.layer = (int?)data["layer"] ?? go.layer;
				if (data["active"] != null && !(bool)data["active"])
				{
					go.SetActive(false);
				}
				HashSet<Component> claimed = new HashSet<Component>();
				for (int i = 0; i < components.Length; i++)
				{
					Component c = typeof(Transform).IsAssignableFrom(types[i]) ? go.transform
						: go.components.FirstOrDefault(x => x.GetType() == types[i] && !claimed.Contains(x)) ?? go.AddComponent(types[i]);
					claimed.Add(c);
					if (components[i]["fields"] is JObject f)
					{
						fields.Add(new KeyValuePair<Component, JObject>(c, f));
					}
				}
				foreach (JObject child in (data["children"] as JArray ?? new JArray()).OfType<JObject>())
				{
					Build(child, go.transform, fields);
				}
				return go;
			}

			void Fill(object target, JObject data)
			{
				FieldInfo[] fields = Serializer.SerializedFields(target.GetType());
				foreach (JProperty p in data.Properties())
				{
					if (p.Name == "$type")
					{
						continue;
					}
					FieldInfo f = fields.FirstOrDefault(x => x.Name == p.Name);
					if (f == null)
					{
						Debug.LogWarning(file + ": " + target.GetType().Name + " has no serialized field " + p.Name);
						continue;
					}
					f.SetValue(target, Value(p.Value, f.FieldType, f.GetValue(target)));
				}
			}

			object Value(JToken token, Type type, object current)
			{
				if (token.Type == JTokenType.Null)
				{
					return Serializer.IsSerializableType(type) && !type.IsValueType && !typeof(Object).IsAssignableFrom(type) && type != typeof(string)
						? Serializer.CreateEmpty(type, 0) : type.IsValueType ? Activator.CreateInstance(type) : null;
				}
				if (typeof(Object).IsAssignableFrom(type))
				{
					return Reference((JObject)token, type);
				}
				if (type.IsEnum)
				{
					return token.Type == JTokenType.String ? Enum.Parse(type, (string)token) : Enum.ToObject(type, (long)token);
				}
				if (type.IsPrimitive || type == typeof(string))
				{
					return token.ToObject(type);
				}
				if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
					object[] items = ((JArray)token).Select(t => Value(t, element, element.IsValueType ? Activator.CreateInstance(element) : null)).ToArray();
					if (type.IsArray)
					{
						Array array = Array.CreateInstance(element, items.Length);
						Array.Copy(items, array, items.Length);
						return array;
					}
					IList list = (IList)Activator.CreateInstance(type);
					foreach (object item in items)
					{
						list.Add(item);
					}
					return list;
				}
				object value = current ?? Serializer.CreateEmpty(type, 0);
				if (token is JArray ordered)
				{
					FieldInfo[] fields = Serializer.SerializedFields(type);
					for (int i = 0; i < ordered.Count && i < fields.Length; i++)
					{
						fields[i].SetValue(value, Value(ordered[i], fields[i].FieldType, fields[i].GetValue(value)));
					}
				}
				else
				{
					Fill(value, (JObject)token);
				}
				return value;
			}

			Object Reference(JObject token, Type type)
			{
				if (token["asset"] != null)
				{
					return Load((string)token["asset"], type);
				}
				string refPath = (string)token["ref"];
				if (refPath == null || prefabRoot == null)
				{
					throw new InvalidDataException(file + ": a reference is { \"ref\": path } inside a prefab or { \"asset\": path }");
				}
				Transform t = prefabRoot.transform;
				foreach (string segment in refPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
				{
					t = t.children.FirstOrDefault(c => c.gameObject.name == segment);
					if (t == null)
					{
						throw new InvalidDataException(file + ": no object " + refPath + " in the prefab");
					}
				}
				Type componentType = token["component"] != null ? FindType((string)token["component"]) : typeof(Component).IsAssignableFrom(type) ? type : null;
				return componentType != null ? t.gameObject.GetComponent(componentType) : t.gameObject;
			}
		}
	}
}
