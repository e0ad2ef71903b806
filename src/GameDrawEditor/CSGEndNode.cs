/*
 * Defines the end node of a node graph: its constructor marks it as the End type, gives it a
 * title, and adds a single Mesh input that receives the resulting mesh.
 */
using UnityEngine;
using UnityEditor;

namespace GameDrawEditor
{
    public class CSGEndNode : Node
    {
        public CSGEndNode()
        {
            Construct();
        }

        public void Construct()
        {
            this.type = Node.NodeType.End;
            this.title = "End Node";

            NodeInputOutput io = new NodeInputOutput();
            io.type = typeof(Mesh);
            io.name = "Mesh";
            io.description = "The resulted mesh";
            inputs.Add(io);
        }

        public override void Execute(CallerNode caller)
        {
            EditorUtility.SaveFilePanelInProject("Save resulted mesh", "Result", "asset", "Select a file to save the resulted mesh to.");
        }
    }
}
