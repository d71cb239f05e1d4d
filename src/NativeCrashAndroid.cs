/*
 * Invokes a NativeCrash Java method on the current Unity activity, releasing both JNI references
 * afterwards.
 */
using UnityEngine;

public class NativeCrashAndroid : INativeCrash
{
	public void Crash()
	{
		using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				activity.Call("NativeCrash");
			}
		}
	}
}
