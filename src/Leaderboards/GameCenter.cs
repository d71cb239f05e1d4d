/*
 * Bridges iOS Game Center to the shared leaderboard API through native functions linked into the
 * app. The constructor hands two static callbacks to the native side and stores itself in a static
 * field, because those callbacks carry no object reference, so the most recently constructed
 * instance receives them until Dispose clears it. Authentication changes are forwarded through the
 * injected main-thread dispatcher. There they update the cached flag, the player ID and any
 * pending UI-login completion, then raise AuthenticationChanged. Signature results are turned into
 * managed strings and raised as IdentityVerificationSignatureGeneratedIos.
 */
using System;
using System.Runtime.InteropServices;
using AOT;
using Plugins.Utils;
using UnityEngine;

namespace Leaderboards
{
	public class GameCenter : IGameCenter
	{
		/// <summary>
		/// The native side reports a change with no data, so the handler queries the native
		/// authentication state and player ID itself.
		/// </summary>
		private delegate void AuthenticationChangedCallbackNative();

		/// <summary>
		/// String arguments arrive as pointers to native UTF-8 text and are turned into managed
		/// strings with GetStringFromNativeUtf8 before they are raised.
		/// </summary>
		private delegate void IdentityVerificationSignatureGeneratedCallbackNative(bool success,
																				   IntPtr publicKeyUrl,
																				   IntPtr signatureBase64,
																				   IntPtr saltBase64,
																				   ulong timestamp);
		
		/// <summary>
		/// Called once, from the constructor, to give the native side the two static handlers that
		/// route back through the instance field.
		/// </summary>
		[DllImport("__Internal", EntryPoint = "IOSGameCenterInit")]
		private static extern void IOSGameCenterInit(AuthenticationChangedCallbackNative cb1, IdentityVerificationSignatureGeneratedCallbackNative cb2);

		[DllImport("__Internal", EntryPoint = "IOSGameCenterDestroy")]
		private static extern void IOSGameCenterDestroy();

		[DllImport("__Internal", EntryPoint = "IOSGameCenterAuthenticateWithoutUI")]
		private static extern void IOSGameCenterAuthenticateWithoutUI();

		[DllImport("__Internal", EntryPoint = "IOSGameCenterHasLoginViewController")]
		private static extern bool IOSGameCenterHasLoginViewController();

		[DllImport("__Internal", EntryPoint = "IOSGameCenterShowLoginView")]
		private static extern void IOSGameCenterShowLoginView();

		[DllImport("__Internal", EntryPoint = "IOSGameCenterIsAuthenticated")]
		private static extern bool IOSGameCenterIsAuthenticated();

		/// <summary>
		/// The ID is cached in localPlayerId by the auth handler, while the display name and alias
		/// are read from the native side on each access.
		/// </summary>
		[DllImport("__Internal", EntryPoint = "IOSGameCenterGetLocalPlayerID")]
		private static extern IntPtr IOSGameCenterGetLocalPlayerID();

		[DllImport("__Internal", EntryPoint = "IOSGameCenterGetLocalPlayerDisplayName")]
		private static extern IntPtr IOSGameCenterGetLocalPlayerDisplayName();

		[DllImport("__Internal", EntryPoint = "IOSGameCenterGetLocalPlayerAlias")]
		private static extern IntPtr IOSGameCenterGetLocalPlayerAlias();

		/// <summary>
		/// The IntPtr result is ignored; the outcome comes back through the second callback passed
		/// to IOSGameCenterInit.
		/// </summary>
		[DllImport("__Internal", EntryPoint = "IOSGameCenterGenerateIdentityVerificationSignature")]
		private static extern IntPtr IOSGameCenterGenerateIdentityVerificationSignature();

		/// <summary>
		/// Target of the static native callbacks; set by the constructor and cleared by Dispose.
		/// </summary>
		private static GameCenter instance;

		/// <summary>
		/// Injected dispatcher that queues an action on the main thread; native auth callbacks go
		/// through it before touching fields or raising events.
		/// </summary>
		private Action<Action> beginInvokeOnMainThread;
		/// <summary>
		/// True from an AuthenticateWithoutUI call until the next auth callback, so repeated calls
		/// are skipped while one is pending.
		/// </summary>
		private bool isWaitingForAuthHandlerCall;
		/// <summary>
		/// Set when AuthenticateWithUI wants a login view that does not exist yet; the next auth
		/// callback shows the view if one is available by then.
		/// </summary>
		private bool isWaitingForLoginViewController;
		private bool isAuthenticated;
		/// <summary>
		/// Completion from AuthenticateWithUI, run and cleared by the next auth callback that has
		/// no login view to show, or by a later AuthenticateWithUI call.
		/// </summary>
		private Action onAuthenticateWithUICompleted;
		private string localPlayerId;

		public GameCenter(Action<Action> beginInvokeOnMainThread)
		{
			GameCenter.instance = this;
			this.localPlayerId = string.Empty;
			this.beginInvokeOnMainThread = beginInvokeOnMainThread;
			IOSGameCenterInit(OnAuthenticationChanged, OnIdentityVerificationSignatureGenerated);
		}

		/// <summary>
		/// The cached value is refreshed only in OnAuthenticationChangedMainThread, so it can trail
		/// the native state until the queued handler runs.
		/// </summary>
		public override bool IsAuthenticated => this.isAuthenticated;

        public override string LocalPlayerId => this.localPlayerId;

        /// <summary>
        /// Returns empty unless the cached flag says authenticated, so no native read happens while
        /// signed out.
        /// </summary>
        public override string LocalPlayerDisplayName => this.IsAuthenticated ? IOSGameCenterGetLocalPlayerDisplayName().GetStringFromNativeUtf8() : string.Empty;

        public override string LocalPlayerAlias => this.IsAuthenticated ? IOSGameCenterGetLocalPlayerAlias().GetStringFromNativeUtf8() : string.Empty;

        public override bool HasLoginView => IOSGameCenterHasLoginViewController();

        public override void Dispose()
		{
			IOSGameCenterDestroy();
			GameCenter.instance = null;
		}

		[MonoPInvokeCallback(typeof(AuthenticationChangedCallbackNative))]
		private static void OnAuthenticationChanged()
		{
			// No state is touched here; the work is deferred to the main thread through the
			// dispatcher.
			GameCenter.instance.beginInvokeOnMainThread(GameCenter.instance.OnAuthenticationChangedMainThread);
		}

		[MonoPInvokeCallback(typeof(IdentityVerificationSignatureGeneratedCallbackNative))]
		private static void OnIdentityVerificationSignatureGenerated(bool success,
																	 IntPtr publicKeyUrl,
																	 IntPtr signatureBase64,
																	 IntPtr saltBase64,
																	 ulong timestamp)
		{
			// On failure the strings are passed as null and the timestamp as 0, so handlers must
			// check success first.
			if (!success)
            {
                instance.RaiseIdentityVerificationSignatureGeneratedIos(false, null, null, null, 0);
                return;
            }

			var publicKeyUrlManagedStr = publicKeyUrl.GetStringFromNativeUtf8();
            var signatureBase64ManagedStr = signatureBase64.GetStringFromNativeUtf8();
            var saltBase64ManagedStr = saltBase64.GetStringFromNativeUtf8();

			instance.RaiseIdentityVerificationSignatureGeneratedIos(true,
																   publicKeyUrlManagedStr,
                                                                   signatureBase64ManagedStr,
                                                                   saltBase64ManagedStr,
                                                                   timestamp);
		}
		
		/// <summary>
		/// Compares the previous cached flag with the native flag to decide which events to raise.
		/// Example: signed in as one ID and now signed in with a different ID gives two
		/// AuthenticationChanged events. During the first, IsAuthenticated is false and the ID is
		/// empty. During the second, the new player is set.
		/// </summary>
		private void OnAuthenticationChangedMainThread()
		{
			this.isWaitingForAuthHandlerCall = false;
			var prevIsAuthenticated = this.isAuthenticated;
			this.isAuthenticated = IOSGameCenterIsAuthenticated();
			bool needRaiseAuthenticationChanged = false;
			if (this.isAuthenticated)
			{
				if (prevIsAuthenticated)
				{
					// IDs are compared case-insensitively; a match means the same player
					// re-authenticated, and no event is raised.
					var newId = GetLocalPlayerID();
					if (newId.Equals(this.LocalPlayerId, StringComparison.OrdinalIgnoreCase))
					{
						Debug.LogFormat("GameCenter: OnAuthenticationChanged, is still logged in, id='{0}'", newId);
					}
					else
					{
						Debug.LogFormat("GameCenter: OnAuthenticationChanged, logged in player changed, id '{0}' -> '{1}'",
													   LocalPlayerId,
													   newId);
						// Reports a signed-out state for a moment, so listeners can drop data tied
						// to the old player before the new player is announced at the end.
						this.isAuthenticated = false;
						this.localPlayerId = string.Empty;
						this.RaiseAuthenticationChanged();
						this.isAuthenticated = true;
						this.localPlayerId = newId;
						needRaiseAuthenticationChanged = true;
					}
				}
				else
				{
					this.localPlayerId = GetLocalPlayerID();
					Debug.LogFormat("GameCenter: OnAuthenticationChanged, is logged in, id='{0}'", LocalPlayerId);
					needRaiseAuthenticationChanged = true;
				}
			}
			else
			{
				// The empty argument gives "is logged out" for a real sign-out and "is still
				// logged out" otherwise; only a real sign-out raises the event.
				Debug.LogFormat("GameCenter: OnAuthenticationChanged, is {0}logged out", (prevIsAuthenticated) ? "" : "still ");
				this.localPlayerId = string.Empty;
				if (prevIsAuthenticated)
				{
					needRaiseAuthenticationChanged = true;
				}
			}

			// A pending UI login comes first: if the login view now exists it is shown, and the
			// completion stays stored for a later callback.
			if (this.isWaitingForLoginViewController && IOSGameCenterHasLoginViewController())
			{
				this.isWaitingForLoginViewController = false;
				IOSGameCenterShowLoginView();
			}
			else if (this.onAuthenticateWithUICompleted != null)
			{
				// With no view to show, the UI login is over whatever its result, so the
				// completion runs once and is then cleared.
				this.isWaitingForLoginViewController = false;
				this.onAuthenticateWithUICompleted();
				this.onAuthenticateWithUICompleted = null;
			}

			// Raised last, so listeners see the final ID and flag after any UI completion has
			// already run.
			if (needRaiseAuthenticationChanged)
			{
				this.RaiseAuthenticationChanged();
			}
		}

		private string GetLocalPlayerID()
		{
			return IOSGameCenterGetLocalPlayerID().GetStringFromNativeUtf8();
		}

		public override void AuthenticateWithoutUI()
		{
			// Only one silent attempt runs at a time; the auth callback clears the flag.
			if (this.isWaitingForAuthHandlerCall)
			{
				Debug.Log("GameCenter.AuthenticateWithUI, skipped");
				return;
			}
			Debug.Log("GameCenter.AuthenticateWithUI");
			this.isWaitingForAuthHandlerCall = true;
			IOSGameCenterAuthenticateWithoutUI();
		}

		public override void AuthenticateWithUI(Action onCompleted)
		{
			var hasLoginViewController = IOSGameCenterHasLoginViewController();
			Debug.LogFormat("GameCenter.AuthenticateWithUI old cb = {0}, isAuthed = {1}, !waitingHandler && !hasLoginView = {2}", this.onAuthenticateWithUICompleted != null, IOSGameCenterIsAuthenticated(), !this.isWaitingForAuthHandlerCall && !hasLoginViewController);
			// A completion left from an earlier call is run and dropped first, so a newer call
			// never discards it unrun.
			if (this.onAuthenticateWithUICompleted != null)
			{
				this.onAuthenticateWithUICompleted();
				this.onAuthenticateWithUICompleted = null;
			}
			// Completes at once when no silent attempt is pending and there is no view, or when
			// the player is already signed in. Example: not waiting, no view and not signed in
			// calls onCompleted right away, with IsAuthenticated still false.
			if ((!this.isWaitingForAuthHandlerCall && !hasLoginViewController) || IOSGameCenterIsAuthenticated())
			{
				onCompleted();
				return;
			}
			this.onAuthenticateWithUICompleted = onCompleted;
			// The else branch is reached only while an AuthenticateWithoutUI call is pending,
			// because otherwise the early return above fires. The view is then shown from that
			// call's callback.
			if (hasLoginViewController)
			{
				this.isWaitingForLoginViewController = false;
				IOSGameCenterShowLoginView();
			}
			else
			{
				this.isWaitingForLoginViewController = true;
			}
		}

		public override void Logout()
		{
			Debug.LogWarning("Logout is not supported");
		}

		public override void GenerateIdentityVerificationSignature()
		{
			IOSGameCenterGenerateIdentityVerificationSignature();
		}
	}
}
