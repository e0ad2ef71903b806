/*
 * Describes one input or output slot of a node: its name, value type, description, current value,
 * and one link to another node's slot, given as that node plus a port.
 */
using System;
using System.Collections.Generic;

namespace GameDrawEditor
{
    public class NodeInputOutput
    {
        public string name;
        public Type type;
        public string description;
        public object value;
        public KeyValuePair<Node, NodePort> link;

        /// <summary>
        /// Clears both ends of the link: if linked, the far slot's link is reset first, then this
        /// one; an unlinked slot only resets its own link.
        /// </summary>
        public void removeLink()
        {
            if (link.Key != null && link.Value != null)
            {
                if (link.Value.type == NodePort.PortType.input)
                {
                    link.Key.inputs[link.Value.number].link = new KeyValuePair<Node, NodePort>(null, null);
                }
                else
                {
                    link.Key.outputs[link.Value.number].link = new KeyValuePair<Node, NodePort>(null, null);
                }
            }
            link = new KeyValuePair<Node, NodePort>(null, null);
        }

        /// <summary>
        /// Sets only this side of the link; the far slot is left unchanged.
        /// </summary>
        public void linkTo(Node node, NodePort.PortType type, int number)
        {
            NodePort port = new NodePort();
            port.type = type;
            port.number = number;
            link = new KeyValuePair<Node, NodePort>(node, port);
        }
    }
}
