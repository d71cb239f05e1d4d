/*
 * The host's controls of the native stand-ins under stubs/native (lib__Internal.so for iOS,
 * libNativeAlertWin.so for Windows): what a user or iOS does.
 */
namespace Native
{
	using System.Runtime.InteropServices;

	public static class NativeDevice
	{
		private const string IOS = "__Internal";

		/// <summary>
		/// The user taps a button of the alert on screen: 0 the positive one, 1 the negative one.
		/// </summary>
		[DllImport(IOS)]
		public static extern void TapAlertButton(int buttonIndex);

		[DllImport("NativeAlertWin", EntryPoint = "TapAlertButton")]
		public static extern void TapWinAlertButton(int buttonIndex);

		/// <summary>
		/// The device's Game Center account; playerId null for none.
		/// </summary>
		[DllImport(IOS)]
		public static extern void SetGameCenterAccount(string playerId, string alias, string displayName, bool signedIn);

		/// <summary>
		/// Puts a product into the App Store's catalogue, or replaces it.
		/// </summary>
		[DllImport(IOS)]
		public static extern void SetStoreProduct(string productId, string price, string currency, string locale);

		/// <summary>
		/// Whether the user clicks each ad shown from then on.
		/// </summary>
		[DllImport(IOS)]
		public static extern void SetUserClicksAds(bool clicks);

		[DllImport(IOS)]
		public static extern void ExpireBackgroundTime();

		[DllImport(IOS)]
		public static extern void EnterBackground();

		[DllImport(IOS)]
		public static extern void BecomeActive();

		[DllImport(IOS)]
		public static extern void Terminate();

		/// <summary>
		/// Another app opens this one; gives the app delegate's answer.
		/// </summary>
		[DllImport(IOS)]
		public static extern bool OpenFromApp(string sourceApplication);

		/// <summary>
		/// The scheduled local notification due first arrives; false when none is scheduled.
		/// </summary>
		[DllImport(IOS)]
		public static extern bool DeliverLocalNotification();

		[DllImport(IOS)]
		public static extern void SetLaunchLocalNotification(string userInfoJson);

		[DllImport(IOS)]
		public static extern void ChangeNotificationSettings();

		[DllImport(IOS)]
		public static extern void SetSafeAreaInsets(int left, int top, int right, int bottom);

		/// <summary>
		/// What the home screen shows as the app's badge.
		/// </summary>
		[DllImport(IOS)]
		public static extern int BadgeNumber();
	}
}
