using UnityEngine;

public class NativeCrashAndroid : INativeCrash
{
	public void Crash()
	{
		using (var UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (var activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				activity.Call("NativeCrash");
			}
		}
	}
}
