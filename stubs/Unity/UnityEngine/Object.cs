// Stand-in for Unity's UnityEngine.Object, HideFlags and the host's scene list (the host, Unity, cannot run here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		DontSave = 4,
		HideAndDontSave = 13
	}

	public class Object
	{
		static int s_NextID;
		static readonly Dictionary<int, WeakReference<Object>> s_Live = new Dictionary<int, WeakReference<Object>>();

		int m_InstanceID;
		string m_Name = "";
		internal bool m_Destroyed;
		public HideFlags hideFlags;

		public Object() { Register(); }

		internal void Register()
		{
			m_InstanceID = Interlocked.Increment(ref s_NextID);
			m_Destroyed = false;
			lock (s_Live) s_Live[m_InstanceID] = new WeakReference<Object>(this);
		}

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value ?? ""; }

		public int GetInstanceID() { return m_InstanceID; }
		public override int GetHashCode() { return m_InstanceID; }
		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null) return false;
			return this == o;
		}

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		// Live objects of every kind, in creation order (meshes, materials and textures are held weakly).
		internal static List<Object> LiveObjects()
		{
			List<Object> result = new List<Object>();
			lock (s_Live)
			{
				List<int> dead = new List<int>();
				foreach (KeyValuePair<int, WeakReference<Object>> kv in s_Live.OrderBy(k => k.Key))
				{
					Object o;
					if (kv.Value.TryGetTarget(out o) && !o.m_Destroyed) result.Add(o);
					else dead.Add(kv.Key);
				}
				foreach (int id in dead) s_Live.Remove(id);
			}
			return result;
		}

		// Copy for Instantiate of a non-scene object; subclasses copy their own data.
		internal virtual Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.Register();
			return copy;
		}

		internal virtual void DestroyObject()
		{
			m_Destroyed = true;
			lock (s_Live) s_Live.Remove(m_InstanceID);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored in this stub, so an asset such as a mesh or material is
		/// destroyed as readily as a scene object, unlike Unity, which refuses to destroy an asset
		/// unless this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			obj.DestroyObject();
		}

		static bool IsSceneObject(Object o)
		{
			GameObject go = o as GameObject;
			if (go == null && o is Component) go = ((Component)o).gameObject;
			if (go == null) return true;
			return go.activeInHierarchy && (go.hideFlags & HideFlags.DontSave) == 0;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> result = new List<Object>();
			foreach (Object o in LiveObjects())
				if (type.IsInstanceOfType(o) && IsSceneObject(o)) result.Add(o);
			return result.ToArray();
		}
		/// <summary>
		/// Here the match returned is always the earliest-created live one, because LiveObjects
		/// sorts by instance ID, whereas Unity makes no promise about which match it returns.
		/// </summary>
		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static Object[] FindSceneObjectsOfType(Type type)
		{
			return FindObjectsOfType(type).Where(o => o is GameObject || o is Component).ToArray();
		}

		public static Object Instantiate(Object original) { return Cloner.Clone(original); }

		// Unity messages (Awake, OnEnable, ...) are sent in edit mode only to [ExecuteInEditMode] behaviours.
		internal static void SendEditModeMessage(Component c, string message)
		{
			if (!(c is MonoBehaviour) || !c.GetType().IsDefined(typeof(ExecuteInEditMode), true)) return;
			SendMessageTo(c, message);
		}
		internal static void SendMessageTo(object target, string message)
		{
			for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) { m.Invoke(target, null); return; }
			}
		}
	}

	// Deep copy for Instantiate: a GameObject hierarchy with its components (meshes and materials stay shared),
	// or a copy of a mesh, material, texture or ScriptableObject.
	static class Cloner
	{
		public static Object Clone(Object original)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject) return CloneHierarchy((GameObject)original);
			if (original is Component)
			{
				Component c = (Component)original;
				GameObject go = CloneHierarchy(c.gameObject);
				int index = c.gameObject.m_Components.IndexOf(c);
				return go.m_Components[index];
			}
			Object copy = original.CloneAsset();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static GameObject CloneHierarchy(GameObject original)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			Vector3 pos = original.transform.position, scale = original.transform.lossyScale;
			Quaternion rot = original.transform.rotation;
			GameObject root = CloneGameObject(original, null, map);
			root.name = original.name + "(Clone)";
			root.transform.localPosition = pos;
			root.transform.localRotation = rot;
			root.transform.localScale = scale;
			foreach (KeyValuePair<Object, Object> kv in map)
				if (kv.Value is MonoBehaviour) CopyFields(kv.Value, typeof(MonoBehaviour), map);
			foreach (KeyValuePair<Object, Object> kv in map.ToList())
				if (kv.Value is Component) { Object.SendEditModeMessage((Component)kv.Value, "Awake"); if (((Component)kv.Value).gameObject.activeInHierarchy) Object.SendEditModeMessage((Component)kv.Value, "OnEnable"); }
			return root;
		}

		static GameObject CloneGameObject(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name, false);
			go.hideFlags = src.hideFlags;
			go.layer = src.layer;
			go.tag = src.tag;
			go.isStatic = src.isStatic;
			go.m_ActiveSelf = src.m_ActiveSelf;
			map[src] = go;
			foreach (Component c in src.m_Components)
			{
				Component cc = c.CloneComponent(go);
				go.m_Components.Add(cc);
				map[c] = cc;
			}
			Transform t = go.transform;
			t.m_Parent = parent;
			if (parent != null) parent.m_Children.Add(t);
			foreach (Transform child in src.transform.m_Children.ToArray())
				CloneGameObject(child.gameObject, t, map);
			return go;
		}

		static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		// Unity copies serialized data deeply: arrays, lists and [Serializable] classes are copied, and references to
		// objects inside the copied hierarchy point at their copies.
		internal static void CopyFields(object target, Type stopAt, Dictionary<Object, Object> map)
		{
			for (Type t = target.GetType(); t != null && t != stopAt && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.FieldType.IsValueType || f.FieldType.IsGenericType) f.SetValue(target, CopyValue(f.GetValue(target), map, 0));
		}

		internal static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is string || v is Delegate || v is Type || depth > 7) return v;
			Object o = v as Object;
			if (!ReferenceEquals(o, null)) return map != null && map.ContainsKey(o) ? map[o] : o;
			Type t = v.GetType();
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				if (a.Rank == 1 && !t.GetElementType().IsPrimitive)
					for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) l.Add(CopyValue(e, map, depth + 1));
				return l;
			}
			if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false))
			{
				object c = s_MemberwiseClone.Invoke(v, null);
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.FieldType.IsValueType) f.SetValue(c, CopyValue(f.GetValue(c), map, depth + 1));
				return c;
			}
			return v;
		}
	}

	// Host-facing: the scene the editor shows.
	public static class HostScene
	{
		public static List<GameObject> All = new List<GameObject>();

		// Root objects of the scene; objects kept out of the scene (HideFlags.DontSave, e.g. a scene-view camera) are left out.
		public static List<GameObject> Roots()
		{
			return All.Where(g => g.transform.parent == null && (g.hideFlags & HideFlags.DontSave) == 0).ToList();
		}
	}
}
