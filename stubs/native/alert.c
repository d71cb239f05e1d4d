/*
 * Stand-in for the game's native alert plug-in: the iOS one, linked into the app as "__Internal"
 * (lib__Internal.so), and, built with NATIVE_ALERT_WIN, the Windows DLL NativeAlertWin
 * (libNativeAlertWin.so). The alert is printed; the host taps one of its buttons with
 * TapAlertButton, and the alert's callback answers that button's index.
 */
#include <stdio.h>

typedef void (*alert_callback)(int buttonIndex);

static alert_callback shown_callback;

__attribute__((constructor)) static void unbuffered_output(void)
{
	setvbuf(stdout, NULL, _IONBF, 0);
}

static void show(const char* message, const char* positive, const char* negative, alert_callback cb, int highlightNegative)
{
	printf("[alert] %s  [%s]%s  [%s]%s\n", message, positive, highlightNegative ? "" : "*", negative, highlightNegative ? "*" : "");
	shown_callback = cb;
}

#ifdef NATIVE_ALERT_WIN
void NativeAlertShow(const char* title, const char* message, const char* positive, const char* negative, alert_callback cb)
{
	show(message, positive, negative, cb, 0);
}
#else
void NativeAlertShow(const char* title, const char* message, const char* positive, const char* negative, alert_callback cb, int highlightNegative)
{
	show(message, positive, negative, cb, highlightNegative);
}
#endif

/* The user taps a button of the alert on screen: 0 the positive one, 1 the negative one. */
void TapAlertButton(int buttonIndex)
{
	alert_callback cb = shown_callback;
	shown_callback = NULL;
	if (cb)
	{
		cb(buttonIndex);
	}
}
