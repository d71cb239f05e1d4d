/*
 * Stand-in for the Unity engine's UnityEngine.Application and UnityEngine.Screen: the folders and
 * the screen's size are set by the host; the code runs as on a device, not in the editor.
 */
namespace UnityEngine
{
	using System.IO;

	public static class Application
	{
		public static string persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "persistentDataPath")).FullName;

		public static string streamingAssetsPath;

		public static bool isEditor
		{
			get { return false; }
		}
	}

	public static class Screen
	{
		public static int width;

		public static int height;
	}
}
