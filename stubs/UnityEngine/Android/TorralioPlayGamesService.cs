/*
 * Stand-in for the game's Java Play Games service and the sign-in service behind it. The device's
 * account is set by the host, or there is none. A connection hands the callback handler an id token
 * shaped as a JWT (header.payload.signature, base64url) whose payload holds sub, aud, iat and exp.
 */
namespace Android
{
	using System;
	using System.Collections.Generic;
	using System.Security.Cryptography;
	using System.Text;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using UnityEngine;

	public class TorralioPlayGamesService
	{
		/// <summary>
		/// The device's account: its player id (null: no account) and display name.
		/// </summary>
		public static string AccountPlayerId;
		public static string AccountDisplayName;

		/// <summary>
		/// The device's clock, in UTC.
		/// </summary>
		public static Func<DateTime> Clock = () => DateTime.UtcNow;

		private static readonly TorralioPlayGamesService instance = new TorralioPlayGamesService();
		private static readonly HashSet<string> signedInAccounts = new HashSet<string>();
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private AndroidJavaProxy handler;
		private string serverClientId;
		private Player currentPlayer;

		public static TorralioPlayGamesService Instance()
		{
			return instance;
		}

		public void init(AndroidJavaProxy handler, string serverClientId, bool showUI)
		{
			this.handler = handler;
			this.serverClientId = serverClientId;
			if (showUI && AccountPlayerId != null)
			{
				signedInAccounts.Add(AccountPlayerId);
			}
			Connect();
		}

		public void refreshToken()
		{
			Connect();
		}

		public Player getCurrentPlayer()
		{
			return currentPlayer;
		}

		public void logout()
		{
			signedInAccounts.Clear();
			disconnect();
		}

		public void disconnect()
		{
			currentPlayer = null;
			if (handler != null)
			{
				handler.Invoke("OnDisconnect", new object[0]);
			}
		}

		/// <summary>
		/// Connects silently: only an account that has signed in before and not logged out since.
		/// </summary>
		private void Connect()
		{
			if (AccountPlayerId == null || !signedInAccounts.Contains(AccountPlayerId))
			{
				currentPlayer = null;
				handler.Invoke("OnConnectionFailed", new object[0]);
				return;
			}
			currentPlayer = new Player(AccountPlayerId, AccountDisplayName);
			handler.Invoke("OnConnected", new object[] { MakeIdToken() });
		}

		private string MakeIdToken()
		{
			var iat = (long)(Clock() - Epoch).TotalSeconds;
			var payload = new JObject { ["sub"] = AccountPlayerId, ["aud"] = serverClientId, ["iat"] = iat, ["exp"] = iat + 3600 };
			var content = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\"}")) + "." + Base64Url(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));
			using (var sha256 = SHA256.Create())
			{
				return content + "." + Base64Url(sha256.ComputeHash(Encoding.UTF8.GetBytes(content)));
			}
		}

		private static string Base64Url(byte[] bytes)
		{
			return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		public class Player
		{
			private readonly string playerId;
			private readonly string displayName;

			public Player(string playerId, string displayName)
			{
				this.playerId = playerId;
				this.displayName = displayName;
			}

			public string getPlayerId()
			{
				return playerId;
			}

			public string getDisplayName()
			{
				return displayName;
			}
		}
	}
}
