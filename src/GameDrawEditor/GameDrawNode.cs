/*
 * Defines graph nodes that are edited in the Unity editor. Each Node holds typed variables, input
 * and output slots, and label styles, and draws an editor field for each variable based on its
 * runtime type name. Subclasses override Execute to compute outputs. CSGTransform pulls its input
 * mesh from the linked upstream node, running that node first when its output is empty. It then
 * writes transformed vertices into a copy of the mesh, and when called with Back it runs the node
 * linked on its output. The scene view hooks are empty virtual methods for subclasses to fill.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEditor;

namespace GameDrawEditor{
    /// <summary>
    /// Base node. DrawNode edits its vars and DrawNodeDescription summarizes them, while subclasses
    /// read inputs and outputs in Execute.
    /// </summary>
    public class Node {

        public enum NodeType{
            Start,
            End,
            Process,
            Input,
        }

        /// <summary>
        /// Passed to Execute. In CSGTransform, Front means an upstream pull that only fills the
        /// output, and Back also runs the node linked downstream.
        /// </summary>
        public enum CallerNode{
            Back,
            Front,
            Start
        }

        public NodeGUI gui;
        public List<Node> nodes;

        public int inputNum;
        public int outputNum;
        public List<NodeInputOutput> inputs;
        public List<NodeInputOutput> outputs;
        public List<NodeVar> vars;

        public Vector2 position;
        public string title;

        public NodeType type = NodeType.Process;

        public GUIStyle varStyle;
        public GUIStyle valStyle;
        public GUIStyle startStyle;
        public GUIStyle endStyle;

        bool updated=false;

        /// <summary>
        /// Creates the empty lists and the four label styles, so subclass constructors can Add
        /// straight to vars, inputs and outputs.
        /// </summary>
        public Node(){
            inputs = new List<NodeInputOutput>();
            outputs = new List<NodeInputOutput>();
            vars = new List<NodeVar>();
            nodes = new List<Node>();
            gui= new NodeGUI();

            varStyle=new GUIStyle();
            varStyle.normal.textColor=Color.yellow;
            varStyle.fontStyle=FontStyle.Bold;
            varStyle.alignment=TextAnchor.MiddleCenter;

            valStyle=new GUIStyle();
            valStyle.normal.textColor=Color.white;
            valStyle.alignment=TextAnchor.MiddleCenter;

            startStyle=new GUIStyle();
            startStyle.fontStyle=FontStyle.Bold;
            startStyle.normal.textColor=Color.green;
            startStyle.alignment=TextAnchor.MiddleCenter;

            endStyle=new GUIStyle();
            endStyle.fontStyle=FontStyle.Bold;
            endStyle.normal.textColor=Color.red;
            endStyle.alignment=TextAnchor.MiddleCenter;
        }

        public virtual void Execute(CallerNode caller){
        }


        /// <summary>
        /// Picks a field by the short name of each variable's Type (System.Int32 gives "Int32") and
        /// stores the returned value straight back into vari.value. Each case casts the current
        /// value directly, so it must already hold that type.
        /// </summary>
        public virtual void DrawNode(){
			GUILayout.Space(30);
            EditorGUIUtility.LookLikeControls();

            foreach(NodeVar vari in this.vars){

                switch(vari.type.Name){
				// Quaternion variables get no field at all.
				case "Quaternion":
					continue;
				case "String":
					vari.value=EditorGUILayout.TextField(
						vari.name,
						(string)vari.value
						);
					continue;
				case "Boolean":
					vari.value=EditorGUILayout.Toggle(
						vari.name,
						(bool)vari.value
						);
					continue;
				case "Int32":
					vari.value=EditorGUILayout.IntField(
						vari.name,
						(int)vari.value
						);
					continue;
				case "Single":
					vari.value=EditorGUILayout.FloatField(
						vari.name,
						(float)vari.value
						);
					continue;
				case "Color":
					vari.value=EditorGUILayout.ColorField(
						vari.name,
						(Color)vari.value
						);
					continue;
				case "AnimationCurve":
					vari.value=EditorGUILayout.CurveField(
						vari.name,
						(AnimationCurve)vari.value
						);
					continue;
				case "Enum":
					vari.value=EditorGUILayout.EnumPopup(
						vari.name,
						(Enum)vari.value
						);
					continue;
				case "Rect":
					vari.value=EditorGUILayout.RectField(
						vari.name,
						(Rect)vari.value
						);
					continue;
				case "Vector2":
					vari.value=EditorGUILayout.Vector2Field(
						vari.name,
						(Vector2)vari.value
						);
					continue;
				case "Vector3":
					vari.value=EditorGUILayout.Vector3Field(
						vari.name,
						(Vector3)vari.value
						);
					continue;
				case "Vector4":
					vari.value=EditorGUILayout.Vector4Field(
						vari.name,
						(Vector4)vari.value
						);
					continue;
				case "Texture2D":
					vari.value=EditorGUILayout.ObjectField(
						vari.name,
						(Texture2D)vari.value,typeof(Texture2D)
						);
					continue;
				case "Mesh":
					vari.value=EditorGUILayout.ObjectField(
						vari.name,
						(Mesh)vari.value,typeof(Mesh)
						);
					continue;
				case "ScriptableObject":
					vari.value=EditorGUILayout.ObjectField(
						vari.name,
						(ScriptableObject)vari.value,typeof(ScriptableObject)
						);
					continue;
				case "Material":
					vari.value=EditorGUILayout.ObjectField(
						vari.name,
						(Material)vari.value,typeof(Material)
						);
					continue;
				case "Shader":
					vari.value=EditorGUILayout.ObjectField(
						vari.name,
						(Shader)vari.value,typeof(Shader)
						);
					continue;
                }
                // Any name not matched above lands here. An enum's Type.Name is its own name
                // rather than "Enum", so enum variables are drawn by this line, and any other
                // unmatched value must also be an Enum.
                vari.value=EditorGUILayout.EnumPopup(
                    vari.name,
                    (Enum)vari.value
                    );
            }
        }

        public virtual void OnDrawSceneView(int id){
        }
        public virtual void OnConstructSceneView(int id){
        }
        public virtual void OnDestroySceneView(int id){
        }

		/// <summary>
		/// Read-only summary: a green or red label for Start or End nodes, then each variable's
		/// name with its value's ToString, or "Not Assigned" when the value is null.
		/// </summary>
		public virtual void DrawNodeDescription(){
			GUILayout.Space(10);
            EditorGUIUtility.LookLikeControls();
			if(this.type==NodeType.Start){
				GUILayout.Label("Start from Here", startStyle);
			}else if(this.type==NodeType.End){
				GUILayout.Label("End Here", endStyle);
			}
			foreach(NodeVar vari in this.vars) {
				if(vari.value!=null){
					GUILayout.Label(vari.name, varStyle);
					EditorGUILayout.TextArea(vari.value.ToString(), valStyle);
				}else{
					GUILayout.Label(vari.name, varStyle);
					EditorGUILayout.TextArea("Not Assigned"+"",valStyle);
				}
			}
		}

    }

    /// <summary>
    /// Node with one Mesh input, one Mesh output, and Position, Rotation and Scale variables.
    /// </summary>
    public class CSGTransform:Node{
        public CSGTransform(){
            Construct();
        }

        /// <summary>
        /// The order of the Add calls fixes indices 0, 1 and 2, which Execute reads. Scale defaults
        /// to Vector3.one, so an untouched node keeps the mesh's size.
        /// </summary>
        public void Construct(){
            NodeVar positionVar = new NodeVar();
			positionVar.type=typeof(Vector3);
			positionVar.name="Position";
			positionVar.desription="Position Translation";
			positionVar.value=Vector3.zero;
			
			this.vars.Add(positionVar);
			
			NodeVar rotationVar = new NodeVar();
			rotationVar.type=typeof(Vector3);
			rotationVar.name="Rotation";
			rotationVar.desription="Rotation";
			rotationVar.value=Vector3.zero;
			
			this.vars.Add(rotationVar);
			
			NodeVar scaleVar = new NodeVar();
			scaleVar.type=typeof(Vector3);
			scaleVar.name="Scale";
			scaleVar.desription="Scale";
			scaleVar.value=Vector3.one;
			
			this.vars.Add(scaleVar);
            
            this.title="Transform";
			this.type=Node.NodeType.Process;
			
			NodeInputOutput arg = new NodeInputOutput();
			arg.type=typeof(Mesh);
			arg.name="Mesh ";
			arg.description="Input Mesh";
			
			this.inputs.Add(arg);
			
			NodeInputOutput res = new NodeInputOutput();
			res.type=typeof(Mesh);
			res.name="Mesh";
			res.description="The transformed mesh";
			
			this.outputs.Add(res);
        }
		
		public override void Execute (Node.CallerNode caller)
		{
			// The link's Key is the upstream node, and Value.number picks which of its outputs
			// feeds this input. An empty output is filled by running that node with Front, so it
			// does not call back into this node.
			if(inputs[0].link.Key.outputs[inputs[0].link.Value.number].value==null){
				inputs[0].link.Key.Execute(Node.CallerNode.Front);
			}
			
			Mesh m=(Mesh)inputs[0].link.Key.outputs[inputs[0].link.Value.number].value;
			Vector3[] vertices=m!=null?new Vector3[m.vertices.Length]:null;
			
			
			if(m!=null){
				// Translation comes before rotation, so rotation pivots around the origin. For
				// example, vertex (1,0,0) with Position (1,0,0), Rotation (0,90,0) and Scale
				// (2,2,2) becomes (2,0,0), then (0,0,-2), then (0,0,-4).
				for(int i=0;i<m.vertices.Length;i++){
				
					Vector3 v=m.vertices[i];
					
					//Apply Translation
					v+=(Vector3)this.vars[0].value;
					
					//Apply Rotation
					v=Quaternion.Euler((Vector3)this.vars[1].value)*v;
					
					//Apply Scale
					v=Vector3.Scale(v,(Vector3)this.vars[2].value);
					
					vertices[i]=v;
				}
			}else{
				// A missing mesh leaves outputs[0] unchanged, and no downstream node is run.
				Debug.Log("Mesh is null, Process aborted.");
				return;
			}
			
			// The result goes into a copy, so the upstream output keeps its own vertices and a
			// second run starts from them again.
			m=(Mesh)UnityEngine.Object.Instantiate(m);
			m.vertices=vertices;
			
			this.outputs[0].value=m;
			
			// With Back the result keeps travelling down the chain, because the node linked on
			// output 0 is also run with Back.
			if(caller==CallerNode.Back){
				this.outputs[0].link.Key.Execute(CallerNode.Back);
			}
			
		}
    }
}
