/*
 * Forwards Crash to a native NativeCrash function linked into the iOS app.
 */
using System.Runtime.InteropServices;

public class NativeCrashIOS : INativeCrash
{
	[DllImport("__Internal", EntryPoint = "NativeCrash")]
	private static extern void NativeCrash();

	void INativeCrash.Crash()
	{
		NativeCrash();
	}
}
