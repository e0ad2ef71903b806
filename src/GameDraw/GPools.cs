using System.Collections.Generic;
using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// Shared lookups: Shaders["name"] finds a shader once and keeps it.
	/// </summary>
	public static class GPools
	{
		public static readonly ShaderPool Shaders = new ShaderPool();

		public class ShaderPool
		{
			readonly Dictionary<string, Shader> pool = new Dictionary<string, Shader>();

			public Shader this[string name]
			{
				get
				{
					Shader shader;
					if (!pool.TryGetValue(name, out shader) || shader == null)
						pool[name] = shader = Shader.Find(name);
					return shader;
				}
			}
		}
	}
}
