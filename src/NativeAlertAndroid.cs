/*
 * Shows a two-button Android AlertDialog built through JNI and reports the choice as 0 for the
 * positive button and 1 for the negative button or a cancel. The builder is set up on the calling
 * thread and shown on the UI thread through runOnUiThread. One click handler serves both buttons
 * and is reused by the cancel handler, and it releases the activity and builder references after
 * reporting.
 */
using UnityEngine;

public class NativeAlertAndroid : INativeAlert
{
	private class DialogOnClickHandler : AndroidJavaProxy
	{
		/// <summary>
		/// Kept so the Java references can be disposed once the dialog is answered.
		/// </summary>
		private AndroidJavaObject activity;
		private AndroidJavaObject builder;
		private NativeAlertCallbackButtonClicked callback;

		public DialogOnClickHandler(AndroidJavaObject activity, AndroidJavaObject builder, NativeAlertCallbackButtonClicked callback) : base("android.content.DialogInterface$OnClickListener")
		{
			this.activity = activity;
			this.builder = builder;
			this.callback = callback;
		}

		public void onClick(AndroidJavaObject dialog, int which)
		{
			Debug.LogFormat("onClick. which={0}", which);
			// Maps Android button codes to the callback's convention: Positive (-1) gives 0, and
			// any other code, including Negative (-2), gives 1.
			this.callback(which == Positive ? 0 : 1);
			this.activity.Dispose();
			this.builder.Dispose();
		}
	}

	private class DialogOnCancelHandler : AndroidJavaProxy
	{
		private DialogOnClickHandler onClickHandler;

		public DialogOnCancelHandler(DialogOnClickHandler onClickHandler) : base("android.content.DialogInterface$OnCancelListener")
		{
			this.onClickHandler = onClickHandler;
		}

		// Back button or a tap outside the dialog: answered as the negative button.
		public void onCancel(AndroidJavaObject dialog)
		{
			this.onClickHandler.onClick(dialog, Negative);
		}
	}

	/// <summary>
	/// Values of Android's DialogInterface BUTTON_POSITIVE and BUTTON_NEGATIVE constants.
	/// </summary>
	private const int Positive = -1;
	private const int Negative = -2;

	public void ShowAlert(string message,
						  string positiveButtonText,
						  string negativeButtonText,
						  NativeAlertCallbackButtonClicked callback,
						  bool highlightNegativeButton)
	{
		AndroidJavaObject activity;
		using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		}
		var builder = new AndroidJavaObject("android.app.AlertDialog$Builder", new object[] { activity });
		var onClickHandler = new DialogOnClickHandler(activity, builder, callback);
		builder.Call<AndroidJavaObject>("setMessage", new object[] { message });
		// Cancelable, so the back button or a tap outside the dialog ends in the cancel handler.
		builder.Call<AndroidJavaObject>("setCancelable", new object[] { true });
		builder.Call<AndroidJavaObject>("setPositiveButton", new object[] { positiveButtonText, onClickHandler});
		builder.Call<AndroidJavaObject>("setNegativeButton", new object[] { negativeButtonText, onClickHandler });
		builder.Call<AndroidJavaObject>("setOnCancelListener", new object[] { new DialogOnCancelHandler(onClickHandler) });

		// Android views must be shown on the UI thread, so only the final show call is posted
		// there.
		activity.Call("runOnUiThread", new object[] { new AndroidJavaRunnable(() => {
			builder.Call<AndroidJavaObject>("show", new object[] { });
		}) });
	}
}
