// Stand-in for the Unity engine's Resources (scripting API), written for this build: see README.
// Reads the folder `Resources` beside the program (Resources.folder, settable). A text file (.txt/.json/.bytes/...) is a
// TextAsset; a ScriptableObject (or other own Object type) comes from a .json file of its fields (an optional "$type"
// names the class for untyped loads; a string where an Object field is expected is loaded as a resource path); art
// types (Sprite, Texture2D, AudioClip, Material...) are blank placeholders named after a file of that name (any
// extension). Prefabs come only from Resources.Register(path, asset), which the host/tests fill.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
		static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
		static readonly string[] textExt = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };

		public static void Register(string path, Object asset)
		{
			if (asset is GameObject g)
			{
				if (g.Live) Engine.DeactivateTree(g);
				g.MarkAsset(true);
			}
			registry[Norm(path)] = asset;
		}

		static string Norm(string p) => p.Replace('\\', '/').Trim('/');

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type systemTypeInstance)
		{
			path = Norm(path);
			if (cache.TryGetValue((path.ToLowerInvariant(), systemTypeInstance), out Object c) && c) return c;
			Object o = LoadUncached(path, systemTypeInstance);
			if (o != null) cache[(path.ToLowerInvariant(), systemTypeInstance)] = o;
			return o;
		}

		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static Object[] LoadAll(string path, Type type)
		{
			path = Norm(path);
			var result = new List<Object>();
			foreach (var kv in registry.Where(kv => path == "" || kv.Key.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)).OrderBy(kv => kv.Key))
			{
				Object o = FromRegistered(kv.Value, type);
				if (o != null) result.Add(o);
			}
			string dir = Path.Combine(folder, path);
			if (Directory.Exists(dir))
			{
				var done = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				{
					string rel = Norm(Path.GetRelativePath(folder, f));
					rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
					if (!done.Add(rel) || registry.ContainsKey(rel)) continue;
					if (!FileFits(f, type)) continue;
					Object o = Load(rel, type);
					if (o != null) result.Add(o);
				}
			}
			return result.ToArray();
		}

		public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			// The asset is loaded right here, during this call, unlike Unity, which loads it in
			// the background over later frames.
			var r = new ResourceRequest { result = Load(path, type), startFrame = Time.frameCount };
			Engine.asyncOps.Add(r);
			return r;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is unloaded in this stub and the operation returned is already finished,
			// unlike Unity, which frees unreferenced assets over later frames.
			var op = new AsyncOperation();
			op.Finish();
			return op;
		}

		internal static void ResetState() { registry.Clear(); cache.Clear(); }

		static Object FromRegistered(Object a, Type type)
		{
			if (!a) return null;
			if (type.IsInstanceOfType(a)) return a;
			if (a is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
			return null;
		}

		static bool IsText(string f) => textExt.Contains(Path.GetExtension(f).ToLowerInvariant());
		static bool IsArt(Type t) => t.Assembly == typeof(Object).Assembly && !typeof(TextAsset).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t)
			&& !typeof(GameObject).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(Object);

		static bool FileFits(string f, Type type)
		{
			if (type == typeof(Object)) return true;
			if (typeof(TextAsset).IsAssignableFrom(type)) return IsText(f);
			if (IsArt(type)) return !IsText(f);
			if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return false;
			if (!f.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) return false;
			Type declared = DeclaredType(File.ReadAllText(f));
			return declared == null || type.IsAssignableFrom(declared);
		}

		static string FindFile(string path, Func<string, bool> fits)
		{
			string full = Path.Combine(folder, path);
			string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			return Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) && fits(f))
				.OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
		}

		static Object LoadUncached(string path, Type type)
		{
			if (registry.TryGetValue(path, out Object reg)) return FromRegistered(reg, type);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) return null;
			if (type == typeof(Object))
			{
				string f = FindFile(path, _ => true);
				if (f == null) return null;
				if (f.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
				{
					Type declared = DeclaredType(File.ReadAllText(f));
					if (declared != null) return FromJson(f, declared);
				}
				if (IsText(f)) return MakeText(f);
				string ext = Path.GetExtension(f).ToLowerInvariant();
				string tn = ext == ".png" || ext == ".jpg" || ext == ".jpeg" ? "Texture2D" : ext == ".wav" || ext == ".ogg" || ext == ".mp3" ? "AudioClip" : ext == ".mat" ? "Material" : null;
				Type art = tn == null ? null : typeof(Object).Assembly.GetType("UnityEngine." + tn);
				return art == null ? null : Placeholder(art, path);
			}
			if (typeof(TextAsset).IsAssignableFrom(type)) { string f = FindFile(path, IsText); return f == null ? null : MakeText(f); }
			if (IsArt(type)) return FindFile(path, _ => true) == null ? null : Placeholder(type, path);
			string jf = FindFile(path, f => f.EndsWith(".json", StringComparison.OrdinalIgnoreCase));
			if (jf == null) return null;
			Type dt = DeclaredType(File.ReadAllText(jf));
			if (dt != null && !type.IsAssignableFrom(dt)) return null;
			return FromJson(jf, dt ?? type);
		}

		static TextAsset MakeText(string f) => new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) };

		static Object Placeholder(Type type, string path)
		{
			Object o;
			ConstructorInfo ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(c => c.GetParameters().All(p => p.ParameterType == typeof(int) || p.ParameterType.IsEnum || p.IsOptional))
				.OrderBy(c => c.GetParameters().Length).FirstOrDefault();
			if (ctor != null) o = (Object)ctor.Invoke(ctor.GetParameters().Select(p => p.IsOptional ? p.DefaultValue : p.ParameterType == typeof(int) ? (object)1 : Activator.CreateInstance(p.ParameterType)).ToArray());
			else if (type.IsAbstract) return null;
			else o = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			o.name = Path.GetFileName(path);
			return o;
		}

		static Type DeclaredType(string json)
		{
			try
			{
				if (!(JToken.Parse(json) is JObject jo) || !(jo["$type"] is JValue v) || v.Type != JTokenType.String) return null;
				return FindType(((string)v).Split(',')[0].Trim());
			}
			catch (JsonException) { return null; }
		}

		static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name);
				if (t != null) return t;
			}
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				Type t = types.FirstOrDefault(x => x.Name == name);
				if (t != null) return t;
			}
			return null;
		}

		static Object FromJson(string file, Type type)
		{
			if (type.IsAbstract) return null;
			Object o = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
			o.name = Path.GetFileNameWithoutExtension(file);
			try { JsonConvert.PopulateObject(File.ReadAllText(file), o, Settings); }
			catch (JsonException e) { Debug.LogError("Resources: cannot read " + file + ": " + e.Message); }
			return o;
		}

		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldResolver(),
			Converters = { new ObjectRefConverter() },
			MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		sealed class FieldResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var list = new List<MemberInfo>();
				for (Type t = objectType; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
					list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.Name.Contains("<")));
				return list;
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
		}

		sealed class ObjectRefConverter : JsonConverter
		{
			public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
			public override bool CanWrite => false;
			public override void WriteJson(JsonWriter w, object v, JsonSerializer s) => throw new NotSupportedException();
			public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s)
			{
				if (r.TokenType == JsonToken.Null) return null;
				if (r.TokenType == JsonToken.String) return Load((string)r.Value, t);
				JToken tok = JToken.Load(r);
				if (tok is JObject jo && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
				{
					ScriptableObject so = ScriptableObject.CreateInstance(t);
					using (JsonReader sub = jo.CreateReader()) s.Populate(sub, so);
					return so;
				}
				return null;
			}
		}
	}
}
