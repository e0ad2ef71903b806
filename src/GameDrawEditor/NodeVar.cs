/*
 * Holds a named, typed variable value with a description.
 */
using System;

namespace GameDrawEditor
{
    public class NodeVar
    {
        public string name;
        public Type type;
        public object value;
        public string desription;
    }
}
