/*
 * Gives the screen width and height in pixels from Unity's Screen values, returning the same value
 * whether or not the app runs in the editor.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Plugins
{
	public static class IOSUIScreen
	{
		[DllImport("__Internal")]
		private static extern int IOSUIScreen_GetWidth();
		[DllImport("__Internal")]
		private static extern int IOSUIScreen_GetHeight();

		public static int GetWidth()
		{
			if (Application.isEditor)
			{
				return Screen.width;
			}
			else
			{
				return Screen.width;
			}
		}

		public static int GetHeight()
		{
			if (Application.isEditor)
			{
				return Screen.height;
			}
			else
			{
				return Screen.height;
			}
		}
	}
}
