    /*
     * Draws an editor inspector for any object by reflection: each field of type string, bool, int
     * or float gets a labelled editor control, and the edited value is written straight back into
     * the field. Fields of other value types are not drawn. It uses layout controls, so it must
     * run inside an editor GUI pass.
     */
    using UnityEngine;
    using System.Reflection;
    using UnityEditor;

    namespace GameDrawEditor
    {
        public static class ObjectInspectorDrawer {
            public static void DrawInspector(object obj)
            {
                // iterate over all elements
                System.Type type = obj.GetType();
                // GetFields with no binding flags returns only public fields, so private fields
                // are never shown.
                FieldInfo[] fields = type.GetFields();
                
                foreach (FieldInfo field in fields)
                {
                    // Cases compare the field type's short runtime name, which is Int32 for int
                    // and Single for float.
                    switch (field.FieldType.Name)
                    {
                        case "String":
                            field.SetValue(obj, EditorGUILayout.TextField(field.Name, (string)field.GetValue(obj)));
                            break;
                        case "Boolean":
                            field.SetValue(obj, EditorGUILayout.Toggle(field.Name, (bool)field.GetValue(obj)));
                            break;
                        case "Int32":
                            field.SetValue(obj, EditorGUILayout.IntField(field.Name, (int)field.GetValue(obj)));
                            break;
                        case "Single":
                            field.SetValue(obj, EditorGUILayout.FloatField(field.Name, (float)field.GetValue(obj)));
                            break;
                        case "object":
                            GUILayout.BeginHorizontal();
                                GUILayout.Space(5);
                                GUILayout.BeginVertical();
                                    DrawInspector(field.GetValue(obj));
                                GUILayout.EndVertical();
                            GUILayout.EndHorizontal();
                            break;
                    }
                }
            }
        }
    }
