// Stand-in for the Unity engine (UnityEngine): only the members GTMobile calls.
// The object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string m_Name = "";
		internal bool destroyed;

		public virtual string name { get => m_Name; set => m_Name = value; }

		internal virtual bool IsAlive => !destroyed;

		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && o.IsAlive;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a, bNull = !b;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name + " (" + GetType().FullName + ")";

		/// <summary>
		/// Destruction happens at once, unlike Unity, which waits until the end of the current
		/// frame before it destroys the object.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj is GameObject go)
				go.DestroyNow();
			else if (obj is Component c && !(c is Transform))
			{
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
			else if (!ReferenceEquals(obj, null))
				obj.destroyed = true;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Copy(original);

		static Object Copy(Object original)
		{
			if (original is GameObject go)
				return go.CopyHierarchy(new Dictionary<Object, Object>());
			if (original is Component c)
			{
				var map = new Dictionary<Object, Object>();
				c.gameObject.CopyHierarchy(map);
				return map[c];
			}
			Object copy = (Object)original.MemberwiseClone();
			copy.AfterCopy();
			return copy;
		}

		internal virtual void AfterCopy() { }
	}

	public sealed class GameObject : Object
	{
		static readonly List<GameObject> scene = new List<GameObject>();
		internal static bool loadingAsset; // set while Resources builds a model template (an asset, not in the scene)

		internal readonly List<Component> components = new List<Component>();
		internal readonly bool isAsset;
		readonly Transform m_Transform;

		/// <summary>
		/// Any string is accepted as a tag, unlike Unity, which throws when the tag is not defined
		/// in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
		public Transform transform => m_Transform;

		public GameObject() : this("GameObject") { }

		public GameObject(string name)
		{
			this.name = name;
			isAsset = loadingAsset;
			m_Transform = new Transform();
			m_Transform.Attach(this);
			components.Add(m_Transform);
			if (!isAsset)
				scene.Add(this);
		}

		internal static IEnumerable<GameObject> Live => scene.ToArray();

		/// <summary>
		/// Only the flag changes here, while Unity would also call OnEnable or OnDisable on the
		/// object's scripts.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		/// <summary>
		/// The new component gets no Awake or OnEnable call, unlike Unity, which calls them at once
		/// on an active object.
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.Attach(this);
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type || c.GetType().FullName == type);
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();

		/// <summary>
		/// Only an exact name matches, while Unity also accepts a slash-separated path through the
		/// hierarchy.
		/// </summary>
		public static GameObject Find(string name) => scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		public static GameObject[] FindGameObjectsWithTag(string tag) => scene.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

		internal void DestroyNow()
		{
			if (destroyed)
				return;
			foreach (Transform child in m_Transform.children.ToArray())
				child.gameObject.DestroyNow();
			if (m_Transform.parent != null)
				m_Transform.parent.children.Remove(m_Transform);
			foreach (Component c in components)
				c.destroyed = true;
			destroyed = true;
			scene.Remove(this);
		}

		// Instantiate: copies this object, its children and their components; references into the copied
		// hierarchy are re-pointed to the copies, as Unity does.
		internal GameObject CopyHierarchy(Dictionary<Object, Object> map)
		{
			GameObject copy = CopyObjects(this, null, map);
			copy.name = name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform))
					CopyFields(c, (Component)pair.Value, map);
			return copy;
		}

		static GameObject CopyObjects(GameObject original, Transform parent, Dictionary<Object, Object> map)
		{
			bool wasLoading = loadingAsset;
			loadingAsset = false;
			var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer, activeSelf = original.activeSelf };
			loadingAsset = wasLoading;
			map[original] = copy;
			map[original.m_Transform] = copy.m_Transform;
			copy.m_Transform.CopyLocal(original.m_Transform, parent);
			foreach (Component c in original.components)
				if (!(c is Transform))
				{
					var cc = (Component)Activator.CreateInstance(c.GetType(), true);
					cc.Attach(copy);
					copy.components.Add(cc);
					map[c] = cc;
				}
			foreach (Transform child in original.m_Transform.children)
				CopyObjects(child.gameObject, copy.m_Transform, map);
			return copy;
		}

		// Engine components: every field. Scripts: their public fields (what Unity serializes); private ones keep
		// what the constructor gave them.
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
			{
				if (t == typeof(MonoBehaviour))
					continue;
				bool engine = t.Assembly == typeof(Component).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Private script fields marked SerializeField are skipped too, unlike Unity,
					// which copies them.
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || (!engine && !f.IsPublic))
						continue;
					object value = f.GetValue(from);
					if (value is Object o && map.TryGetValue(o, out Object mapped))
						value = mapped;
					// Serializable lists, arrays and class instances end up shared with the
					// original, whereas Unity's serialization gives the clone its own copies.
					f.SetValue(to, value);
				}
			}
		}
	}

	public class Component : Object
	{
		GameObject m_GameObject;

		internal void Attach(GameObject go) { m_GameObject = go; }
		internal override bool IsAlive => !destroyed && !m_GameObject.destroyed;

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject.transform;
		public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }
		public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public Component GetComponent(string type) => m_GameObject.GetComponent(type);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
	}

	public class Transform : Component
	{
		Vector3 m_LocalPosition;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;
		Transform m_Parent;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform() { }

		internal void CopyLocal(Transform original, Transform parent)
		{
			m_LocalPosition = original.m_LocalPosition;
			m_LocalRotation = original.m_LocalRotation;
			m_LocalScale = original.m_LocalScale;
			m_Parent = parent;
			parent?.children.Add(this);
		}

		public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
		public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value.Normalized(); }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

		public Vector3 position
		{
			get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
			set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

		public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;

		public Transform parent
		{
			get => m_Parent;
			set
			{
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				m_Parent?.children.Remove(this);
				m_Parent = value;
				value?.children.Add(this);
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				m_LocalScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
			}
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 q = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
			return m_Parent == null ? q : m_Parent.TransformPoint(q);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null)
				p = m_Parent.InverseTransformPoint(p);
			p = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
			return new Vector3(Div(p.x, m_LocalScale.x), Div(p.y, m_LocalScale.y), Div(p.z, m_LocalScale.z));
		}

		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 forward = worldPosition - position;
			if (forward != Vector3.zero)
				rotation = Quaternion.LookRotation(forward, worldUp);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		// Along the object's own axes, as Unity's default (Space.Self).
		public void Translate(Vector3 translation) { position += rotation * translation; }
	}
}
