/*
 * Addresses a node slot: whether it is an input or output, and its index.
 */
namespace GameDrawEditor
{
    public class NodePort
    {
        public PortType type;
        public int number;

        public enum PortType
        {
            input = 0,
            output = 1,
        }
    }
}
