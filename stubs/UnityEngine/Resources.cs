// Stand-in for the Unity engine (UnityEngine): only the members GTMobile calls.
// Resources.Load from the output folder's Resources/: PATH.png a Texture2D, PATH.guiskin a GUISkin with plain
// default styles, PATH.prefab a placeholder model; nothing found gives null, as in Unity.
//
// A placeholder model is a text file, one line each ('#' starts a comment line):
//   tag TAG                      the model's tag
//   layer LAYER                  the model's layer, by name (LayerMask.NameToLayer) or number
//   component ITEM...            components of the model itself
//   part NAME [at X,Y,Z] ITEM... a child object NAME (at that local position) with its components
// where ITEM is a component type name (a UnityEngine type, or a script type by name or full name from the loaded
// assemblies), then any of its settings: `off` (not enabled) and `MEMBER VALUE` pairs for its public properties or
// fields (vectors and colours written x,y,z and r,g,b,a), e.g. `component BoxCollider center 0,0,5 size 3,3,10`.
// A script's public field named after a part gets the part: the child object, or the child's component when the
// field's type is a component.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		public static Object Load(string path)
		{
			if (loaded.TryGetValue(path, out Object asset))
				return asset;
			// Only .png, .guiskin and .prefab files are looked for; other assets that Unity can
			// load give null here.
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (File.Exists(file + ".png"))
				asset = LoadTexture(file + ".png", path);
			else if (File.Exists(file + ".guiskin"))
				asset = new GUISkin { name = path };
			else if (File.Exists(file + ".prefab"))
				asset = LoadModel(file + ".prefab", path);
			if (asset != null)
				loaded[path] = asset;
			return asset;
		}

		// The size comes from the PNG header; the pixels are not decoded (nothing draws them).
		static Texture2D LoadTexture(string file, string path)
		{
			byte[] header = new byte[24];
			int n;
			using (FileStream s = File.OpenRead(file))
				n = s.Read(header, 0, header.Length);
			int width = 1, height = 1;
			if (n == 24 && header[12] == 'I' && header[13] == 'H' && header[14] == 'D' && header[15] == 'R')
			{
				width = header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19];
				height = header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23];
			}
			return new Texture2D(width, height) { name = path };
		}

		static GameObject LoadModel(string file, string path)
		{
			GameObject.loadingAsset = true;
			try
			{
				var model = new GameObject(Path.GetFileName(path));
				var parts = new Dictionary<string, GameObject>();
				foreach (string raw in File.ReadAllLines(file))
				{
					string[] t = raw.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
					if (t.Length == 0 || t[0].StartsWith("#"))
						continue;
					switch (t[0])
					{
						case "tag":
							model.tag = t[1];
							break;
						case "layer":
							model.layer = int.TryParse(t[1], out int layer) ? layer : LayerMask.NameToLayer(t[1]);
							break;
						case "component":
							AddItems(model, t, 1);
							break;
						case "part":
							var part = new GameObject(t[1]);
							part.transform.parent = model.transform;
							AddItems(part, t, 2);
							parts[t[1]] = part;
							break;
						default:
							throw new FormatException(file + ": unknown line: " + raw);
					}
				}
				foreach (MonoBehaviour script in model.GetComponents<MonoBehaviour>())
					foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
						if (parts.TryGetValue(f.Name, out GameObject part))
						{
							if (f.FieldType.IsAssignableFrom(typeof(GameObject)))
								f.SetValue(script, part);
							else if (typeof(Component).IsAssignableFrom(f.FieldType))
								f.SetValue(script, part.GetComponent(f.FieldType));
						}
				return model;
			}
			finally
			{
				GameObject.loadingAsset = false;
			}
		}

		static void AddItems(GameObject go, string[] t, int i)
		{
			Component current = null;
			while (i < t.Length)
			{
				if (t[i] == "at")
				{
					go.transform.localPosition = (Vector3)Parse(t[i + 1], typeof(Vector3));
					i += 2;
				}
				else if (t[i] == "off")
				{
					Set(current, "enabled", "false");
					i++;
				}
				else if (current != null && Member(current.GetType(), t[i]) != null)
				{
					Set(current, t[i], t[i + 1]);
					i += 2;
				}
				else
					current = go.AddComponent(FindType(t[i++]));
			}
		}

		static MemberInfo Member(Type type, string name) =>
			(MemberInfo)type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public) ?? type.GetField(name, BindingFlags.Instance | BindingFlags.Public);

		static void Set(Component c, string name, string value)
		{
			MemberInfo m = Member(c.GetType(), name) ?? throw new FormatException(c.GetType().Name + " has no member " + name);
			if (m is PropertyInfo p)
				p.SetValue(c, Parse(value, p.PropertyType));
			else
				((FieldInfo)m).SetValue(c, Parse(value, ((FieldInfo)m).FieldType));
		}

		static object Parse(string value, Type type)
		{
			float[] f = type == typeof(Vector3) || type == typeof(Color)
				? value.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray() : null;
			if (type == typeof(Vector3))
				return new Vector3(f[0], f[1], f[2]);
			if (type == typeof(Color))
				return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1);
			if (type.IsEnum)
				return Enum.Parse(type, value);
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		// Engine types first, then the scripts of the loaded assemblies (e.g. Assembly-CSharp).
		static Type FindType(string name)
		{
			if (types.TryGetValue(name, out Type found))
				return found;
			IEnumerable<Assembly> assemblies = new[] { typeof(Component).Assembly }
				.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Component).Assembly));
			foreach (Assembly a in assemblies)
			{
				Type[] all;
				try { all = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
				found = all.FirstOrDefault(x => (x.FullName == name || x.Name == name) && typeof(Component).IsAssignableFrom(x));
				if (found != null)
					return types[name] = found;
			}
			throw new TypeLoadException("No component type " + name);
		}
	}
}
