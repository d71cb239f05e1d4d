/*
 * Forwards the alert to a native Windows library with an empty title; the native function takes no
 * highlight argument, so highlightNegativeButton is not passed on.
 */
using System.Runtime.InteropServices;

public class NativeAlertWin : INativeAlert
{
	[DllImport("NativeAlertWin", EntryPoint = "NativeAlertShow")]
	private static extern void NativeAlertShow(string title,
											   string message,
											   string positiveButtonText,
											   string negativeButtonText,
											   NativeAlertCallbackButtonClicked cb);

	void INativeAlert.ShowAlert(string message,
								string positiveButtonText,
								string negativeButtonText,
								NativeAlertCallbackButtonClicked callback,
								bool highlightNegativeButton)
	{
		NativeAlertShow(string.Empty, message, positiveButtonText, negativeButtonText, callback);
	}
}
