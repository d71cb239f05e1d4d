/*
 * Connects the shared leaderboard API to Google Play Games on Android. It uses a Java service
 * object obtained in the constructor and a Java proxy that receives connect, failure and
 * disconnect callbacks. The callbacks reach state through a static instance field and do their
 * work on the main thread via the injected dispatcher. A connection also delivers an ID token
 * whose payload is decoded for its expiry, so GetIdToken can return a cached token or request a
 * refresh and queue callers until the next token arrives. Identity verification signatures are
 * reported as failed.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Leaderboards
{
	public class GooglePlayGames : IGameCenter
	{
		private class PlayerInfo
		{
			public string LocalPlayerId { get; set; }

			public string LocalPlayerDisplayName { get; set; }
		}

		/// <summary>
		/// Implements the Java callback interface named in the base call; Java invokes these
		/// methods by name, so their names and signatures must match that interface.
		/// </summary>
		private class PlayGamesCallbackHandler : AndroidJavaProxy
		{
			public PlayGamesCallbackHandler()
				: base("com.torralio.DeadAheadTactics.playgames.PlayGamesCallbackHandler")
			{
			}

			public void OnConnected(string idToken)
			{
				var newPlayer = new PlayerInfo();
				// Player details are read before dispatch, and the Java player object is released
				// right after.
				using (var currentPlayer = instance.instanceObject.Call<AndroidJavaObject>("getCurrentPlayer"))
				{
					newPlayer.LocalPlayerId = currentPlayer.Call<string>("getPlayerId");
					newPlayer.LocalPlayerDisplayName = currentPlayer.Call<string>("getDisplayName");
				}
				instance.beginInvokeOnMainThread(() => {
					Debug.Log("GooglePlayGames connected");
					instance.GettingTokenHandler(idToken);
					// A connection for a different player than the one known (IDs compared
					// case-insensitively) first raises an event with no player set; the new player
					// is announced below.
					if (instance.oldPlayer != null && !instance.oldPlayer.LocalPlayerId.Equals(newPlayer.LocalPlayerId, StringComparison.OrdinalIgnoreCase) ||
						instance.player != null && !instance.player.LocalPlayerId.Equals(newPlayer.LocalPlayerId, StringComparison.OrdinalIgnoreCase))
					{
						instance.oldPlayer = null;
						instance.player = null;
						instance.RaiseAuthenticationChanged();
					}
					// oldPlayer holds the previous player only for this check. An event is raised
					// when there was no previous player, as in a fresh sign-in or after the switch
					// above. Reconnecting as the same player raises nothing.
					instance.oldPlayer = instance.player;
					instance.player = newPlayer;
					if (instance.oldPlayer == null)
					{
						instance.RaiseAuthenticationChanged();
					}
					instance.oldPlayer = null;
					// The UI login completion runs after the events and is then cleared.
					if (instance.onUILoginCallback != null)
					{
						instance.onUILoginCallback();
						instance.onUILoginCallback = null;
					}
				});
			}

			public void OnConnectionFailed()
			{
				instance.beginInvokeOnMainThread(() => {
					Debug.Log("GooglePlayGames failed to connect");
					// An empty token still runs GettingTokenHandler, so queued GetIdToken callers
					// are answered with the cached token if it is still valid, or else an empty
					// string.
					instance.GettingTokenHandler(string.Empty);
					instance.player = null;
					if (instance.oldPlayer != null)
					{
						instance.oldPlayer = null;
						instance.RaiseAuthenticationChanged();
					}
					if (instance.onUILoginCallback != null)
					{
						instance.onUILoginCallback();
						instance.onUILoginCallback = null;
					}
				});
			}

			public void OnDisconnect()
			{
				instance.beginInvokeOnMainThread(() => {
					Debug.Log("GooglePlayGames disconnect");
					// The event is raised only if a player was signed in.
					instance.oldPlayer = instance.player;
					instance.player = null;
					if (instance.oldPlayer != null)
					{
						instance.oldPlayer = null;
						instance.RaiseAuthenticationChanged();
					}
				});
			}
		}
		/// <summary>
		/// GetServerClientId joins these in the form Part1-Part2.Part3.
		/// </summary>
		private const string Part2 = "YOUR_CLIENT_ID";
		private const string Part1 = "YOUR_PROJECT_NUMBER";
		private const string Part3 = "apps.googleusercontent.com";
		private static GooglePlayGames instance;

		private Action<Action> beginInvokeOnMainThread;
		/// <summary>
		/// Injected clock compared against the token expiry.
		/// </summary>
		private Func<DateTime> datetimeProvider;
		private AndroidJavaObject instanceObject;
		/// <summary>
		/// Previous player, used only inside a callback's comparison; OnConnected sets it back to
		/// null before returning.
		/// </summary>
		private PlayerInfo oldPlayer;
		private PlayerInfo player;
		private PlayGamesCallbackHandler callbackHandler;
		/// <summary>
		/// Completion from AuthenticateWithUI, run and cleared by the next connect or failure
		/// callback.
		/// </summary>
		private Action onUILoginCallback;
		private string idToken;
		private DateTime idTokenExpireDate;

		public GooglePlayGames(Action<Action> beginInvokeOnMainThread, Func<DateTime> datetimeProvider)
		{
			instance = this;
			this.beginInvokeOnMainThread = beginInvokeOnMainThread;
			this.datetimeProvider = datetimeProvider;
			this.callbackHandler = new PlayGamesCallbackHandler();
			using (var javaClass = new AndroidJavaClass("com.torralio.DeadAheadTactics.playgames.TorralioPlayGamesService"))
			{
				this.instanceObject = javaClass.CallStatic<AndroidJavaObject>("Instance");
			}
		}

		/// <summary>
		/// Callers of GetIdToken waiting for a token; null means no refresh is in flight.
		/// </summary>
		private event Action<string> TokenReceived;

		public string IdToken => this.idToken;

		/// <summary>
		/// Empty when there is no token or the clock has reached the expiry. Example: a token
		/// expiring at 12:00 is returned at 11:59 and hidden from 12:00 on.
		/// </summary>
		public string CachedLocalPlayerIdToken
		{
			get
			{
				if (string.IsNullOrEmpty(this.idToken) || this.idTokenExpireDate <= this.datetimeProvider())
				{
					return string.Empty;
				}
				return this.idToken;
			}
		}

		public override string LocalPlayerId => (this.player != null) ? this.player.LocalPlayerId : string.Empty;

		public override string LocalPlayerDisplayName => (this.player != null) ? this.player.LocalPlayerDisplayName : string.Empty;

		/// <summary>
		/// The alias is the display name; no separate alias is read.
		/// </summary>
		public override string LocalPlayerAlias => (this.player != null) ? this.player.LocalPlayerDisplayName : string.Empty;

		public override bool HasLoginView => true;

        public override bool IsAuthenticated => this.player != null;

        public override void AuthenticateWithoutUI()
		{
			// The final argument is false here and true in AuthenticateWithUI; results arrive
			// through callbackHandler.
			this.instanceObject.Call("init", this.callbackHandler, GetServerClientId(), false);
		}

		public override void AuthenticateWithUI(Action onCompleted)
		{
			this.onUILoginCallback = onCompleted;
			this.instanceObject.Call("init", this.callbackHandler, GetServerClientId(), true);
		}

        public override void Dispose()
		{
			this.instanceObject.Call("disconnect");
			this.instanceObject.Dispose();
		}

		public override void GenerateIdentityVerificationSignature()
		{
			// Always raises a failure with empty strings and a 0 timestamp.
			RaiseIdentityVerificationSignatureGeneratedIos(false, string.Empty, string.Empty, string.Empty, 0);
		}

		private static string GetServerClientId()
		{
			return $"{Part1}-{Part2}.{Part3}";
		}

		/// <summary>
		/// While no valid token is cached, only the first caller triggers refreshToken. Later
		/// callers join TokenReceived, and GettingTokenHandler answers them all once.
		/// </summary>
		public void GetIdToken(Action<string> callback)
		{
			if (string.IsNullOrEmpty(this.CachedLocalPlayerIdToken))
			{
				var needRefreshToken = TokenReceived == null;
				TokenReceived += callback;
				if (needRefreshToken)
				{
					this.instanceObject.Call("refreshToken");
				}
			}
			else
			{
				callback(this.CachedLocalPlayerIdToken);
			}
		}

		private void GettingTokenHandler(string newIdToken)
		{
			// A new non-empty token (compared case-insensitively) is decoded and cached with its
			// expiry. exp and iat are seconds added to the 1970 UTC epoch.
			if (!string.IsNullOrEmpty(newIdToken) && !newIdToken.Equals(this.idToken, StringComparison.OrdinalIgnoreCase))
            {
                var payloadJson = ParseIdToken(newIdToken);
                var exp = payloadJson.Value<int>("exp");
                idTokenExpireDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(exp);
                var iat = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(payloadJson.Value<int>("iat"));
                this.idToken = newIdToken;
                Debug.LogFormat("New token received. exp: {0}. iat: {1}", idTokenExpireDate, iat);
            }

			// Waiting callers get CachedLocalPlayerIdToken, which is empty if the token is missing
			// or expired. The list is then cleared, so the next miss triggers a new refresh.
			if (this.TokenReceived != null)
			{
				this.TokenReceived(this.CachedLocalPlayerIdToken);
				this.TokenReceived = null;
			}
        }

		/// <summary>
		/// Decodes the middle, payload segment of a dot-separated token. Base64url is mapped to
		/// standard base64 ('-' to '+', '_' to '/') and padded with '=' to a multiple of 4; for
		/// example, a 22-character segment gets two '='. Fewer than three segments gives null.
		/// </summary>
		private JToken ParseIdToken(string token)
		{
			string[] tokenParts = token.Split('.');
			if (tokenParts.Length > 2)
			{
				tokenParts[1] = tokenParts[1].Replace("-", "+");
				tokenParts[1] = tokenParts[1].Replace("_", "/");
                while (tokenParts[1].Length % 4 != 0)
                {
                    tokenParts[1] += "=";
                }
                var convertedBytes = Convert.FromBase64String(tokenParts[1]);
                var convertedString = System.Text.Encoding.UTF8.GetString(convertedBytes);
                return JToken.Parse(convertedString);
            }
            return null;
        }

		public override void Logout()
		{
			// player is not cleared here; only the connection callbacks clear it.
			this.instanceObject.Call("logout");
			if (this.oldPlayer != null)
			{
				this.oldPlayer = null;
				GooglePlayGames.instance.RaiseAuthenticationChanged();
			}
		}
	}
}
