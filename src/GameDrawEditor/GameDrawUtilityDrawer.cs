/*
 * Builds a new list holding one inst3D made through Activator, stores it in the static utilities
 * field and returns that same list.
 */
using UnityEngine;
using System.Collections.Generic;
namespace GameDrawEditor
{
	public static class GameDrawUtilityDrawer
	{
		
		public static List<GameDrawUtility> utilities;
		
		public static List<GameDrawUtility> GetUtilities()
		{
			List<GameDrawUtility> ulist = new List<GameDrawUtility>();
			
			GameDrawUtility u = (GameDrawUtility)System.Activator.CreateInstance(typeof(inst3D));
			ulist.Add(u);

			// Each call replaces the cached list with a fresh one.
			utilities = ulist;
			
			return ulist;
		}

	}
}
