/*
 * Declares contracts for a native two-button alert that reports the clicked button's index, and
 * for a deliberate crash.
 */
using Plugins.Utils;
using UnityAds;
using Billing;

public delegate void NativeAlertCallbackButtonClicked(int buttonIndex);

public interface INativeCrash
{
    void Crash();
}

public interface INativeAlert
{
    void ShowAlert(
            string message,
            string positiveButtonText,
            string negativeButtonText,
            NativeAlertCallbackButtonClicked callback,
            bool highlightNegativeButton
		);
}
