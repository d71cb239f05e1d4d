/*
 * Passes the alert to a native iOS function linked into the app, with an empty title. The callback
 * is marshalled as a delegate, and the native side invokes it with the chosen button.
 */
using System.Runtime.InteropServices;

public class NativeAlertIOS : INativeAlert
{
	[DllImport("__Internal", EntryPoint = "NativeAlertShow")]
	private static extern void NativeAlertShow(string title,
											   string message,
											   string positiveButtonText,
											   string negativeButtonText,
											   NativeAlertCallbackButtonClicked cb,
											   bool highlightNegativeButton);

	void INativeAlert.ShowAlert(string message,
								string positiveButtonText,
								string negativeButtonText,
								NativeAlertCallbackButtonClicked callback,
								bool highlightNegativeButton)
	{
		NativeAlertShow(string.Empty, message, positiveButtonText, negativeButtonText, callback, highlightNegativeButton);
	}
}
