/*
 * Exercises the iOS-facing plugin classes, using NativeDevice calls to cause device-side events
 * such as taps, account changes, lifecycle changes and background expiry. Each test builds a
 * class, subscribes to its events, drives NativeDevice, then checks which events were raised and
 * in what order. Constructors that take a dispatcher get a => a(), so callbacks run inline and are
 * visible right after each call. IOSUIApplication.Instance and NativeDevice keep state between
 * tests, so notifications are cleared before they are scheduled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Audio;
using Billing;
using Leaderboards;
using Native;
using Plugins;
using UnityEngine;
using Xunit;

namespace NativePlugins.Tests
{
	public class IOSTests
	{
		[Fact]
		public void NativeAlertsOfIOSAndWindowsAnswerTheTappedButton()
		{
			var answers = new List<int>();
			// One delegate instance is passed to all three alerts. GC.KeepAlive keeps it reachable
			// until every tap has been delivered.
			NativeAlertCallbackButtonClicked callback = answers.Add;
			((INativeAlert)new NativeAlertIOS()).ShowAlert("Quit?", "Yes", "No", callback, true);
			NativeDevice.TapAlertButton(0);
			((INativeAlert)new NativeAlertIOS()).ShowAlert("Quit?", "Yes", "No", callback, false);
			NativeDevice.TapAlertButton(1);
			((INativeAlert)new NativeAlertWin()).ShowAlert("Quit?", "Yes", "No", callback, false);
			NativeDevice.TapWinAlertButton(1);
			GC.KeepAlive(callback);
			Assert.Equal(new[] { 0, 1, 1 }, answers);
		}

		[Fact]
		public void IOSAudioPlayerPlaysAStreamingAsset()
		{
			// The player gets a path relative to streamingAssetsPath, so a 16-byte file is placed
			// under a fresh folder. The missing file later must leave the player stopped rather
			// than throw.
			Application.streamingAssetsPath = EngineTests.NewFolder();
			Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "music"));
			File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "music", "menu.mp3"), new byte[16]);
			var player = new IOSAudioPlayer();
			player.Init();
			player.PlayMusic("music/menu.mp3", true, 0.8f);
			Assert.True(player.IsPlayingMusic);
			player.PauseMusic();
			Assert.False(player.IsPlayingMusic);
			player.ResumeMusic();
			player.SetMusicVolume(0.3f);
			Assert.True(player.IsPlayingMusic);
			player.StopMusic();
			Assert.False(player.IsPlayingMusic);
			player.PlayMusic("music/missing.mp3", true, 0.8f);
			Assert.False(player.IsPlayingMusic);
		}

		[Fact]
		public void GameCenterSignsInWithTheDevicesAccount()
		{
			NativeDevice.SetGameCenterAccount("G:1", "ann", "Ann", true);
			var gameCenter = new GameCenter(a => a());
			int changes = 0;
			gameCenter.AuthenticationChanged += () => changes++;
			gameCenter.AuthenticateWithoutUI();
			Assert.Equal(("G:1", "ann", "Ann", 1), (gameCenter.LocalPlayerId, gameCenter.LocalPlayerAlias, gameCenter.LocalPlayerDisplayName, changes));
			// Switching the device account while signed in updates the player without another
			// call. The counter goes from 1 to 3, so this switch raises AuthenticationChanged
			// twice.
			NativeDevice.SetGameCenterAccount("G:2", "bob", "Bob", true);
			Assert.Equal(("G:2", 3), (gameCenter.LocalPlayerId, changes));

			var signatures = new List<(bool Success, string Url, string Signature, string Salt, ulong Timestamp)>();
			gameCenter.IdentityVerificationSignatureGeneratedIos += (success, url, signature, salt, timestamp) => signatures.Add((success, url, signature, salt, timestamp));
			gameCenter.GenerateIdentityVerificationSignature();
			// The account is now unauthenticated, so the second signature request still raises the
			// event but with Success false, giving two entries.
			NativeDevice.SetGameCenterAccount("G:3", "cy", "Cy", false);
			Assert.False(gameCenter.IsAuthenticated);
			gameCenter.GenerateIdentityVerificationSignature();
			Assert.Equal(2, signatures.Count);
			Assert.True(signatures[0].Success);
			Assert.StartsWith("https://", signatures[0].Url);
			// After base64 decoding, the signature is 256 bytes and the salt is 4. The timestamp
			// is Unix milliseconds within the last minute.
			Assert.Equal((256, 4), (Convert.FromBase64String(signatures[0].Signature).Length, Convert.FromBase64String(signatures[0].Salt).Length));
			Assert.InRange((long)signatures[0].Timestamp, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 60000, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			Assert.False(signatures[1].Success);
			gameCenter.Dispose();

			// A silent sign-in here does not authenticate but sets HasLoginView. The UI sign-in
			// then completes and takes the device's current account, G:3.
			var withLogin = new GameCenter(a => a());
			withLogin.AuthenticateWithoutUI();
			Assert.True(withLogin.HasLoginView);
			bool completed = false;
			withLogin.AuthenticateWithUI(() => completed = true);
			Assert.True(completed);
			Assert.Equal("G:3", withLogin.LocalPlayerId);
			withLogin.Dispose();
		}

		[Fact]
		public void StoreIOSGivesPricesAndAnswersUnpaid()
		{
			NativeDevice.SetStoreProduct("gems", "0.99", "USD", "en_US");
			NativeDevice.SetStoreProduct("coins", "1.99", "USD", "en_US");
			var store = new StoreIOS(a => a());
			var events = new List<string>();
			store.ProductInfoReceived += (id, price) => events.Add(id + " " + price);
			store.LocaleLoaded += locale => events.Add("locale " + locale);
			store.PaymentFailed += (id, transaction, error) => events.Add(id + " " + (transaction ?? "no transaction") + " " + error);
			store.RestorePurchasesFinished += () => events.Add("restored");
			store.RequestPrices(new[] { "gems", "unknown", "coins" }, new[] { true, true, true });
			store.RequestPayment("gems");
			store.RestorePurchases();
			Assert.False(store.CanMakePayments());
			// The locale comes first, then prices in request order, with "unknown" skipped. The
			// payment fails with a null transaction and PaymentNotAllowed, matching
			// CanMakePayments being false.
			Assert.Equal(new[] { "locale en_US", "gems 0.99 USD", "coins 1.99 USD", "gems no transaction PaymentNotAllowed", "restored" }, events);
			store.Dispose();
		}

		[Fact]
		public void IOSBackgroundTasksExpireOnlyThoseStillRunning()
		{
			var tasks = new IOSBackgroundTasks();
			var expired = new List<uint>();
			// Each call returns an id, and the handler receives that id when the task expires.
			// Only the task not yet ended should be reported.
			uint ended = tasks.BeginBackgroundTask(expired.Add);
			uint running = tasks.BeginBackgroundTask(expired.Add);
			tasks.EndBackgroundTask(ended);
			NativeDevice.ExpireBackgroundTime();
			Assert.Equal(new[] { running }, expired);
		}

		/// <summary>
		/// The app id that the open-URL callback of IOSMyAppController compares with: the string
		/// literal in that method that is not a message.
		/// </summary>
		private static string AppIdThatTheCodeNames()
		{
			var method = typeof(IOSMyAppController).GetMethod("OnApplicationOpenURLCallback", BindingFlags.NonPublic | BindingFlags.Static);
			var il = method.GetMethodBody().GetILAsByteArray();
			// Finds each byte 0x72 that has 0x70 four bytes later and resolves the int after it as
			// a token in the method's module. Single throws unless exactly one resolved string has
			// no space.
			return Enumerable.Range(0, il.Length - 4)
				.Where(i => il[i] == 0x72 && il[i + 4] == 0x70)
				.Select(i => method.Module.ResolveString(BitConverter.ToInt32(il, i + 1)))
				.Single(s => !s.Contains(' '));
		}

		[Fact]
		public void IOSMyAppControllerRaisesTheAppsEvents()
		{
			var controller = new IOSMyAppController(a => a());
			var events = new List<string>();
			controller.ApplicationDidEnterBackground += () => events.Add("background");
			controller.ApplicationDidBecomeActive += () => events.Add("active");
			controller.ApplicationWillTerminate += () => events.Add("terminate");
			controller.ApplicationOpenedFromDA += () => events.Add("opened");
			controller.UserNotificationSettingsChanged += () => events.Add("settings");
			controller.ApplicationDidReceiveLocalNotification += json => events.Add(json);
			NativeDevice.EnterBackground();
			NativeDevice.BecomeActive();
			NativeDevice.Terminate();
			// Only an open from that app id returns true. The other source returns false but is
			// still recorded as the source application. This is why "opened" appears just once in
			// events.
			Assert.True(NativeDevice.OpenFromApp(AppIdThatTheCodeNames()));
			Assert.False(NativeDevice.OpenFromApp("com.example.browser"));
			Assert.Equal("com.example.browser", controller.GetOpenUrlSourceApplication());

			// Subscribing comes before delivery so the scheduled notification's userInfo reaches
			// ApplicationDidReceiveLocalNotification.
			controller.SubscribeToLocalNotifications();
			IOSUIApplication.Instance.CancelAllLocalNotifications();
			IOSUIApplication.Instance.ScheduleLocalNotification("{\"id\":\"daily\"}", "Come back", 60);
			NativeDevice.ChangeNotificationSettings();
			Assert.True(NativeDevice.DeliverLocalNotification());
			Assert.Equal(new[] { "background", "active", "terminate", "opened", "settings", "{\"id\":\"daily\"}" }, events);

			NativeDevice.SetLaunchLocalNotification("{\"id\":\"launch\"}");
			NativeDevice.SetSafeAreaInsets(1, 2, 3, 4);
			Assert.Equal("{\"id\":\"launch\"}", controller.GetLaunchLocalNotificationUserInfo());
			// The Edge values, in declared order, map to the insets 1 to 4 in the order
			// SetSafeAreaInsets received them.
			Assert.Equal(new[] { 1, 2, 3, 4 }, Enum.GetValues<IOSMyAppController.Edge>().Select(controller.GetSafeAreaInset));
		}

		[Fact]
		public void IOSUIApplicationKeepsLocalNotificationsAndTheBadge()
		{
			// The singleton is shared with other tests, so it is cleared before scheduling.
			var app = IOSUIApplication.Instance;
			app.CancelAllLocalNotifications();
			app.ScheduleLocalNotification("{\"kind\":\"energy\",\"day\":1}", "Energy is full", 60, 1);
			app.ScheduleLocalNotification("{\"kind\":\"bonus\",\"day\":2}", "Bonus", 120);
			// The spaced JSON still yields "energy", so values are read as JSON fields, not
			// matched as text.
			app.ScheduleLocalNotification("{ \"kind\" : \"energy\", \"day\" : 3 }", "Energy is full", 180);
			Assert.Equal("[\"energy\",\"bonus\",\"energy\"]", app.GetActiveLocalNotificationsUserInfoValues("kind"));
			app.CancelLocalNotification("kind", "energy");
			// Cancelling by kind removes both energy entries, leaving day 2. Numbers come back
			// unquoted.
			Assert.Equal("[2]", app.GetActiveLocalNotificationsUserInfoValues("day"));
			app.CancelAllLocalNotifications();
			Assert.Equal("[]", app.GetActiveLocalNotificationsUserInfoValues("day"));
			app.SetApplicationIconBadgeNumber(5);
			Assert.Equal(5, NativeDevice.BadgeNumber());
			Assert.True(app.CanOpenUrl("https://example.com"));
			Assert.False(app.CanOpenUrl("mailto:someone@example.com"));
		}

		[Fact]
		public void IOSAdSupportKeepsOneIdAndThereIsNoReceipt()
		{
			// The IDFA parses as a GUID and reads the same on every access.
			Assert.True(Guid.TryParse(IOSAdSupport.IDFA, out _));
			Assert.Equal(IOSAdSupport.IDFA, IOSAdSupport.IDFA);
			Assert.Null(IOSNSBundle.GetBase64EncodedAppStoreReceipt());
		}
	}
}
