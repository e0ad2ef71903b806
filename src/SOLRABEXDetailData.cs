/*
 * Serializable detail asset holding ordered layers, a reference image, a construction type, tags
 * and an extrude amount. Each layer carries curves, 2D points, Clipper fill and clip types, a
 * transform, materials and modifiers. Each modifier refers to another detail asset together with a
 * merge type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;
using ClipperLib;
using GameDrawEditor;

public class SOLRABEXDetailData : ScriptableObject {
	public List<DetailDataLayer> layers = new List<DetailDataLayer>();
	public Texture2D referenceImage;
	public ConstructionType constructionType = ConstructionType.Layers2D;
	public string[] tags;
	public float extrudeAmount = 1.0f;
	
	/// <summary>
	/// Plane3D has the same value as Layers3D, so the two compare equal.
	/// </summary>
	public enum ConstructionType { Layers3D, Layers2D, Sprites, LayersMultiple2D3D, Plane3D = Layers3D };

	
	
}

[Serializable]
public class DetailDataLayer {
	
	public enum ElementDirectionSettings {None, Down, Up, both};
	public string name;
	[HideInInspector]
	public PolyFillType filltype;
	public bool applyTransitions;
	public bool isSubMesh = true;
	public GameDrawEditor.Curve[] curves;
	public string[] tags;
	public List<DetailDataModifier> modifiers;
	
	[HideInInspector]
	public List<Vector2> points = new List<Vector2>();
	 [HideInInspector]
	public float height = 10;
	 [HideInInspector]
	public ClipType cliptype = ClipType.ctUnion;
	public Vector3 trnaslation = Vector3.zero;
	public Quaternion rotation = Quaternion.identity;
	public Vector3 scale = Vector3.one;
	[HideInInspector]
	public ElementDirectionSettings bottomSettings = ElementDirectionSettings.Up;
	[HideInInspector]
	public ElementDirectionSettings topSettings = ElementDirectionSettings.Down;
	[HideInInspector]
	public Material elementMaterial = new Material(Shader.Find("Diffuse"));
	
	
	


}

[Serializable]
public class DetailDataModifier {
	public enum MergeType {Add, Subtract, Insert};
	
	public MergeType mergeType;
	/// <summary>
	/// Modifiers point at other detail assets, so details can be composed from one another.
	/// </summary>
	public SOLRABEXDetailData detail;
	
	public float scale;
	public Vector2 point;
	public Quaternion rotation;
}
