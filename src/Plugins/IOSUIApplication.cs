using System;
using System.Runtime.InteropServices;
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
		}

		public void CancelAllLocalNotifications()
		{
		}

		public void ScheduleLocalNotification(string userInfoJson, string alertBody, float afterSeconds, int applicationIconBadgeNumber = 0)
		{
		}

		public void PrintLocalNotifications()
		{
		}

		public bool IsApplicationStateInactive()
		{
			return false;
		}

		public bool CanOpenUrl(string url)
		{
			return false;
		}

		public void OpenUrl(string url)
		{
		}

		public void CancelLocalNotification(string userInfoKey, string userInfoValue)
		{
		}

		public string GetActiveLocalNotificationsUserInfoValues(string userInfoKey)
		{
			return "[]";
		}
	}
}
