// Stand-in for Unity's UnityEditorInternal namespace: Macros (to reach the editor assembly) and the console's LogEntries (the host, Unity, cannot run here).
namespace UnityEditorInternal
{
	public sealed class Macros
	{
	}

	// The console here is standard output, which cannot be cleared.
	public sealed class LogEntries
	{
		public static void Clear() { }
	}
}
