// Stand-in for Unity's UnityEngine.Event (the host, Unity, cannot run here).
using System;

namespace UnityEngine
{
	public class Event
	{
		static Event s_Current = new Event();

		// The host sets this per event; a new event restarts control ids and the layout cursor, as Unity does.
		public static Event current
		{
			get { return s_Current; }
			set { s_Current = value; GUIUtility.BeginEvent(); }
		}

		EventType m_Type = EventType.Layout;
		EventType m_RawType = EventType.Layout;

		public EventType type { get { return m_Type; } set { m_Type = value; m_RawType = value; } }
		public EventType rawType { get { return m_RawType; } }
		public Vector2 mousePosition;
		public Vector2 delta;
		public int button;
		public int clickCount;
		public EventModifiers modifiers;
		public KeyCode keyCode;
		public char character;

		public Event() {}

		bool Flag(EventModifiers m) { return (modifiers & m) != 0; }
		void SetFlag(EventModifiers m, bool on) { if (on) modifiers |= m; else modifiers &= ~m; }

		public bool shift { get { return Flag(EventModifiers.Shift); } set { SetFlag(EventModifiers.Shift, value); } }
		public bool control { get { return Flag(EventModifiers.Control); } set { SetFlag(EventModifiers.Control, value); } }
		public bool alt { get { return Flag(EventModifiers.Alt); } }

		public bool isMouse
		{
			get { return m_Type == EventType.MouseDown || m_Type == EventType.MouseUp || m_Type == EventType.MouseMove || m_Type == EventType.MouseDrag; }
		}

		public bool isKey { get { return m_Type == EventType.KeyDown || m_Type == EventType.KeyUp; } }

		// Used keeps rawType, as in Unity.
		public void Use() { m_Type = EventType.Used; }

		// EventType has lower-case aliases of equal value; always name the Unity 4+ upper-case one.
		internal static string TypeName(EventType t)
		{
			foreach (string n in Enum.GetNames(typeof(EventType)))
				if (char.IsUpper(n[0]) && (EventType)Enum.Parse(typeof(EventType), n) == t) return n;
			return ((int)t).ToString();
		}

		public override string ToString()
		{
			if (isKey) return "Event:" + TypeName(m_Type) + "   Character:" + (int)character + "   Modifiers:" + modifiers + "   KeyCode:" + keyCode;
			if (isMouse) return "Event: " + TypeName(m_Type) + "   Position: " + mousePosition + " Modifiers: " + modifiers;
			return TypeName(m_Type);
		}
	}
}
