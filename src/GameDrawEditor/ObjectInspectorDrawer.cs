    using UnityEngine;
    using System.Reflection;
    using UnityEditor;

    namespace GameDrawEditor
    {
        public static class ObjectInspectorDrawer {
            /// <summary>
            /// Draws a field for each public field of obj and writes the edited value straight
            /// back; fields of other types are skipped. obj must not be null, since GetType would
            /// throw.
            /// </summary>
            public static void DrawInspector(object obj)
            {
                // iterate over all elements
                System.Type type1 = obj.GetType();
                FieldInfo[] myField = type1.GetFields();
                
                foreach (FieldInfo childObj in myField)
                {
                    // Matches the short type name only, so any type called String, Boolean, Int32
                    // or Single from any namespace takes these branches.
                    switch (childObj.FieldType.Name)
                    {
                        case "String":
                            childObj.SetValue(obj, EditorGUILayout.TextField(childObj.Name, (string)childObj.GetValue(obj)));
                            break;
                        case "Boolean":
                            childObj.SetValue(obj, EditorGUILayout.Toggle(childObj.Name, (bool)childObj.GetValue(obj)));
                            break;
                        case "Int32":
                            childObj.SetValue(obj, EditorGUILayout.IntField(childObj.Name, (int)childObj.GetValue(obj)));
                            break;
                        case "Single":
                            childObj.SetValue(obj, EditorGUILayout.FloatField(childObj.Name, (float)childObj.GetValue(obj)));
                            break;
                        case "object":
                            GUILayout.BeginHorizontal();
                                GUILayout.Space(5);
                                GUILayout.BeginVertical();
                                    // Nested value is drawn 5 pixels in, recursing into its own
                                    // fields.
                                    DrawInspector(childObj.GetValue(obj));
                                GUILayout.EndVertical();
                            GUILayout.EndHorizontal();
                            break;
                    }
                }
            }
        }
    }
