/*
 * Checks engine-facing helpers. UTF-8 strings must round-trip through native memory.
 * GameCenterStub keeps a sign-in under Application.persistentDataPath, so a new instance restores
 * it until logout. NativeAlertDummy logs the alert and answers it at once, and IOSUIScreen and
 * IOSLogger read Screen and write to the console. CaptureConsole and NewFolder are also used by
 * the other test classes.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Leaderboards;
using Plugins;
using Plugins.Utils;
using UnityEngine;
using Xunit;

// The stand-ins model one device, so the tests take turns on it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NativePlugins.Tests
{
	public class EngineTests
	{
		/// <summary>
		/// Swaps Console.Out for a fresh StringWriter and returns what the action wrote. The
		/// finally restores the previous writer even when the action throws; the exception then
		/// propagates and nothing is returned.
		/// </summary>
		internal static string CaptureConsole(Action action)
		{
			var previous = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(previous);
			}
			return output.ToString();
		}

		/// <summary>
		/// Each call makes a new empty directory with a random name under the temp path, so a test
		/// never sees files left by an earlier run.
		/// </summary>
		internal static string NewFolder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		}

		[Fact]
		public void StringUtilsCarriesUtf8BothWays()
		{
			foreach (var text in new[] { "Zombies überall — 🧟", "" })
			{
				IntPtr native = StringUtils.AllocNativeUtf8FromString(text);
				Assert.Equal(text, native.GetStringFromNativeUtf8());
				Marshal.FreeHGlobal(native);
			}
			// A zero pointer reads back as null, not as an empty string, so null and "" stay
			// distinct.
			Assert.Null(IntPtr.Zero.GetStringFromNativeUtf8());
		}

		[Fact]
		public void GameCenterStubKeepsTheSignInInPersistentData()
		{
			// A fresh folder means no saved sign-in exists yet. The restarted and afterLogout
			// instances find their state through this same path.
			Application.persistentDataPath = NewFolder();
			var gameCenter = new GameCenterStub { StubPlayerIndex = 1 };
			int changes = 0, completed = 0;
			gameCenter.AuthenticationChanged += () => changes++;
			gameCenter.AuthenticateWithUI(() => completed++);
			Assert.Equal(("G:8338346968", "AliasStub2", "DisplayNameStub2"), (gameCenter.LocalPlayerId, gameCenter.LocalPlayerAlias, gameCenter.LocalPlayerDisplayName));
			Assert.Equal((1, 1), (changes, completed));

			var restarted = new GameCenterStub();
			restarted.AuthenticationChanged += () => changes++;
			restarted.AuthenticateWithoutUI();
			Assert.Equal("G:8338346968", restarted.LocalPlayerId);
			string salt = null;
			ulong timestamp = 0;
			restarted.IdentityVerificationSignatureGeneratedIos += (success, url, signature, saltBase64, time) => (salt, timestamp) = (saltBase64, time);
			restarted.GenerateIdentityVerificationSignature();
			Assert.Equal(("Uy4sPg==", 1492185244892UL), (salt, timestamp));

			restarted.Logout();
			Assert.False(restarted.IsAuthenticated);
			// Both handlers feed one counter: one change from the first sign-in, one from the
			// restored sign-in and one from logout.
			Assert.Equal(3, changes);
			var afterLogout = new GameCenterStub();
			afterLogout.AuthenticateWithoutUI();
			Assert.False(afterLogout.IsAuthenticated);
		}

		[Fact]
		public void NativeAlertDummyLogsAndAnswersTheFirstButton()
		{
			int answer = -1;
			var log = CaptureConsole(() => ((INativeAlert)new NativeAlertDummy()).ShowAlert("Retry?", "Yes", "No", button => answer = button, false));
			Assert.Contains("Retry? Yes No", log);
			Assert.Equal(0, answer);
		}

		[Fact]
		public void IOSUIScreenAndIOSLoggerGoThroughTheEngine()
		{
			(Screen.width, Screen.height) = (1170, 2532);
			Assert.Equal((1170, 2532), (IOSUIScreen.GetWidth(), IOSUIScreen.GetHeight()));
			Assert.Contains("from the game", CaptureConsole(() => IOSLogger.Log("from the game")));
		}
	}
}
