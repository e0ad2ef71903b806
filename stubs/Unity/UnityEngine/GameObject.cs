// Stand-in for Unity's UnityEngine.GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject (the host, Unity, cannot run here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each object's components in a list whose first entry is its Transform when one is
	/// made, and adds every new object to HostScene.All. Awake, OnEnable, OnDisable and OnDestroy
	/// are sent as components are added, activated or destroyed.
	/// </summary>
	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		Transform m_Transform;
		public int layer;
		/// <summary>
		/// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
		/// the tag manager.
		/// </summary>
		public string tag = "Untagged";
		public bool isStatic;

		public GameObject() : this("New Game Object", true) { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool withTransform)
		{
			this.name = name;
			if (withTransform) { Transform t = new Transform(); t.m_GameObject = this; m_Components.Add(t); }
			lock (HostScene.All) HostScene.All.Add(this);
		}

		public Transform transform { get { if (m_Transform == null) m_Transform = (Transform)m_Components[0]; return m_Transform; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf) return false;
				Transform p = transform.m_Parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			List<GameObject> tree = new List<GameObject>();
			Collect(transform, tree);
			bool[] before = tree.Select(g => g.activeInHierarchy).ToArray();
			m_ActiveSelf = value;
			for (int i = 0; i < tree.Count; i++)
			{
				bool now = tree[i].activeInHierarchy;
				if (now == before[i]) continue;
				foreach (Component c in tree[i].m_Components.ToArray())
					if (!(c is Behaviour) || ((Behaviour)c).enabled) SendEditModeMessage(c, now ? "OnEnable" : "OnDisable");
			}
		}

		static void Collect(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObject);
			foreach (Transform c in t.m_Children) Collect(c, list);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) return transform;
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type r in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (r != null && !r.IsAbstract && GetComponent(r) == null) AddComponent(r);
			foreach (Type single in new Type[] { typeof(MeshFilter), typeof(Renderer), typeof(Rigidbody), typeof(Camera) })
				if (single.IsAssignableFrom(componentType) && GetComponent(single) != null)
				{
					Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
					return null;
				}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			// As Unity's serializer does, a new script's serialized lists and arrays start empty.
			if (c is MonoBehaviour)
				foreach (FieldInfo f in UnityEditor.AssetSerializer.SerializedFields(componentType).Select(kv => kv.Value))
					if (f.GetValue(c) == null && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
						f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
			m_Components.Add(c);
			c.OnAdded();
			SendEditModeMessage(c, "Awake");
			if (activeInHierarchy && (!(c is Behaviour) || ((Behaviour)c).enabled)) SendEditModeMessage(c, "OnEnable");
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() { return m_Components.OfType<T>().ToArray(); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			CollectComponents(transform, type, includeInactive, result);
			return result.ToArray();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		static void CollectComponents(Transform t, Type type, bool includeInactive, List<Component> result)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy) return;
			foreach (Component c in t.gameObject.m_Components) if (type.IsInstanceOfType(c)) result.Add(c);
			foreach (Transform child in t.m_Children) CollectComponents(child, type, includeInactive, result);
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = PrimitiveMeshes.Get(type);
			go.AddComponent<MeshRenderer>().sharedMaterial = Material.DefaultDiffuse;
			switch (type)
			{
				case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
				case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
				case PrimitiveType.Capsule:
				case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
				default: go.AddComponent<MeshCollider>(); break;
			}
			return go;
		}

		internal override void DestroyObject()
		{
			foreach (Transform child in transform.m_Children.ToArray()) child.gameObject.DestroyObject();
			for (int i = m_Components.Count - 1; i >= 1; i--) m_Components[i].DestroyComponent();
			Transform t = transform;
			if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
			t.m_Parent = null;
			lock (HostScene.All) HostScene.All.Remove(this);
			t.MarkDestroyed();
			base.DestroyObject();
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }
		internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }

		internal virtual void OnAdded() { }

		internal virtual Component CloneComponent(GameObject owner)
		{
			Component c = (Component)MemberwiseClone();
			c.Register();
			c.m_GameObject = owner;
			c.OnCloned();
			return c;
		}
		internal virtual void OnCloned() { }

		internal void DestroyComponent()
		{
			if (m_Destroyed) return;
			if (m_GameObject.activeInHierarchy && (!(this is Behaviour) || ((Behaviour)this).enabled)) SendEditModeMessage(this, "OnDisable");
			SendEditModeMessage(this, "OnDestroy");
			m_GameObject.m_Components.Remove(this);
			base.DestroyObject();
		}
		internal void MarkDestroyed() { base.DestroyObject(); }

		internal override void DestroyObject()
		{
			if (this is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			DestroyComponent();
		}
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		/// <summary>
		/// This property is read-only and always true in this stub, unlike Unity, where setting it
		/// turns the behaviour off and on.
		/// </summary>
		public bool enabled { get { return m_Enabled; } }
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			SendMessageTo(so, "Awake");
			SendMessageTo(so, "OnEnable");
			return so;
		}

		internal override Object CloneAsset()
		{
			Object copy = base.CloneAsset();
			Cloner.CopyFields(copy, typeof(ScriptableObject), null);
			SendMessageTo(copy, "Awake");
			SendMessageTo(copy, "OnEnable");
			return copy;
		}

		internal override void DestroyObject()
		{
			SendMessageTo(this, "OnDisable");
			SendMessageTo(this, "OnDestroy");
			base.DestroyObject();
		}
	}
}
