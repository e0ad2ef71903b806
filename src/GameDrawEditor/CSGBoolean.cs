/*
 * Builds a graph node that takes two meshes from upstream nodes and combines them with the boolean
 * operation stored in its "Operation" variable. It publishes the result as its one mesh output.
 * Construct fills the variable, input and output lists inherited from Node. Execute reads the
 * inputs, runs the operation on BSP trees and rebuilds a Unity mesh from the resulting triangles.
 * Each run also adds a new "Result" GameObject showing that mesh to the open scene.
 */
using UnityEngine;

namespace GameDrawEditor
{
    public class CSGBoolean : Node
    {
        public CSGBoolean()
        {
            // Basic Core of the node
            Construct();

        }

        // This function is responsible for constructing the basic Types of the node
        public void Construct()
        {

            NodeVar var = new NodeVar();
            var.type = typeof(BooleanType);
            var.name = "Operation";
            var.desription = "The operation to be applied to (A) and (B)";
            // Intersection is the default until another operation is picked. Execute reads this
            // entry as vars[0], so it must stay first in the list.
            var.value = BooleanType.Intersection;

            vars.Add(var);



            title = "3D Boolean";
            type = Node.NodeType.Process;

            NodeInputOutput i1 = new NodeInputOutput();
            i1.type = typeof(Mesh);
            i1.name = "Mesh (A)";
            i1.description = "Input Mesh (A)";
            inputs.Add(i1);
            NodeInputOutput i2 = new NodeInputOutput();
            i2.type = typeof(Mesh);
            i2.name = "Mesh (B)";
            i2.description = "Input Mesh (B)";
            inputs.Add(i2);

            NodeInputOutput output = new NodeInputOutput();
            output.type = typeof(Mesh);
            output.name = "Mesh";
            output.description = "The resulted mesh";
            outputs.Add(output);

            

        }


        // OverRrite function to Execute the Node
        public override void Execute(CallerNode caller)
        {
            // Executing parents of the node
            if (inputs[0].link.Key.outputs[inputs[0].link.Value.number].value == null)
                inputs[0].link.Key.Execute(CallerNode.Front);

            // link.Key is the upstream node and link.Value.number selects which of its outputs
            // feeds this input. A null value there means that node has not produced its mesh yet,
            // so it is executed on demand before the mesh is read.
            if (inputs[1].link.Key.outputs[inputs[1].link.Value.number].value == null)
                inputs[1].link.Key.Execute(CallerNode.Front);

            Mesh m1 = (Mesh)inputs[0].link.Key.outputs[inputs[0].link.Value.number].value;
            Mesh m2 = (Mesh)inputs[1].link.Key.outputs[inputs[1].link.Value.number].value;


            BSP A = BSP.fromMesh(m1, 0);
            BSP B = BSP.fromMesh(m2, 1);


            BooleanType type = (BooleanType)vars[0].value;

            // The result is read back from A afterwards, so each branch leaves its answer in A. A
            // value matching none of the three leaves A as built from mesh (A) alone.
            if( type == BooleanType.Intersection)
            { 
            A.Intersect(B);
                
            }
            else if(type == BooleanType.Subtract)
            {
                A.Subtract(B);
            }
            else if (type == BooleanType.Union)
            {
                A.Union(B); 
            }


            GameObject result = new GameObject("Result", typeof(MeshFilter), typeof(MeshRenderer));
            MeshFilter resultFilter = result.GetComponent<MeshFilter>();


            System.Collections.Generic.List<Vector3> vertices = new System.Collections.Generic.List<Vector3>();
            System.Collections.Generic.List<int> triangles = new System.Collections.Generic.List<int>();
            // The vertex callback appends every vertex it receives and returns the new index, so
            // triangles sharing a corner get separate copies of it. The face callback appends its
            // three indices in order.
            A.ToTriangleList(
                (p, uv, o, m) => { return new PostionUVPair(p, uv, o, m); },
                (v) => { vertices.Add(v.position); return vertices.Count - 1; },
                (a, b, c, info) => { triangles.Add(a); triangles.Add(b); triangles.Add(c); });
            Mesh newmesh = new Mesh();

            newmesh.vertices = vertices.ToArray();
            newmesh.triangles = triangles.ToArray();


            resultFilter.mesh = newmesh;
            outputs[0].value = newmesh;



        }
        
    }
}
