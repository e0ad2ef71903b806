using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// The decimation session of one controller.
	/// </summary>
	[Serializable]
	public class DecimatedMeshBuffer
	{
		public Mesh sMesh;
		public Mesh tmpMesh;
		public string tmpMeshName;
		public float ratio = 1f;
		public float smoothAngle = 60f;
		public List<Vector3> selectedPos = new List<Vector3>();
		public bool isPreview;
		public bool isCalculated;
	}

	/// <summary>
	/// The image slots of a TraceLayer.
	/// </summary>
	public enum TraceSides { Front, Side, Top }

	/// <summary>
	/// One images-to-3D layer: front, side and optional top silhouettes and the voxel settings.
	/// </summary>
	[Serializable]
	public class TraceLayer
	{
		public enum CornerType { Smooth, Sharp }

		public Texture2D[] sideTextures = new Texture2D[3];
		public int resolution = 32;
		public bool optimize;
		public CornerType corners;
		public float size = 1f;
		public float isoLevel = 0.5f;
		public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
	}

	/// <summary>
	/// Scene component that builds a voxel model from its layers, under itself, with the inst3D utility.
	/// </summary>
	public class Visualizer : MonoBehaviour
	{
		public List<TraceLayer> layers = new List<TraceLayer>();

		public void execute()
		{
			var tool = new GameDrawEditor.inst3D();
			tool.layers = layers;
			tool.target = transform;
			tool.execute();
		}
	}
}
