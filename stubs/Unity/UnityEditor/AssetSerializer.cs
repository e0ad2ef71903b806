// Stand-in for Unity's native asset file format (.asset, .mat): the object's fields written as JSON (the host, Unity, cannot run here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
	// Fields of the asset (public and private, down to UnityEngine.Object) go into a JSON object; other
	// assets are referenced by path, scene objects are dropped, textures that are not assets are inlined
	// as PNG, shared references and cycles are kept with $id/$ref.
	internal static class AssetSerializer
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static string Save(Object root)
		{
			Dictionary<object, int> ids = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
			JsonObject doc = new JsonObject();
			doc["$t"] = TypeName(root.GetType());
			doc["$name"] = root.name;
			ids[root] = 0;
			doc["$id"] = 0;
			WriteFields(root, doc, ids);
			return doc.ToJsonString();
		}

		// Reads the document into target (or a new object, passed to created before its fields are read).
		public static Object Load(string text, Object target, Action<Object> created)
		{
			JsonObject doc = JsonNode.Parse(text) as JsonObject;
			if (doc == null) return null;
			Type t = FindType((string)doc["$t"]);
			if (t == null) return null;
			Object root = target ?? (Object)Create(t);
			root.name = (string)doc["$name"];
			if (created != null) created(root);
			Dictionary<int, object> refs = new Dictionary<int, object>();
			refs[0] = root;
			ReadFields(root, doc, refs);
			return root;
		}

		static string TypeName(Type t) { return t.FullName + ", " + t.Assembly.GetName().Name; }

		static Type FindType(string name)
		{
			if (name == null) return null;
			Type t = Type.GetType(name);
			if (t != null) return t;
			string full = name.Split(',')[0];
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				t = a.GetType(full);
				if (t != null) return t;
			}
			return null;
		}

		static object Create(Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance(t);
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			foreach (ConstructorInfo c in t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				ParameterInfo[] ps = c.GetParameters();
				object[] args = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++) args[i] = ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
				try { return c.Invoke(args); } catch (Exception) { }
			}
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		static bool Skip(FieldInfo f)
		{
			Type t = f.FieldType;
			return f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(t) || typeof(Type).IsAssignableFrom(t) || typeof(MemberInfo).IsAssignableFrom(t)
				|| t.IsPointer || t == typeof(IntPtr) || typeof(System.IO.Stream).IsAssignableFrom(t) || typeof(System.Threading.Thread).IsAssignableFrom(t);
		}

		internal static IEnumerable<KeyValuePair<string, FieldInfo>> SerializedFields(Type type)
		{
			List<KeyValuePair<string, FieldInfo>> list = new List<KeyValuePair<string, FieldInfo>>();
			HashSet<string> used = new HashSet<string>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object); t = t.BaseType)
			{
				// The stand-in's own types keep their state in private fields; others follow Unity's rule
				// (public or [SerializeField] fields).
				bool all = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (Skip(f)) continue;
					if (!all && (f.IsInitOnly || !f.IsPublic && !HasSerializeField(f))) continue;
					string key = used.Add(f.Name) ? f.Name : t.Name + "." + f.Name;
					list.Add(new KeyValuePair<string, FieldInfo>(key, f));
				}
			}
			return list;
		}

		static bool HasSerializeField(FieldInfo f)
		{
			foreach (object a in f.GetCustomAttributes(false)) if (a.GetType().Name == "SerializeField") return true;
			return false;
		}

		static void WriteFields(object o, JsonObject into, Dictionary<object, int> ids)
		{
			foreach (KeyValuePair<string, FieldInfo> kv in SerializedFields(o.GetType()))
				into[kv.Key] = Write(kv.Value.GetValue(o), kv.Value.FieldType, ids);
		}

		static void ReadFields(object o, JsonObject from, Dictionary<int, object> refs)
		{
			foreach (KeyValuePair<string, FieldInfo> kv in SerializedFields(o.GetType()))
			{
				JsonNode n;
				if (!from.TryGetPropertyValue(kv.Key, out n)) continue;
				kv.Value.SetValue(o, Read(n, kv.Value.FieldType, kv.Value.GetValue(o), refs));
			}
		}

		static JsonNode Write(object v, Type declared, Dictionary<object, int> ids)
		{
			if (v == null) return null;
			Type t = v.GetType();
			// A primitive, enum or string held in a field of a wider type, such as object, keeps
			// its real type in $t; Unity does not serialize fields typed as object.
			if (t != declared && (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)))
				return new JsonObject { ["$t"] = TypeName(t), ["$v"] = Write(v, t, ids) };
			if (t.IsEnum) return JsonValue.Create(Convert.ToInt64(v, CultureInfo.InvariantCulture));
			switch (Type.GetTypeCode(t))
			{
				case TypeCode.Boolean: return JsonValue.Create((bool)v);
				case TypeCode.String: return JsonValue.Create((string)v);
				case TypeCode.Char: return JsonValue.Create((int)(char)v);
				case TypeCode.Single:
				case TypeCode.Double:
					double d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
					if (double.IsNaN(d) || double.IsInfinity(d)) return JsonValue.Create(d.ToString(CultureInfo.InvariantCulture));
					return t == typeof(float) ? JsonValue.Create((float)v) : JsonValue.Create(d);
				case TypeCode.Decimal: return JsonValue.Create((decimal)v);
				case TypeCode.UInt64: return JsonValue.Create((ulong)v);
				case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
				case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64:
					return JsonValue.Create(Convert.ToInt64(v, CultureInfo.InvariantCulture));
			}
			if (t == typeof(byte[])) return JsonValue.Create(Convert.ToBase64String((byte[])v));
			Object uo = v as Object;
			if (uo is object && !ids.ContainsKey(v))
			{
				if (AssetDatabase.Contains(uo)) return new JsonObject { ["$asset"] = AssetDatabase.GetAssetPath(uo) };
				if (uo is GameObject || uo is Component) return null;
				if (uo is Shader) return new JsonObject { ["$shader"] = uo.name };
				if (uo is Texture2D) return new JsonObject { ["$png"] = Convert.ToBase64String(((Texture2D)uo).EncodeToPNG()), ["$name"] = uo.name };
			}
			if (t.IsValueType)
			{
				JsonObject s = new JsonObject();
				if (t != declared) s["$t"] = TypeName(t);
				WriteFields(v, s, ids);
				return s;
			}
			if (!(uo is object) && !(v is IEnumerable) && t.Assembly != typeof(Object).Assembly && !t.IsDefined(typeof(SerializableAttribute), false)) return null;
			int id;
			// A plain object reached a second time becomes a $ref to its first copy, so sharing
			// survives a load; Unity writes [Serializable] plain objects inline unless the field
			// has SerializeReference, so shared ones come back as separate copies.
			if (ids.TryGetValue(v, out id)) return new JsonObject { ["$ref"] = id };
			id = ids.Count;
			ids[v] = id;
			JsonObject obj = new JsonObject();
			obj["$id"] = id;
			if (t != declared) obj["$t"] = TypeName(t);
			if (uo is object) obj["$name"] = uo.name;
			if (t.IsArray || v is IList)
			{
				Type et = t.IsArray ? t.GetElementType() : ElementType(t);
				JsonArray a = new JsonArray();
				foreach (object e in (IEnumerable)v) a.Add(Write(e, et, ids));
				obj["$items"] = a;
			}
			else if (v is IDictionary)
			{
				// Dictionaries are written as [key, value] pairs; Unity's own serializer does not
				// save Dictionary fields at all.
				Type[] ga = t.IsGenericType ? t.GetGenericArguments() : new Type[] { typeof(object), typeof(object) };
				JsonArray a = new JsonArray();
				foreach (DictionaryEntry e in (IDictionary)v) a.Add(new JsonArray(Write(e.Key, ga[0], ids), Write(e.Value, ga[1], ids)));
				obj["$items"] = a;
			}
			else if (v is IEnumerable && AddMethod(t) != null)
			{
				Type et = ElementType(t);
				JsonArray a = new JsonArray();
				foreach (object e in (IEnumerable)v) a.Add(Write(e, et, ids));
				obj["$items"] = a;
			}
			else WriteFields(v, obj, ids);
			return obj;
		}

		static Type ElementType(Type t)
		{
			foreach (Type i in t.GetInterfaces())
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)) return i.GetGenericArguments()[0];
			return typeof(object);
		}

		static MethodInfo AddMethod(Type t)
		{
			Type et = ElementType(t);
			return t.GetMethod("Add", new Type[] { et });
		}

		static object Read(JsonNode n, Type declared, object current, Dictionary<int, object> refs)
		{
			// A JSON null gives null for a class-typed field; Unity gives a null field of a
			// [Serializable] plain class a new instance on load instead.
			if (n == null) return declared.IsValueType ? Activator.CreateInstance(declared) : null;
			if (n is JsonValue)
			{
				JsonElement e = n.GetValue<JsonElement>();
				Type t = Nullable.GetUnderlyingType(declared) ?? declared;
				if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
				if (t == typeof(string)) return e.GetString();
				if (t == typeof(bool)) return e.GetBoolean();
				if (t == typeof(byte[])) return Convert.FromBase64String(e.GetString());
				if (t == typeof(char)) return (char)e.GetInt32();
				if (t == typeof(float) || t == typeof(double))
				{
					double d = e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble();
					return t == typeof(float) ? (object)(float)d : d;
				}
				if (t == typeof(decimal)) return e.GetDecimal();
				if (t == typeof(ulong)) return e.GetUInt64();
				if (t.IsPrimitive) return Convert.ChangeType(e.GetInt64(), t, CultureInfo.InvariantCulture);
				return current;
			}
			JsonObject o = n as JsonObject;
			if (o == null) return current;
			JsonNode x;
			if (o.TryGetPropertyValue("$ref", out x)) { object r; return refs.TryGetValue((int)x, out r) ? r : null; }
			if (o.TryGetPropertyValue("$v", out x)) return Read(x, FindType((string)o["$t"]) ?? declared, current, refs);
			if (o.TryGetPropertyValue("$shader", out x)) return Shader.Find((string)x);
			if (o.TryGetPropertyValue("$asset", out x)) return AssetDatabase.LoadAssetAtPath((string)x, typeof(Object));
			if (o.TryGetPropertyValue("$png", out x))
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(Convert.FromBase64String((string)x));
				tex.name = (string)o["$name"];
				return tex;
			}
			Type type = o.TryGetPropertyValue("$t", out x) ? FindType((string)x) ?? declared : declared;
			if (type.IsValueType)
			{
				object boxed = Activator.CreateInstance(type);
				ReadFields(boxed, o, refs);
				return boxed;
			}
			int id = o.TryGetPropertyValue("$id", out x) ? (int)x : -1;
			JsonArray items = o["$items"] as JsonArray;
			if (type.IsArray)
			{
				Type et = type.GetElementType();
				Array arr = Array.CreateInstance(et, items == null ? 0 : items.Count);
				if (id >= 0) refs[id] = arr;
				for (int i = 0; i < arr.Length; i++) arr.SetValue(Read(items[i], et, null, refs), i);
				return arr;
			}
			object obj = Create(type);
			if (id >= 0) refs[id] = obj;
			if (obj is Object && o.TryGetPropertyValue("$name", out x)) ((Object)obj).name = (string)x;
			if (obj is IDictionary)
			{
				Type[] ga = type.IsGenericType ? type.GetGenericArguments() : new Type[] { typeof(object), typeof(object) };
				IDictionary dict = (IDictionary)obj;
				if (items != null) foreach (JsonNode pair in items) dict[Read(pair[0], ga[0], null, refs)] = Read(pair[1], ga[1], null, refs);
			}
			else if (items != null && obj is IList)
			{
				Type et = ElementType(type);
				foreach (JsonNode item in items) ((IList)obj).Add(Read(item, et, null, refs));
			}
			else if (items != null && AddMethod(type) != null)
			{
				Type et = ElementType(type);
				MethodInfo add = AddMethod(type);
				foreach (JsonNode item in items) add.Invoke(obj, new object[] { Read(item, et, null, refs) });
			}
			else ReadFields(obj, o, refs);
			return obj;
		}
	}
}
