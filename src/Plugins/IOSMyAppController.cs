/*
 * Relays iOS application lifecycle, notification and open-URL events from native code to managed
 * events. The constructor records the current thread as the main thread and registers the
 * background, active, terminate and open-URL callbacks; the two notification callbacks are
 * registered only when SubscribeToLocalNotifications is called. Lifecycle events are raised
 * synchronously on the calling thread, while notification events are queued through the supplied
 * beginInvokeOnMainThread action. Static callbacks reach the object through the instance field, so
 * the last constructed controller receives them. Dispose clears the lifecycle, settings and
 * open-URL events.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

namespace Plugins
{
	public class IOSMyAppController : IDisposable
	{
		/// <summary>
		/// Values 0 to 3, in declaration order, are passed as the native side index; e.g. Top
		/// becomes 1.
		/// </summary>
		public enum Edge
		{
			Left,
			Top,
			Right,
			Bottom
		}

		public delegate void UserNotificationSettingsCallback();
		public delegate void ApplicationDidReceiveLocalNotificationCallbackNative(IntPtr userInfoJson);
		public delegate void ApplicationDidEnterBackgroundCallback();
		public delegate void ApplicationDidBecomeActiveCallback();
		public delegate void ApplicationWillTerminateCallback();
		/// <summary>
		/// Returns whether the URL open was handled; the pointer is either the UTF-8 identifier of
		/// the opening application or zero.
		/// </summary>
		public delegate bool ApplicationOpenUrlCallback(IntPtr sourceApplication);

		private static IOSMyAppController instance = null;

		public event Action UserNotificationSettingsChanged = new Action(() => { });
		public event Action<string> ApplicationDidReceiveLocalNotification = new Action<string>((string s) => { });
		public event Action ApplicationDidEnterBackground = new Action(() => { });
		public event Action ApplicationDidBecomeActive = new Action(() => { });
		public event Action ApplicationWillTerminate = new Action(() => { });

		public event Action ApplicationOpenedFromDA = new Action(() => { });

		[DllImport("__Internal")]
		private static extern void IOSSetUserNotificationSettingsCallback(UserNotificationSettingsCallback cb);
		[DllImport("__Internal")]
		private static extern void IOSSetApplicationDidReceiveLocalNotificationCallback(ApplicationDidReceiveLocalNotificationCallbackNative cb);

		[DllImport("__Internal")]
		private static extern void IOSSetApplicationDidEnterBackgroundCallback(ApplicationDidEnterBackgroundCallback cb);

		[DllImport("__Internal")]
		private static extern void IOSSetApplicationDidBecomeActiveCallback(ApplicationDidBecomeActiveCallback cb);

		[DllImport("__Internal")]
		private static extern void IOSSetApplicationWillTerminateCallback(ApplicationWillTerminateCallback cb);

		[DllImport("__Internal")]
		private static extern IntPtr IOSGetLaunchLocalNotificationUserInfo();

		[DllImport("__Internal")]
		private static extern void IOSSetApplicationOpenURLCallback(ApplicationOpenUrlCallback cb);

		[DllImport("__Internal")]
		private static extern IntPtr IOSGetSourceApplication();

		[DllImport("__Internal")]
		private static extern int IOSGetSafeAreaInset(int sideIndex);

		private readonly Action<Action> beginInvokeOnMainThread;

		/// <summary>
		/// Thread id of the constructor's caller, checked by OnApplicationOpenURLCallback.
		/// </summary>
		private readonly int mainThreadId;

		public IOSMyAppController(Action<Action> beginInvokeOnMainThread)
		{
			instance = this;
			this.mainThreadId = Thread.CurrentThread.ManagedThreadId;
			this.beginInvokeOnMainThread = beginInvokeOnMainThread;
			IOSSetApplicationDidEnterBackgroundCallback(OnApplicationDidEnterBackground);
			IOSSetApplicationDidBecomeActiveCallback(OnApplicationDidBecomeActive);
			IOSSetApplicationWillTerminateCallback(OnApplicationWillTerminate);
			IOSSetApplicationOpenURLCallback(OnApplicationOpenURLCallback);
		}

		private static void Log(string message)
		{
			IOSLogger.Log(message);
		}

		[AOT.MonoPInvokeCallback(typeof(UserNotificationSettingsCallback))]
		private static void OnUserNotificationSettingsChanged()
		{
			instance.beginInvokeOnMainThread(() =>
			{
				instance.UserNotificationSettingsChanged();
			});
		}

		/// <summary>
		/// A zero pointer becomes a null string, so subscribers can tell a notification without
		/// user info from one that has it; the string is copied before the action is queued.
		/// </summary>
		[AOT.MonoPInvokeCallback(typeof(ApplicationDidReceiveLocalNotificationCallbackNative))]
		private static void OnApplicationDidReceiveLocalNotification(IntPtr userInfoJson)
		{
			string userInfoJsonStr = userInfoJson != IntPtr.Zero ? Plugins.Utils.StringUtils.GetStringFromNativeUtf8(userInfoJson) : null;
			instance.beginInvokeOnMainThread(() =>
			{
				instance.ApplicationDidReceiveLocalNotification(userInfoJsonStr);
			});
		}

		/// <summary>
		/// Runs subscribers directly on the native caller's thread, not through the dispatcher, so
		/// their work finishes before this callback returns.
		/// </summary>
		[AOT.MonoPInvokeCallback(typeof(ApplicationDidEnterBackgroundCallback))]
		private static void OnApplicationDidEnterBackground()
		{
			Log("IOSMyAppController.OnApplicationDidEnterBackground begin");
			instance.ApplicationDidEnterBackground();
			Log("IOSMyAppController.OnApplicationDidEnterBackground end");
		}

		[AOT.MonoPInvokeCallback(typeof(ApplicationDidBecomeActiveCallback))]
		private static void OnApplicationDidBecomeActive()
		{
			Log("IOSMyAppController.OnApplicationDidBecomeActive begin");
			instance.ApplicationDidBecomeActive();
			Log("IOSMyAppController.OnApplicationDidBecomeActive end");
		}

		[AOT.MonoPInvokeCallback(typeof(ApplicationWillTerminateCallback))]
		private static void OnApplicationWillTerminate()
		{
			Log("IOSMyAppController.OnApplicationWillTerminate begin");
			instance.ApplicationWillTerminate();
			Log("IOSMyAppController.OnApplicationWillTerminate end");
		}

		/// <summary>
		/// Must run on the thread that created the controller, otherwise it throws. It returns true
		/// and raises ApplicationOpenedFromDA only when the source application equals one fixed
		/// identifier; a zero pointer or any other value returns false.
		/// </summary>
		[AOT.MonoPInvokeCallback(typeof(ApplicationOpenUrlCallback))]
		private static bool OnApplicationOpenURLCallback(IntPtr sourceApplication)
		{
			if (Thread.CurrentThread.ManagedThreadId != instance.mainThreadId)
			{
				throw new Exception("OnApplicationOpenURLCallback current thread is not main");
			}

			var sourceApplicationStr = sourceApplication != IntPtr.Zero ? Plugins.Utils.StringUtils.GetStringFromNativeUtf8(sourceApplication) : null;
			if ("com.torralio.deadahead".Equals(sourceApplicationStr))
			{
				instance.ApplicationOpenedFromDA();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Setting the events to null also drops their initial no-op handlers.
		/// </summary>
		public void Dispose()
		{
			UserNotificationSettingsChanged = null;
			ApplicationDidEnterBackground = null;
			ApplicationDidBecomeActive = null;
			ApplicationWillTerminate = null;

			ApplicationOpenedFromDA = null;

			Log("IOSMyAppController.Dispose done");
		}

		/// <summary>
		/// Registers the settings-change and local-notification callbacks; neither event is raised
		/// before this call.
		/// </summary>
		public void SubscribeToLocalNotifications()
		{
			IOSSetUserNotificationSettingsCallback(OnUserNotificationSettingsChanged);
			IOSSetApplicationDidReceiveLocalNotificationCallback(OnApplicationDidReceiveLocalNotification);
		}

		public string GetLaunchLocalNotificationUserInfo()
		{
			return Plugins.Utils.StringUtils.GetStringFromNativeUtf8(IOSGetLaunchLocalNotificationUserInfo());
		}

		public string GetOpenUrlSourceApplication()
		{
			return Plugins.Utils.StringUtils.GetStringFromNativeUtf8(IOSGetSourceApplication());
		}

		/// <summary>
		/// Passes the edge as its enum integer and returns the native inset value unchanged.
		/// </summary>
		public int GetSafeAreaInset(Edge edge)
		{
			return IOSGetSafeAreaInset((int)edge);
		}
	}
}
