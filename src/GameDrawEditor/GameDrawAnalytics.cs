using UnityEngine;

namespace GameDrawEditor
{
	/// <summary>
	/// Stand-in for the analytics service that page views were reported to (not rebuilt): the page name goes to the log.
	/// </summary>
	public static class GameDrawAnalytics
	{
		public static void LogPage(string page)
		{
			Debug.Log(page);
		}
	}
}
