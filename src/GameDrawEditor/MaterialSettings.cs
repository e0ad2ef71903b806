/*
 * Holds editor material settings: a main material, a translucent highlight material and a UV
 * overlay material, plus display flags, colours and a list of names. The constructor builds both
 * helper materials from one shader.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDrawEditor
{
    [System.Serializable]
    public class MaterialSettings
    {
        public Material material;
        public Material debugMaterial;
        public Material uvMaterial;
        public bool showTexture;
        public bool showUV = true;
        public bool customTextures;
        public Color uvColor = Color.cyan, debugColor = Color.magenta;
        public List<string> varNames = new List<string>();
        /// <summary>
        /// Field initializers have already set both colours, so debugColor gets alpha 0.3 before it
        /// is applied. Each material receives its colour under _Color, _Emission and _Ambient.
        /// </summary>
        public MaterialSettings()
        {
            varNames = new List<string>();
            this.debugColor.a = 0.3f;
            debugMaterial = new Material(Shader.Find("GameDraw/HighlightPlusNoCull"));
            debugMaterial.color = debugColor;
            debugMaterial.SetColor("_Color", debugMaterial.color);
            debugMaterial.SetColor("_Emission", debugMaterial.color);
            debugMaterial.SetColor("_Ambient", debugMaterial.color);

            uvMaterial = new Material(Shader.Find("GameDraw/HighlightPlusNoCull"));
            uvMaterial.color = uvColor;
            uvMaterial.SetColor("_Color", uvColor);
            uvMaterial.SetColor("_Emission", uvColor);
            uvMaterial.SetColor("_Ambient", uvColor);
        }

    }
}
