using UnityEngine;

namespace GameDrawEditor
{
	// Page views were reported to an analytics service; here they go to the log.
	public static class GameDrawAnalytics
	{
		public static void LogPage(string page)
		{
			Debug.Log(page);
		}
	}
}
