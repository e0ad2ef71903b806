/*
 * Defines a sculpting brush asset, a texture with width, height, opacity and strength values, and
 * a static IMGUI menu for choosing one. DrawBrushsMenu scans the Brushes folder under GUIHelper's
 * root path and loads each brush asset. It makes each brush texture readable and lays the textures
 * out as a grid of 50-pixel buttons beside a column for a custom texture. The static selected and
 * custom fields keep the choice between redraws, and SetDefault can set selected without drawing
 * anything. The menu uses GUILayout, so it must run inside an OnGUI pass.
 */
using System.IO;
using UnityEditor;
using UnityEngine;
namespace GameDrawEditor
{
    [System.Serializable]
    public class SOLRABEXBrush : ScriptableObject
    {
        public Texture2D texture;
        public float size;
        public float width = 10;
        public float height = 10;
        public float opacity = 10;
        public float strenght = 0.3f;
        /// <summary>
        /// Shared by every menu and sculptor. It stays null until a brush is clicked, SetDefault
        /// runs, or a drawn menu loads at least one brush.
        /// </summary>
        public static SOLRABEXBrush selected;
        public static int selectedBrush = 0;
        /// <summary>
        /// Number of buttons per grid row. The custom column height at the ObjectField is also
        /// divided by it.
        /// </summary>
        public static int rowCount = 3;
        public static Texture2D custom;
        public static Texture2D Box = (Texture2D)AssetDatabase.LoadAssetAtPath(GUIHelper.GetGameDrawPath() + "/BrushTextures/Box.png", typeof(Texture2D));


        /// <summary>
        /// Draws the brush grid with rowCount buttons per row and returns the texture to use.
        /// Clicking "Use Custom" closes the layout groups and returns the custom texture.
        /// </summary>
        public static Texture2D DrawBrushsMenu(Sculpt sculpter = null)
        {
            SOLRABEXBrush[] brushs = new SOLRABEXBrush[0];
            Texture2D[] textures = new Texture2D[0];
            if (System.IO.Directory.Exists(GUIHelper.GetGameDrawPath() + "/Brushes/"))
            {
                // Subfolders are searched too. GetFiles returns full file-system paths, which the
                // loop trims below.
                string[] files = Directory.GetFiles(GUIHelper.GetGameDrawPath() + "/Brushes/", "*.asset", System.IO.SearchOption.AllDirectories);
                brushs = new SOLRABEXBrush[files.Length];
                textures = new Texture2D[files.Length];
                for (int i = 0; i < files.Length; i++)
                {
                    // AssetDatabase loads by project-relative path, so each path is cut to begin
                    // at its first "Assets".
                    int pos = files[i].IndexOf("Assets");
                    string path = files[i].Remove(0, pos);

                    // A file holding another asset type loads as null through the as cast and is
                    // skipped by the checks that follow.
                    brushs[i] = AssetDatabase.LoadAssetAtPath(path, typeof(SOLRABEXBrush)) as SOLRABEXBrush;
                    if (brushs[i] != null)
                    {
                        if (brushs[i].texture != null)
                        {
                            // Scripts can read pixels only from readable textures, so the flag is
                            // turned on and the texture reimported. Because the flag then stays
                            // set, the reimport happens once per texture.
                            TextureImporter ti = (TextureImporter)TextureImporter.GetAtPath(AssetDatabase.GetAssetPath(brushs[i].texture));
                            if (!ti.isReadable)
                            {
                                ti.isReadable = true;
                                AssetDatabase.ImportAsset(AssetDatabase.GetAssetPath(brushs[i].texture));
                            }
                        }
                    }
                }
                int o = 0;
                if (selected == null)
                { if (brushs.Length > 0) { selected = brushs[0]; } }
                foreach (SOLRABEXBrush b in brushs)
                {

                    if (b != null)
                    {
                        // Null brushes are skipped and the list is packed from the front. Any
                        // slots left at the end stay null and draw as blank 50-pixel gaps.
                        textures[o++] = b.texture;
                    }
                }

                GUILayout.Space(8);
                GUILayout.BeginHorizontal();
                GUILayout.Space(5);
                GUILayout.BeginVertical();
                {
                    // Each outer pass draws one row. The inner loop advances i itself, and the i--
                    // after it cancels the outer i++. With 7 textures and rowCount 3, rows start
                    // at i = 0, 3 and 6, and the last row breaks after one button.
                    for (int i = 0; i < textures.Length; i++)
                    {
                        GUILayout.BeginHorizontal();
                        for (int j = 0; j < rowCount; j++)
                        {
                            if (i >= textures.Length)
                            {
                                break;
                            }
                            if (textures[i] != null)
                            {

                                // A click replaces the shared selection. When a sculptor is given,
                                // it also switches that sculptor's falloff to the brush shape.
                                if (GUILayout.Button(textures[i], GUILayout.Width(50), GUILayout.Height(50)))
                                {
                                    selected = brushs[i];
                                    if (sculpter != null)
                                    {
                                        sculpter.fallOff = Sculpt.FallOff.Brush;
                                    }

                                }
                            }
                            else
                            {
                                GUILayout.Space(50);
                            }
                            i++;
                        }
                        i--;
                        GUILayout.EndHorizontal();
                    }
                    GUILayout.EndVertical();
                }
            }
            else
            {
                // The grid's horizontal group is opened without a grid, so EndHorizontal below pairs.
                GUILayout.BeginHorizontal();
            }
            GUILayout.BeginVertical();
            // The field is sized to the grid height minus the 20-pixel button below it. With 6
            // textures and rowCount 3, this gives 50 * 6 / 3 - 20 = 80.
            custom = (Texture2D)EditorGUILayout.ObjectField(custom, typeof(Texture2D), GUILayout.Height(50 * textures.Length / rowCount - 20));
            if (GUILayout.Button("Use Custom", GUILayout.Height(20)))
            {
                if (sculpter != null)
                {
                    sculpter.fallOff = Sculpt.FallOff.Brush;
                }
                TextureImporter ti = (TextureImporter)TextureImporter.GetAtPath(AssetDatabase.GetAssetPath(custom));
                // This repeats the readability step used for listed brushes, skipped when no
                // texture importer is found for custom.
                if (ti != null && !ti.isReadable)
                {
                    ti.isReadable = true;
                    AssetDatabase.ImportAsset(AssetDatabase.GetAssetPath(custom));
                }

                // The groups are closed here because the early return skips the matching ends at
                // the bottom of the method.
                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
                return custom;
            }
            // Saves the custom texture as a brush asset in the Brushes folder, where the grid
            // above lists it from the next pass on.
            if (custom != null && GUILayout.Button("Create New Brush", GUILayout.Height(20)))
            {
                CreateNewBrush(custom, custom.name);
            }

            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            if (selected != null)
            {
                return selected.texture;
            }
            return null;
        }

        /// <summary>
        /// Builds a brush with the texture's pixel size, opacity 100 and strenght 60. It creates
        /// the Brushes folder if it is missing and stores the brush there as n.asset.
        /// </summary>
        public static SOLRABEXBrush CreateNewBrush(Texture2D t, string n)
        {
            SOLRABEXBrush m = ScriptableObject.CreateInstance<SOLRABEXBrush>();
            m.texture = t;
            m.name = n;
            m.width = t.width;
            m.height = t.height;
            m.opacity = 100;
            m.strenght = 60;
            string myPath = GUIHelper.GetGameDrawPath() + "/Brushes";
            if (!System.IO.Directory.Exists(myPath))
                System.IO.Directory.CreateDirectory(myPath);
            AssetDatabase.CreateAsset(m, GUIHelper.GetGameDrawPath() + "/Brushes/" + n + ".asset");
            return m;
        }
        /// <summary>
        /// Selects the first asset GetFiles returns, without drawing. The Brushes folder must
        /// exist, because Directory.GetFiles throws when it does not.
        /// </summary>
        public static void SetDefault()
        {
            string[] files = Directory.GetFiles(GUIHelper.GetGameDrawPath() + "/Brushes/", "*.asset", System.IO.SearchOption.AllDirectories);
            SOLRABEXBrush[] brushs = new SOLRABEXBrush[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                int pos = files[i].IndexOf("Assets");
                string path = files[i].Remove(0, pos);

                brushs[i] = AssetDatabase.LoadAssetAtPath(path, typeof(SOLRABEXBrush)) as SOLRABEXBrush;

            }

            if (brushs.Length > 0)
            {
                selected = brushs[0];
            }

        }

    }
}
