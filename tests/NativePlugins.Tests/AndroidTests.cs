using System;
using System.Collections.Generic;
using System.IO;
using Android;
using Audio;
using Leaderboards;
using Native;
using Plugins.Utils;
using UnityAds;
using Xunit;

namespace NativePlugins.Tests
{
	public class AndroidTests
	{
		[Fact]
		public void NativeAlertAndroidAnswersTheTappedButton()
		{
			INativeAlert alert = new NativeAlertAndroid();
			var answers = new List<int>();
			// Positive and then negative answer 0 and 1. Back on the third dialog also answers 1,
			// even though ShowAlert was given false, so the expected list is 0, 1, 1.
			foreach (var which in new[] { AlertDialog.BUTTON_POSITIVE, AlertDialog.BUTTON_NEGATIVE })
			{
				alert.ShowAlert("Leave the battle?", "Leave", "Stay", answers.Add, false);
				var dialog = AlertDialog.OnScreen;
				Assert.Equal(("Leave the battle?", "Leave", "Stay"), (dialog.Message, dialog.PositiveButtonText, dialog.NegativeButtonText));
				dialog.Tap(which);
			}
			alert.ShowAlert("Leave the battle?", "Leave", "Stay", answers.Add, false);
			AlertDialog.OnScreen.PressBack();
			Assert.Equal(new[] { 0, 1, 1 }, answers);
		}

		[Fact]
		public void AndroidAudioPlayerPlaysAnAsset()
		{
			AssetManager.AssetsPath = EngineTests.NewFolder();
			File.WriteAllBytes(Path.Combine(AssetManager.AssetsPath, "menu.ogg"), new byte[16]);
			File.WriteAllBytes(Path.Combine(AssetManager.AssetsPath, "battle.ogg"), new byte[16]);
			var player = new AndroidAudioPlayer();
			Assert.False(player.IsPlayingMusic);
			// Pausing before Init, with nothing playing, must not throw.
			player.PauseMusic();

			player.Init();
			player.PlayMusic("menu.ogg", true, 0.5f);
			// Captured only once. DataSource later ends in battle.ogg on this same object, which
			// shows the plugin reuses one MediaPlayer.
			var output = MediaPlayer.Last;
			Assert.True(player.IsPlayingMusic);
			Assert.Equal((true, 0.5f, 0.5f), (output.Looping, output.LeftVolume, output.RightVolume));
			player.PauseMusic();
			Assert.False(player.IsPlayingMusic);
			player.ResumeMusic();
			Assert.True(player.IsPlayingMusic);
			player.SetMusicVolume(0.2f);
			Assert.Equal((0.2f, 0.2f), (output.LeftVolume, output.RightVolume));
			player.StopMusic();
			Assert.False(player.IsPlayingMusic);

			player.PlayMusic("battle.ogg", false, 1f);
			Assert.True(player.IsPlayingMusic);
			Assert.EndsWith("battle.ogg", output.DataSource);
			Assert.Throws<FileNotFoundException>(() => player.PlayMusic("missing.ogg", false, 1f));
		}

		[Fact]
		public void GooglePlayGamesSignsInAndCachesTheIdTokenUntilItExpires()
		{
			var now = new DateTime(2026, 12, 18, 12, 0, 0, DateTimeKind.Utc);
			// The service's iat and the plugin's expiry check both read the captured variable now,
			// so moving now moves both clocks.
			TorralioPlayGamesService.Clock = () => now;
			(TorralioPlayGamesService.AccountPlayerId, TorralioPlayGamesService.AccountDisplayName) = ("p-ann", "Ann");
			// a => a() runs main-thread callbacks at once, so the asserts can follow immediately.
			var games = new GooglePlayGames(a => a(), () => now);
			int changes = 0, completed = 0;
			games.AuthenticationChanged += () => changes++;
			games.AuthenticateWithUI(() => completed++);
			Assert.True(games.IsAuthenticated);
			Assert.Equal(("p-ann", "Ann", 1, 1), (games.LocalPlayerId, games.LocalPlayerDisplayName, changes, completed));

			string first = null, cached = null, fresh = null;
			games.GetIdToken(token => first = token);
			// The token was issued at 12:00 and expires at 13:00. At 12:59 the cached one comes
			// back; at 13:01 a new one with a later iat differs.
			now = now.AddMinutes(59);
			games.GetIdToken(token => cached = token);
			now = now.AddMinutes(2);
			games.GetIdToken(token => fresh = token);
			Assert.Equal(first, cached);
			Assert.NotEqual(first, fresh);
			// Each token has the shape header.payload.signature.
			Assert.All(new[] { first, fresh }, token => Assert.Equal(3, token.Split('.').Length));

			(TorralioPlayGamesService.AccountPlayerId, TorralioPlayGamesService.AccountDisplayName) = ("p-bob", "Bob");
			games.AuthenticateWithUI(() => { });
			// Switching the account counts as two authentication changes, taking changes from 1 to
			// 3; Logout then adds a fourth.
			Assert.Equal(("p-bob", 3), (games.LocalPlayerId, changes));
			games.Logout();
			Assert.False(games.IsAuthenticated);
			Assert.Equal(4, changes);

			var restarted = new GooglePlayGames(a => a(), () => now);
			restarted.AuthenticateWithoutUI();
			string none = null;
			restarted.GetIdToken(token => none = token);
			Assert.False(restarted.IsAuthenticated);
			Assert.Equal("", none);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void UnityAdsShowReadyPlacements(bool ios)
		{
			IUnityAds ads = ios ? new UnityAdsIOS(a => a()) : new UnityAdsAndroid(a => a());
			var events = new List<string>();
			ads.AdReady += placement => events.Add("ready " + placement);
			ads.AdStarted += placement => events.Add("started " + placement);
			ads.AdFinished += (placement, shown) => events.Add("finished " + placement + " " + shown);
			Assert.True(ads.IsSupported);
			ads.Initialize("1234567", true);
			Assert.True(ads.IsReady("rewardedVideo"));
			ads.ShowAd("rewardedVideo");
			// Android leaves rewardedVideo as the pending reward; iOS gives null.
			Assert.Equal(ios ? null : "rewardedVideo", ads.GetPendingRewardPlacementId());
			// banner is not a ready placement, so it produces only a finished event with shown
			// False.
			ads.ShowAd("banner");
			Assert.Equal(new[] { "ready video", "ready rewardedVideo", "started rewardedVideo", "finished rewardedVideo True", "finished banner False" }, events);
			Action<bool> setUserClicksAds = ios ? NativeDevice.SetUserClicksAds : clicks => UnityAdsListner.UserClicksAds = clicks;
			ads.AdClicked += placement => events.Add("clicked " + placement);
			events.Clear();
			setUserClicksAds(true);
			try
			{
				ads.ShowAd("video");
			}
			finally
			{
				setUserClicksAds(false);
			}
			Assert.Equal(new[] { "started video", "clicked video", "finished video True" }, events);
		}

		[Fact]
		public void AndroidSignCheckerRejectsAnotherCertificateAndNone()
		{
			var certificates = PackageManager.Certificates;
			Assert.False(AndroidSignChecker.CheckPackageSign());
			PackageManager.Certificates = new byte[0][];
			try
			{
				Assert.False(AndroidSignChecker.CheckPackageSign());
			}
			finally
			{
				PackageManager.Certificates = certificates;
			}
		}
	}
}
