/*
 * Plays the game's part once on each platform: it creates the classes that a game picks on
 * Android, iOS, Windows and in the editor, calls each once and prints what comes back. As the
 * device's user it taps and signs in through the stand-ins' controls. With the arguments
 * "crash android" or "crash ios" it crashes the process instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android;
using Audio;
using Billing;
using Leaderboards;
using Native;
using Plugins;
using Plugins.Utils;
using UnityAds;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Actions waiting for the main thread. The plugins post through BeginInvokeOnMainThread, so
	/// what they post runs only when Frame drains this queue.
	/// </summary>
	private static readonly Queue<Action> mainThreadQueue = new Queue<Action>();

	private static void BeginInvokeOnMainThread(Action action)
	{
		mainThreadQueue.Enqueue(action);
	}

	/// <summary>
	/// Runs what is queued for the main thread, as a frame would.
	/// </summary>
	private static void Frame()
	{
		// Count is checked on every pass, so an action that posts another one gets it run in the
		// same Frame.
		while (mainThreadQueue.Count > 0)
		{
			mainThreadQueue.Dequeue()();
		}
	}

	public static int Main(string[] args)
	{
		// The arguments are joined with spaces, so "crash android" matches whether given as two
		// arguments or one. Any other input, including none, runs the platform tour below.
		switch (string.Join(" ", args))
		{
			case "crash android":
				new NativeCrashAndroid().Crash();
				return 1;
			case "crash ios":
				((INativeCrash)new NativeCrashIOS()).Crash();
				return 1;
		}

		var assets = Path.Combine(AppContext.BaseDirectory, "Assets");
		// CreateDirectory also returns a folder that already exists, so a second run reuses
		// PersistentData.
		Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "PersistentData")).FullName;
		Application.streamingAssetsPath = assets;
		AssetManager.AssetsPath = assets;
		(Screen.width, Screen.height) = (1170, 2532);
		// Shared by all four alerts. On Android, Stay arrives as 1 and Leave as 0.
		NativeAlertCallbackButtonClicked answered = button => Console.WriteLine("answered button " + button);

		Console.WriteLine("== Android");
		INativeAlert alert = new NativeAlertAndroid();
		alert.ShowAlert("Leave the battle?", "Leave", "Stay", answered, false);
		AlertDialog.OnScreen.Tap(AlertDialog.BUTTON_NEGATIVE);
		PlayMusic(new AndroidAudioPlayer());
		(TorralioPlayGamesService.AccountPlayerId, TorralioPlayGamesService.AccountDisplayName) = ("g-1001", "Ann");
		var playGames = new GooglePlayGames(BeginInvokeOnMainThread, () => DateTime.UtcNow);
		playGames.AuthenticateWithUI(() => Console.WriteLine("Play Games player: " + playGames.LocalPlayerDisplayName));
		// Runs whatever the sign-in posted to the main thread before the id token is requested.
		Frame();
		// No Frame follows directly, so if this callback is posted it prints during ShowAds'
		// Frame. Without a signed-in player the token is empty and prints 0 characters.
		playGames.GetIdToken(token => Console.WriteLine("id token of " + token.Length + " characters"));
		ShowAds(new UnityAdsAndroid(BeginInvokeOnMainThread));
		Console.WriteLine("package signature accepted: " + AndroidSignChecker.CheckPackageSign());

		Console.WriteLine("== iOS");
		alert = new NativeAlertIOS();
		alert.ShowAlert("Leave the battle?", "Leave", "Stay", answered, true);
		NativeDevice.TapAlertButton(0);
		PlayMusic(new IOSAudioPlayer());
		// Signed in on the device before AuthenticateWithoutUI, so the silent sign-in has an
		// account to find.
		NativeDevice.SetGameCenterAccount("G:1001", "ann", "Ann", true);
		var gameCenter = new GameCenter(BeginInvokeOnMainThread);
		gameCenter.AuthenticationChanged += () => Console.WriteLine("Game Center player: " + gameCenter.LocalPlayerAlias);
		gameCenter.AuthenticateWithoutUI();
		Frame();
		NativeDevice.SetStoreProduct("gems", "0.99", "USD", "en_US");
		var store = new StoreIOS(BeginInvokeOnMainThread);
		store.ProductInfoReceived += (id, price) => Console.WriteLine("price of " + id + ": " + price);
		// Only failures are printed, so a payment that goes through prints nothing.
		store.PaymentFailed += (id, transaction, error) => Console.WriteLine("payment for " + id + ": " + error);
		store.RequestPrices(new[] { "gems" }, new[] { true });
		store.RequestPayment("gems");
		Frame();
		ShowAds(new UnityAdsIOS(BeginInvokeOnMainThread));
		new IOSBackgroundTasks().BeginBackgroundTask(id => Console.WriteLine("background task " + id + " expired"));
		var controller = new IOSMyAppController(BeginInvokeOnMainThread);
		controller.ApplicationDidEnterBackground += () => Console.WriteLine("app entered the background");
		controller.ApplicationDidBecomeActive += () => Console.WriteLine("app became active");
		controller.ApplicationDidReceiveLocalNotification += json => Console.WriteLine("notification arrived: " + json);
		// Subscribed before the device events below, so a delivered notification reaches the
		// handler.
		controller.SubscribeToLocalNotifications();
		var application = IOSUIApplication.Instance;
		application.ScheduleLocalNotification("{\"kind\":\"energy\"}", "Energy is full", 3600, 1);
		application.ScheduleLocalNotification("{\"kind\":\"bonus\"}", "Daily bonus", 86400);
		application.PrintLocalNotifications();
		Console.WriteLine("notifications listed by kind: " + application.GetActiveLocalNotificationsUserInfoValues("kind"));
		// Simulates, in order: entering the background, background time expiring, a notification
		// arriving, becoming active and being opened from another app. Whatever the controller
		// posts runs at the Frame below.
		NativeDevice.EnterBackground();
		NativeDevice.ExpireBackgroundTime();
		NativeDevice.DeliverLocalNotification();
		NativeDevice.BecomeActive();
		NativeDevice.OpenFromApp("com.example.browser");
		Frame();
		Console.WriteLine("advertising id: " + IOSAdSupport.IDFA);
		Console.WriteLine("App Store receipt: " + (IOSNSBundle.GetBase64EncodedAppStoreReceipt() ?? "none"));
		IOSLogger.Log("screen: " + IOSUIScreen.GetWidth() + "x" + IOSUIScreen.GetHeight());

		Console.WriteLine("== Windows");
		alert = new NativeAlertWin();
		alert.ShowAlert("Leave the battle?", "Leave", "Stay", answered, false);
		NativeDevice.TapWinAlertButton(1);

		Console.WriteLine("== Editor");
		var editorGameCenter = new GameCenterStub();
		editorGameCenter.AuthenticateWithUI(() => Console.WriteLine("editor player: " + editorGameCenter.LocalPlayerAlias));
		alert = new NativeAlertDummy();
		alert.ShowAlert("Leave the battle?", "Leave", "Stay", answered, false);
		return 0;
	}

	/// <summary>
	/// Same steps on both platforms: Init before PlayMusic, a looping track at volume 0.8, then
	/// stop.
	/// </summary>
	private static void PlayMusic(IAudioPlayer music)
	{
		music.Init();
		music.PlayMusic("music.wav", true, 0.8f);
		Console.WriteLine("music playing: " + music.IsPlayingMusic);
		music.StopMusic();
	}

	private static void ShowAds(IUnityAds ads)
	{
		// Handlers are attached before Initialize, because Initialize can report placements as
		// ready straight away.
		ads.AdReady += placement => Console.WriteLine("ad ready: " + placement);
		ads.AdStarted += placement => Console.WriteLine("ad started: " + placement);
		ads.AdFinished += (placement, shown) => Console.WriteLine("ad finished: " + placement + ", shown " + shown);
		ads.Initialize("1234567", true);
		ads.ShowAd("rewardedVideo");
		Frame();
		Console.WriteLine("pending reward: " + (ads.GetPendingRewardPlacementId() ?? "none"));
	}
}
