/*
 * Input node that supplies a mesh: the constructor runs Construct to declare one Mesh variable and
 * one Mesh output, and Execute copies the variable into the output.
 */
using UnityEditor;
using UnityEngine;

namespace GameDrawEditor {
    public class CSGMeshInput : Node {
        public CSGMeshInput() {
            Construct();
        }

        public void Construct() {
            NodeVar var = new NodeVar();
            var.type = typeof(Mesh);
            var.name = "Mesh";
            var.desription = "The input mesh";
            vars.Add(var);

            this.title = "Mesh Input";
            this.type = NodeType.Input;

            NodeInputOutput output = new NodeInputOutput();
            output.type = typeof(Mesh);
            output.name = "Mesh";
            output.description = "The mesh imported";
            outputs.Add(output);
        }

        public override void Execute(CallerNode caller) {
            // With no mesh assigned, an empty Mesh is output instead of null.
            if (this.vars[0].value == null) {
                this.outputs[0].value = new Mesh();
                return;
            }
            this.outputs[0].value = this.vars[0].value;
        }
    }

}
