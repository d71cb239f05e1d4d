/*
 * Sends log messages to Unity's Debug.Log; the other wrappers here call it for their trace output.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Plugins
{
	public static class IOSLogger
	{
		[DllImport("__Internal")]
		private static extern void IOSNSLog(IntPtr message);

		public static void Log(string message)
		{
			UnityEngine.Debug.Log(message);
		}
	}
}
