using UnityEngine;

namespace GameDrawEditor
{
	/// <summary>
	/// The slice tool's plane: a point (mesh space) and a rotation whose forward axis is the
	/// plane's normal.
	/// </summary>
	public class PointIn3D
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;

		public Vector3 RotationToNormal { get { return rotation * Vector3.forward; } }
		public Plane getPlane { get { return new Plane(RotationToNormal, position); } }
	}
}
