// Stand-in for Unity's UnityEngine.Camera and Screen (the host, Unity, cannot run here).
namespace UnityEngine
{
	public static class Screen
	{
		static int s_Width = 800, s_Height = 600;
		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
	}

	public class Camera : Behaviour
	{
		static Camera s_Current;

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		float m_Aspect = -1f;
		bool m_HasPixelRect;
		Rect m_PixelRect;

		// First enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}

		// The camera being drawn; the host sets it to the scene view's camera while it runs scene GUI.
		public static Camera current { get { return s_Current != null ? s_Current : main; } set { s_Current = value; } }

		public Rect pixelRect
		{
			get { return m_HasPixelRect ? m_PixelRect : new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { m_PixelRect = value; m_HasPixelRect = true; }
		}
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public float aspect
		{
			get { return m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
			set { m_Aspect = value; }
		}

		// Camera space looks down -Z (OpenGL convention), as in Unity.
		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}
		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
				float h = orthographicSize, w = h * aspect;
				return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
			}
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
			float w = clip.w == 0f ? 1e-7f : clip.w;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		// Points on the near and far planes (camera space) under a viewport point.
		void ViewLine(Vector3 viewport, out Vector3 near, out Vector3 far)
		{
			Matrix4x4 inv = projectionMatrix.inverse;
			float x = viewport.x * 2f - 1f, y = viewport.y * 2f - 1f;
			near = inv.MultiplyPoint(new Vector3(x, y, -1f));
			far = inv.MultiplyPoint(new Vector3(x, y, 1f));
		}

		// z is the distance in front of the camera.
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector3 near, far;
			ViewLine(position, out near, out far);
			float t = (-position.z - near.z) / (far.z - near.z);
			return cameraToWorldMatrix.MultiplyPoint3x4(near + (far - near) * t);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		// The ray starts on the near clip plane, as Unity's does.
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near, far;
			ViewLine(position, out near, out far);
			Matrix4x4 c2w = cameraToWorldMatrix;
			Vector3 o = c2w.MultiplyPoint3x4(near);
			return new Ray(o, c2w.MultiplyPoint3x4(far) - o);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}
}
