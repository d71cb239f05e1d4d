/*
 * Wraps native UIApplication functions behind one eagerly created instance reached through
 * Instance; the private constructor prevents any other instance. Each method that takes strings
 * allocates UTF-8 native copies with StringUtils, makes the native call and frees the copies
 * afterwards, so native code holds that memory only for the duration of the call. Results that
 * come back as native strings are converted to managed strings before the argument memory is
 * freed.
 */
using System;
using System.Runtime.InteropServices;
using Plugins.Utils;
using UnityEngine;

namespace Plugins
{
	public class IOSUIApplication
	{
		private static IOSUIApplication instance = new IOSUIApplication();

		[DllImport("__Internal")]
		private static extern void IOSUIApplication_SetApplicationIconBadgeNumber(int applicationIconBadgeNumber);
		[DllImport("__Internal")]
		private static extern void IOSUIApplication_CancelAllLocalNotifications();
		[DllImport("__Internal")]
		private static extern void IOSUIApplication_ScheduleLocalNotification(IntPtr userInfoJson, IntPtr alertBody, float afterSeconds, int applicationIconBadgeNumber);
		[DllImport("__Internal")]
		private static extern void IOSUIApplication_PrintLocalNotifications();
		[DllImport("__Internal")]
		private static extern bool IOSUIApplication_IsApplicationStateInactive();
		[DllImport("__Internal")]
		private static extern bool IOSUIApplication_CanOpenUrl(IntPtr url);
		[DllImport("__Internal")]
		private static extern void IOSUIApplication_OpenUrl(IntPtr url);
		[DllImport("__Internal")]
		private static extern void IOSUIApplication_CancelLocalNotification(IntPtr userInfoKey, IntPtr userInfoValue);
		[DllImport("__Internal")]
		private static extern IntPtr IOSUIApplication_GetActiveLocalNotificationsUserInfoValues(IntPtr userInfoKey);

		private IOSUIApplication()
		{
		}

		public static IOSUIApplication Instance
		{
			get
			{
				return instance;
			}
		}

		public void SetApplicationIconBadgeNumber(int applicationIconBadgeNumber)
		{
			IOSUIApplication_SetApplicationIconBadgeNumber(applicationIconBadgeNumber);
		}

		public void CancelAllLocalNotifications()
		{
			IOSUIApplication_CancelAllLocalNotifications();
		}

		/// <summary>
		/// Schedules a notification afterSeconds from now with the given body and user-info JSON;
		/// the badge number defaults to 0 when omitted.
		/// </summary>
		public void ScheduleLocalNotification(string userInfoJson, string alertBody, float afterSeconds, int applicationIconBadgeNumber = 0)
		{
			IntPtr userInfoJsonPtr = StringUtils.AllocNativeUtf8FromString(userInfoJson);
			IntPtr alertBodyPtr = StringUtils.AllocNativeUtf8FromString(alertBody);
			IOSUIApplication_ScheduleLocalNotification(userInfoJsonPtr, alertBodyPtr, afterSeconds, applicationIconBadgeNumber);
			Marshal.FreeHGlobal(userInfoJsonPtr);
			Marshal.FreeHGlobal(alertBodyPtr);
		}

		public void PrintLocalNotifications()
		{
			IOSUIApplication_PrintLocalNotifications();
		}

		public bool IsApplicationStateInactive()
		{
			return IOSUIApplication_IsApplicationStateInactive();
		}

		/// <summary>
		/// Stores the native result in a local first, so the URL copy can be freed before the
		/// result is returned.
		/// </summary>
		public bool CanOpenUrl(string url)
		{
			IntPtr urlPtr = StringUtils.AllocNativeUtf8FromString(url);
			bool canOpenUrl = IOSUIApplication_CanOpenUrl(urlPtr);
			Marshal.FreeHGlobal(urlPtr);
			return canOpenUrl;
		}

		public void OpenUrl(string url)
		{
			IntPtr urlPtr = StringUtils.AllocNativeUtf8FromString(url);
			IOSUIApplication_OpenUrl(urlPtr);
			Marshal.FreeHGlobal(urlPtr);
		}

		/// <summary>
		/// Passes a user-info key and value to native code and frees both copies after the call.
		/// </summary>
		public void CancelLocalNotification(string userInfoKey, string userInfoValue)
		{
			IntPtr userInfoKeyPtr = StringUtils.AllocNativeUtf8FromString(userInfoKey);
			IntPtr userInfoValuePtr = StringUtils.AllocNativeUtf8FromString(userInfoValue);
			IOSUIApplication_CancelLocalNotification(userInfoKeyPtr, userInfoValuePtr);
			Marshal.FreeHGlobal(userInfoKeyPtr);
			Marshal.FreeHGlobal(userInfoValuePtr);
		}

		/// <summary>
		/// The returned native string is read before the key copy is freed, so the key stays valid
		/// for the whole native call.
		/// </summary>
		public string GetActiveLocalNotificationsUserInfoValues(string userInfoKey)
		{
			IntPtr userInfoKeyPtr = StringUtils.AllocNativeUtf8FromString(userInfoKey);
			string values = StringUtils.GetStringFromNativeUtf8(IOSUIApplication_GetActiveLocalNotificationsUserInfoValues(userInfoKeyPtr));
			Marshal.FreeHGlobal(userInfoKeyPtr);
			return values;
		}
	}
}
