/*
 * Stand-in for android.app.AlertDialog and its Builder: show puts the dialog on the stand-in
 * screen, printed; the host taps one of its buttons, and the button's listener is called, or
 * dismisses a cancelable one with the back button, and its cancel listener is called.
 */
namespace Android
{
	using System;
	using UnityEngine;

	public class AlertDialog
	{
		public const int BUTTON_POSITIVE = -1;
		public const int BUTTON_NEGATIVE = -2;

		/// <summary>
		/// The dialog on screen, or null.
		/// </summary>
		public static AlertDialog OnScreen;

		private AndroidJavaProxy positiveListener;
		private AndroidJavaProxy negativeListener;
		private AndroidJavaProxy cancelListener;
		private bool cancelable;

		public string Message { get; private set; }

		public string PositiveButtonText { get; private set; }

		public string NegativeButtonText { get; private set; }

		public void Tap(int which)
		{
			OnScreen = null;
			var listener = which == BUTTON_POSITIVE ? positiveListener : negativeListener;
			listener.Invoke("onClick", new object[] { this, which });
		}

		public void PressBack()
		{
			if (cancelable)
			{
				OnScreen = null;
				cancelListener?.Invoke("onCancel", new object[] { this });
			}
		}

		public class Builder
		{
			private readonly AlertDialog dialog = new AlertDialog();

			public Builder(Activity activity)
			{
			}

			public Builder setMessage(string message)
			{
				dialog.Message = message;
				return this;
			}

			public Builder setCancelable(bool cancelable)
			{
				dialog.cancelable = cancelable;
				return this;
			}

			public Builder setOnCancelListener(AndroidJavaProxy listener)
			{
				dialog.cancelListener = listener;
				return this;
			}

			public Builder setPositiveButton(string text, AndroidJavaProxy listener)
			{
				dialog.PositiveButtonText = text;
				dialog.positiveListener = listener;
				return this;
			}

			public Builder setNegativeButton(string text, AndroidJavaProxy listener)
			{
				dialog.NegativeButtonText = text;
				dialog.negativeListener = listener;
				return this;
			}

			public AlertDialog show()
			{
				Console.WriteLine("[dialog] {0}  [{1}]  [{2}]", dialog.Message, dialog.PositiveButtonText, dialog.NegativeButtonText);
				OnScreen = dialog;
				return dialog;
			}
		}
	}
}
