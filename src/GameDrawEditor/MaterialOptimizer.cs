/*
 * Editor menu commands that merge an object's materials by shader, producing one new material per
 * shader whose textures are packed into atlases, and that regroup the mesh's submesh triangles to
 * match. A menu command registers a scene undo and calls OptimizeMaterials on one object,
 * optionally recursing into children. OptimizeMaterials hands the renderer's materials and mesh to
 * ProcessMaterials, which calls PackTextures once per texture property and then rebuilds the
 * submeshes. The static ignoreAll flag, set by the save dialog and reset by OptimizeMaterials, is
 * shared across these calls. A separate command merges submeshes that already use the same
 * material, and every command drops the processed object from the GDManager lists.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEditor;
using System.IO;

namespace GameDrawEditor
{

    public class MaterialOptimizer  {

        public static List<Shader> targetShaders;
        /// <summary>
        /// Width and height in pixels of each atlas that ProcessMaterials passes to PackTextures.
        /// </summary>
        public static Vector2 size = new Vector2(1024, 1024);
        public static bool optimizeLeafs = false;
        /// <summary>
        /// With no argument this uses the active selection. IndexOf gives -1 for an object not in
        /// the manager, and then nothing is removed. The same index is removed from both lists so
        /// objects and controllers stay paired entry for entry.
        /// </summary>
        static public void RemoveFromControllers(GameObject go = null)
        {
            int goID = GameDraw.GDManager.getManager().objects.IndexOf(Selection.activeGameObject);
            if (go != null)
            {
                goID = GameDraw.GDManager.getManager().objects.IndexOf(go);
            }
            if (goID != -1)
            {
                GameDraw.GDManager.getManager().objects.RemoveAt(goID);
                GameDraw.GDManager.getManager().controllers.RemoveAt(goID);
            }
        }

        /// <summary>
        /// Only the active object's own renderer is processed, not its children.
        /// </summary>
        [MenuItem("GameDraw/Optimization/Materials/Combine same shader (current)", priority = 31)]
        static public void OptimizeMaterialsCurrent()
        {
            Undo.RegisterSceneUndo("Combine materials (" + Selection.activeGameObject.name + ")");
            OptimizeMaterials(Selection.activeGameObject);

            RemoveFromControllers();
        }

        [MenuItem("GameDraw/Optimization/Materials/Combine same shader (deep)", priority = 32)]
        static public void OptimizeMaterialsDeep()
        {
            Undo.RegisterSceneUndo("Combine materials (Deep)");
            OptimizeMaterials(Selection.activeGameObject, traverseChilds: true);

            RemoveFromControllers();
        }

        [MenuItem("GameDraw/Optimization/Materials/Combine same shader (Selection)", priority = 33)]
        static public void OptimizeMaterialsSelection()
        {
            Undo.RegisterSceneUndo("Combine materials (Selection)");
            // Each selected object is processed on its own, so a "No to all" answer made for one
            // object does not carry over to the next.
            foreach (var o in Selection.gameObjects) {
                OptimizeMaterials(o);
        
            	RemoveFromControllers(o);
            }
        }
        [MenuItem("GameDraw/Optimization/Materials/Combine same shader (Deep Selection)", priority = 34)]
        static public void OptimizeMatsSelectionDeep()
        {
            Undo.RegisterSceneUndo("Combine materials (Deep Selection)");
            foreach (var o in Selection.gameObjects) {
                OptimizeMaterials(o, traverseChilds: true);
        
            	RemoveFromControllers(o);
            }

        }

        [MenuItem("GameDraw/Optimization/Materials/Remove Duplicate Mateials", priority = 35)]
        static public void removeDuplicateMaterials(){
            Undo.RegisterSceneUndo("Remove duplicates");
            // CollectDeepHierarchy returns the selected objects and all their descendants,
            // including components, so only GameObjects are passed on.
            Object[] obj = EditorUtility.CollectDeepHierarchy(Selection.gameObjects);
			foreach(Object o in obj){
                if(o is GameObject){
					RemoveDuplicates(o as GameObject);
					RemoveFromControllers(o as GameObject);
				}	
            }
        }
        static int id = 0;

        /// <summary>
        /// Set when the user picks "No to all" in the save dialog, which suppresses that dialog for
        /// later atlases. Because OptimizeMaterials clears it on every call, including recursive
        /// ones, the choice lasts only for one renderer.
        /// </summary>
        static bool ignoreAll = false;

        /// <summary>
        /// Handles a SkinnedMeshRenderer through its sharedMesh, or a MeshRenderer through its
        /// MeshFilter. ProcessMaterials is given null for target shaders, so every shader forms a
        /// group.
        /// </summary>
        static public void OptimizeMaterials(GameObject root, List<Shader> targetShaders = null, bool traverseChilds = false)
        {
            ignoreAll = false;
            bool isSkinned = false;
            Renderer r = root.GetComponent<Renderer>();
            SkinnedMeshRenderer smr = null;
            MeshRenderer mr = null;
            Mesh m = null;
            List<Material>materials = null;
            if(r != null){
                if(r is SkinnedMeshRenderer){
                    isSkinned = true;
                    smr = r as SkinnedMeshRenderer;
                    m = smr.sharedMesh;
                }else if(r is MeshRenderer){
                    mr = r as MeshRenderer;
                    MeshFilter mf = root.GetComponent<MeshFilter>();
                    m = mf.sharedMesh;   
                }
                if(isSkinned)
                    materials = new List<Material>(smr.sharedMaterials);
                else
                    materials = new List<Material>(mr.sharedMaterials);

                List<Material> newMaterials = ProcessMaterials(materials, null, m);
                // A null result means the user cancelled a texture format change. The renderer
                // keeps its old materials, and the children are not visited.
                if(newMaterials == null)return;
                if(isSkinned)
                    smr.sharedMaterials = newMaterials.ToArray();
                else
                    mr.sharedMaterials = newMaterials.ToArray();
            }
            // Children are visited when traverseChilds is set (the deep menus, and the tab's Deep toggle).
            if(traverseChilds == true) {foreach(Transform T in root.transform)
                OptimizeMaterials(T.gameObject, targetShaders, true);
            }
            id = 0;
        }


        /// <summary>
        /// Material slot i is taken to draw submesh i. allocations[j] lists the slots whose
        /// material uses indexedShaders[j], in order of first appearance. For example, materials
        /// [A(Standard), B(Diffuse), C(Standard)] give indexedShaders [Standard, Diffuse] and
        /// allocations [[0,2],[1]]. This yields two new submeshes, old 0+2 and old 1, each with one
        /// combined material.
        /// </summary>
        static public List<Material> ProcessMaterials(List<Material> materials, List<Shader> targetShaders, Mesh m)
        {
            List<Material>newMaterials = new List<Material>();

            List<List<Material>> filteredMaterials = new List<List<Material>>();
            List<Shader> indexedShaders = new List<Shader>();

            List<List<int>> allocations = new List<List<int>>();

            if(targetShaders == null || targetShaders.Count == 0) {
            for (int sub = 0; sub < materials.Count; sub++) //arrange with shader
            {
                Material mat = materials[sub];
                if (!indexedShaders.Contains(mat.shader))
                {
                    
                    indexedShaders.Add(mat.shader);
                    List<Material> shaderMaterials = new List<Material>();
                    List<int> submeshIndices = new List<int>();
                    submeshIndices.Add(sub);
                    allocations.Add(submeshIndices);
                    shaderMaterials.Add(mat);
                    filteredMaterials.Add(shaderMaterials);
                }
                else
                {
                    int index =  indexedShaders.IndexOf(mat.shader);
                    filteredMaterials[index].Add(mat);
                    allocations[index].Add(sub);
                }
            }
            }else
            {
                // Only materials whose shader is in targetShaders join a group here.
                for (int sub = 0; sub < materials.Count; sub++) //arrange with specific shader
                {
                   Material mat = materials[sub];
                   if (!indexedShaders.Contains(mat.shader) && targetShaders.Contains(mat.shader))
                   {
                    
                    indexedShaders.Add(mat.shader);
                    List<Material> shaderMaterials = new List<Material>();
                    List<int> submeshIndices = new List<int>();
                    submeshIndices.Add(sub);
                    allocations.Add(submeshIndices);
                    shaderMaterials.Add(mat);
                    filteredMaterials.Add(shaderMaterials);
                    }
                    else if(targetShaders.Contains(mat.shader))
                    {
                    int index =  indexedShaders.IndexOf(mat.shader);
                    filteredMaterials[index].Add(mat);
                    allocations[index].Add(sub);
                    }
                }
            }




            for (int j = 0; j < indexedShaders.Count; j++)
            {
                Shader shader = indexedShaders[j];
                List<Material> sMaterials = filteredMaterials[j];
                // The combined material receives only the atlas textures set below; no other
                // property is copied from the source materials.
                Material combinedMaterial = new Material(shader);


                Dictionary<string, List<TextureInfo>> allTextures = new Dictionary<string, List<TextureInfo>>();
                for (int i = 0; i < sMaterials.Count; i++) // each shader found. Combine materials with similar shader.
                {
                    // A property that the material's shader has gets one TextureInfo per material.
                    // A texture that is missing, or is not a Texture2D (the cast then yields
                    // null), is replaced by a 128×128 block of the material's main color.
                    string[] properties = { "_BackTex", "_BumpMap", "_BumpSpecMap", "_Control", "_DecalTex", "_Detail", "_DownTex",
                "_FrontTex", "_GlossMap", "_Illum", "_LeftTex", "_LightMap", "_LightTextureB0", "_MainTex", "_ParallaxMap", "_RightTex", "_ShadowOffset",
                "_Splat0", "_Splat1", "_Splat2", "_Splat3", "_TranslucencyMap", "_UpTex", "_Tex", "_Cube"
                };

                    foreach (string s in properties) //go through the most common properties that uses textures
                    {
                        if (sMaterials[i].HasProperty(s))
                        {
                            if (!allTextures.ContainsKey(s))
                            {
                                List<TextureInfo> texInfo = new List<TextureInfo>();
                                TextureInfo info = new TextureInfo();
                                info.texture = sMaterials[i].GetTexture(s) as Texture2D;
                                if( info.texture == null)info.texture = ColorToTexture(sMaterials[i].color, 128); //if no texture found, create one.
                                info.tiling = sMaterials[i].GetTextureScale(s);
                                info.offset = sMaterials[i].GetTextureOffset(s);
                                // The i-th material of group j came from slot allocations[j][i],
                                // so this records the original submesh whose vertices get remapped
                                // into this texture's atlas rect.
                                info.submeshIndex = allocations[j][i];
                                texInfo.Add(info);
                                allTextures.Add(s, texInfo);
                            }
                            else
                            {

                                TextureInfo info = new TextureInfo();
                                info.texture = sMaterials[i].GetTexture(s) as Texture2D;
                                if( info.texture == null)info.texture = ColorToTexture(sMaterials[i].color, 128);
                                info.tiling = sMaterials[i].GetTextureScale(s);
                                info.offset = sMaterials[i].GetTextureOffset(s);
                                info.submeshIndex = allocations[j][i];
                                allTextures[s].Add(info);
                            }
                        }
                    }
                }

                // Taken once per shader group. A later group therefore starts from UVs already
                // remapped for the earlier groups' submeshes, and the UVs left on the mesh come
                // from the last property packed for each group.
                Vector2[] uvs = m.uv;
                foreach (KeyValuePair<string, List<TextureInfo>> o in allTextures)
                {
                    // Runs once per texture property, each call remapping the mesh UVs as they were
                    // before the first.
                    m.uv = uvs;
                    Texture2D atlas = PackTextures(o.Value, m, size, combinedMaterial);
                    // Passes on a cancelled format change; the submesh triangles are then left
                    // ungrouped.
                    if(atlas == null) return null;
                    combinedMaterial.SetTexture(o.Key, atlas);
                    // The material asset path is derived from the atlas path by text replacement;
                    // an unsaved atlas has no path, and its material stays in memory.
                    string assetPath = AssetDatabase.GetAssetPath(atlas).Replace("png", "asset");
                    if (assetPath == "") continue;
                    Material temp = AssetDatabase.LoadAssetAtPath(assetPath, typeof(Material)) as Material;
                    Debug.Log(assetPath);
                    if (temp != null)
                    {
                        AssetDatabase.DeleteAsset(assetPath);
                    }
                    // The material object is created as an asset for the first saved atlas; any
                    // existing asset at that path is deleted first.
                    if (!AssetDatabase.Contains(combinedMaterial))
                        AssetDatabase.CreateAsset(combinedMaterial, assetPath);
                    // Refreshes and saves the database so the deletion and the new material asset
                    // are written to the project.
                    AssetDatabase.Refresh();
                    AssetDatabase.SaveAssets();

                }
                newMaterials.Add(combinedMaterial);
            }



            // Triangle lists are read per old submesh before subMeshCount changes below.
            List<List<int>> triangles = new List<List<int>>();
            for (int i = 0; i < m.subMeshCount; i++)
            {
                triangles.Add(new List<int>(m.GetTriangles(i))); //get triangle indexes 
            }

            List<List<int>> newTriangles = new List<List<int>>();
            // Groups are walked in the same j order used for newMaterials, so new submesh k is
            // drawn by newMaterials[k].
            foreach (List<int> s in allocations)
            {
                List<int> tempTri = new List<int>();
                foreach (int i in s)
                {
                    tempTri.AddRange(triangles[i]); //select new triangle indexes to match the new grouped shaders and materials
                }
                newTriangles.Add(tempTri);
            }


            m.subMeshCount = newTriangles.Count;
            int subCount = 0;
            foreach (List<int> s in newTriangles)
            {
                m.SetTriangles(s.ToArray(), subCount); //assign triangles to submesh
                subCount++;
            }


            return newMaterials;
        }

        /// <summary>
        /// Fills size×size pixels with one color; the default 128 gives 16,384 pixels. Apply
        /// uploads the pixels to the texture.
        /// </summary>
        static public Texture2D ColorToTexture(Color color, int size = 128)
        {
            Texture2D atlas = new Texture2D(size, size);
            Color[] cols = new Color[size*size];
            for(int i = 0; i < cols.Length; i++)
            {
                cols[i] = color;
            }
            atlas.SetPixels(cols);
            atlas.Apply();
            return atlas;
        }
        /// <summary>
        /// Changing sharedMesh edits the mesh used by every object that shares it. Slots with the
        /// same material are merged. For example, materials [A,B,A] over three submeshes map
        /// A→[0,2] and B→[1], which gives two submeshes with materials [A,B]. Materials beyond
        /// subMeshCount are dropped from the renderer.
        /// </summary>
        static public void RemoveDuplicates(GameObject go)
        {
            MeshFilter mf = go.GetComponent<MeshFilter>();
            if (mf != null)
            {
                if (mf.sharedMesh != null)
                {
                    MeshRenderer mr = go.GetComponent<MeshRenderer>();
                    Dictionary<Material, List<int>> materialIndexAllocator = new Dictionary<Material, List<int>>();
                    if (mr != null)
                    {
                        List<Material> materials = new List<Material>(mr.sharedMaterials);
                        List<List<int>> triangles = new List<List<int>>();
                        if (materials.Count >= mf.sharedMesh.subMeshCount)
                        {
                            for (int i = 0; i < mf.sharedMesh.subMeshCount; i++) //get triangle indexes 
                            {
                                triangles.Add(new List<int>(mf.sharedMesh.GetTriangles(i)));

                                if (!materialIndexAllocator.ContainsKey(materials[i]))
                                {
                                    List<int> temp = new List<int>();
                                    temp.Add(i);
                                    materialIndexAllocator.Add(materials[i], temp);
                                }
                                else
                                {
                                    materialIndexAllocator[materials[i]].Add(i);
                                }
                            }

                            List<Material> newMaterials = new List<Material>();
                            List<List<int>> newTriangles = new List<List<int>>();
                            // newMaterials and newTriangles are filled in the same pass over the
                            // keys, so they stay paired whatever order the dictionary yields.
                            foreach (Material m in materialIndexAllocator.Keys)
                            {
                                List<int> temp = materialIndexAllocator[m];
                                List<int> newTri = new List<int>();
                                for (int i = 0; i < temp.Count; i++)
                                {
                                    newTri.AddRange(triangles[temp[i]]);
                                }
                                newMaterials.Add(m);
                                newTriangles.Add(newTri);
                            }





                            int subCount = 0;
                            mf.sharedMesh.subMeshCount = 0;
                            mf.sharedMesh.subMeshCount = newTriangles.Count;
                            foreach (List<int> s in newTriangles)
                            {
                                mf.sharedMesh.SetTriangles(s.ToArray(), subCount); //assign triangles to submesh
                                subCount++;
                            }
                            // Normals and bounds are recalculated after the triangles are
                            // regrouped.
                            mf.sharedMesh.RecalculateNormals();
                            mf.sharedMesh.RecalculateBounds();
                            mr.sharedMaterials = newMaterials.ToArray();
                            return;
                        }
                        else
                            Debug.Log("The number of materials in your mesh renderer is less than what it should be.");
                    }
                }
            }

        }

        /// <summary>
        /// Every source texture with an importer is made readable, and its format is switched to
        /// ARGB32 if the user agrees. Cancelling returns null before the mesh is touched. Generated
        /// color textures have no asset path, so they have no importer and are packed as they are.
        /// </summary>
        static public Texture2D PackTextures(List<TextureInfo> info, Mesh m, Vector2 size, Material mat)
        {
            Texture2D atlas = new Texture2D((int)size.x, (int)size.y);
            List<Texture2D> textures = new List<Texture2D>();
            foreach (TextureInfo inf in info)
            {
                string assetPath = AssetDatabase.GetAssetPath(inf.texture);
                TextureImporter ti = AssetImporter.GetAtPath(assetPath) as TextureImporter;
                if (ti != null && ti.isReadable == false)
                {
                    ti.isReadable = true;
                    if (ti.textureFormat != TextureImporterFormat.ARGB32)
                    {
                        if (EditorUtility.DisplayDialog("Change Format", "The optimizer need to change '" + assetPath + "' to ARGB32 for reading also note that if materials of the object have different shaders then you will need to modify UVs manually.",
                            "Ok", "Cancel"))
                        {
                            ti.textureFormat = TextureImporterFormat.ARGB32;
                        }
                        else return null;
                    }
                    AssetDatabase.ImportAsset(ti.assetPath);

                }
                textures.Add(inf.texture);
            }
            // Returns one rect per texture, in the same order as textures and as info, in 0–1
            // atlas coordinates.
            Rect[] uvRects = atlas.PackTextures(textures.ToArray(), padding: 0);
            List<Vector2> newuvs = new List<Vector2>(m.uv);
            int id = 0;
            foreach (TextureInfo inf in info)
            {
                int[] tris = m.GetTriangles(inf.submeshIndex);
                List<int> UVPass = new List<int>();
                // Collects each vertex of the submesh once, so a vertex shared by several
                // triangles is scaled only once.
                foreach (int i in tris)
                {
                    if (!UVPass.Contains(i))
                    {
                        UVPass.Add(i);
                    }
                }
                foreach (int i in UVPass)
                {
                    // Maps the UV into the texture's rect. For example, with rect x=0.5, y=0,
                    // w=0.5, h=0.5, the UV (0.2, 0.8) becomes (0.6, 0.4).
                    newuvs[i] = new Vector2(newuvs[i].x * uvRects[id].width + uvRects[id].x, newuvs[i].y * uvRects[id].height + uvRects[id].y);
                }
                id++;
            }
            // The mesh UVs are written back here.
            m.uv = newuvs.ToArray();


            if (ignoreAll == false)
            {
                int confirm = EditorUtility.DisplayDialogComplex("Save Texture Atlas", "Do you want to save the generated texture atlas, this is important other than that it will not be mapped to file.", "Yes", "No", "No to all");
                // DisplayDialogComplex returns 0 for "Yes", 1 for "No" and 2 for "No to all".
                if (confirm == 0) //save to file if user wants to
                {
                    string save = EditorUtility.SaveFilePanelInProject("Save file", "Atlas", "png", "Select location to save the texture atlas.");
                    if (save != "")
                    {
                        byte[] tex = atlas.EncodeToPNG();
                        // dataPath ends in "/Assets" and save begins with "Assets/". For example,
                        // ".../Project/Assets" becomes ".../Project/Assets/Atlas.png".
                        File.WriteAllBytes(Application.dataPath.Replace("Assets", save), tex);
                        AssetDatabase.Refresh();
                        AssetDatabase.SaveAssets();
                        // Swaps the in-memory atlas for the imported asset, so ProcessMaterials
                        // gets an asset path to name the material from.
                        atlas = (AssetDatabase.LoadAssetAtPath(save, typeof(Texture2D)) as Texture2D);
                    }
                }else if(confirm == 2)
                {
                    ignoreAll = true;
                }
            }

            return atlas;
        }



    }

    /// <summary>
    /// Describes one material's texture for one property, along with the original submesh whose
    /// vertices PackTextures remaps into that texture's rect.
    /// </summary>
    public class TextureInfo
    {
        public Texture2D texture;
        public Vector2 tiling;
        public Vector2 offset;
        public int submeshIndex;
    }
}
