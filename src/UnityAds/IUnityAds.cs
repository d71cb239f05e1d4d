/*
 * Wraps the video ad SDK behind one abstract API with Android and iOS implementations. On Android
 * a Java runnable pulls each event's data from a listener; on iOS static native callbacks receive
 * it. Both turn the data into managed strings and schedule the matching Raise method through the
 * supplied beginInvokeOnMainThread delegate, so the public events fire wherever that delegate runs
 * them. Initialize must be called before IsReady, ShowAd or GetPendingRewardPlacementId.
 */
namespace UnityAds
{
	using System;
	using System.Runtime.InteropServices;
	using UnityEngine;
	using Plugins.Utils;

	public abstract class IUnityAds
	{
		public delegate void AdReadyCallback(string placementId);
		/// <summary>
		/// Each event starts with an empty handler, so the Raise methods can invoke it without a
		/// null check even when nobody subscribed.
		/// </summary>
		public event AdReadyCallback AdReady = s => { };

		public delegate void AdStartedCallback(string placementId);
		public event AdStartedCallback AdStarted = s => { };

		/// <summary>
		/// shown is true only when the ad ran to completion.
		/// </summary>
		public delegate void AdFinishedCallback(string placementId, bool shown);
		public event AdFinishedCallback AdFinished = (s, b) => { };

		public delegate void AdClickedCallback(string placementId);
		public event AdClickedCallback AdClicked = s => { };

		public enum AdFinishState
		{
			Error = 0,
			Skipped = 1,
			Completed = 2
		}

		protected void RaiseAdReady(string placementId)
		{
			AdReady(placementId);
		}

		protected void RaiseAdStarted(string placementId)
		{
			AdStarted(placementId);
		}

		protected void RaiseAdFinished(string placementId, bool shown)
		{
			AdFinished(placementId, shown);
		}

		protected void RaiseAdClicked(string placementId)
		{
			AdClicked(placementId);
		}

		public abstract bool IsSupported
		{
			get;
		}

		public abstract void Initialize(string gameId, bool testMode);

		public abstract bool IsReady(string placementId);

		public abstract void ShowAd(string placementId);

		public abstract string GetPendingRewardPlacementId();
	}


	public class UnityAdsAndroid : IUnityAds
	{
		/// <summary>
		/// Static handle to the SDK's Java class, used only for the isSupported query.
		/// </summary>
		static AndroidJavaClass unityAdsCls = new AndroidJavaClass("com.unity3d.ads.UnityAds");

		AndroidJavaObject androidListener;
		Action<Action> beginInvokeOnMainThread;

		public UnityAdsAndroid(Action<Action> beginInvokeOnMainThread)
		{
			if (beginInvokeOnMainThread == null) return;
			this.beginInvokeOnMainThread = beginInvokeOnMainThread;
		}

		public override bool IsSupported
		{
			get { return unityAdsCls.CallStatic<bool>("isSupported"); }
		}

		public override void Initialize(string gameId, bool testMode)
		{
			// The listener created here backs IsReady, ShowAd and GetPendingRewardPlacementId, so
			// those calls depend on Initialize having run.
			androidListener = new AndroidJavaObject("com.torralio.DeadAheadTactics.unityads.UnityAdsListner");
			// The runnable carries no arguments; each time it fires, NativeCallback fetches the
			// details of the latest event from the listener.
			androidListener.Call("init", gameId, testMode, new AndroidJavaRunnable(NativeCallback));
		}

		public override bool IsReady(string placementId)
		{
			return androidListener.Call<bool>("isReady", placementId);
		}

		public override void ShowAd(string placementId)
		{
			androidListener.Call("show", placementId);
		}

		public override string GetPendingRewardPlacementId()
		{
			return androidListener.Call<string>("getPendingRewardPlacementId");
		}

		void NativeCallback()
		{
			// The data object is disposed when this block ends, so its strings are read out first
			// and only those strings are captured by the scheduled lambdas.
			using (var callbackData = androidListener.Call<AndroidJavaObject>("getCallbackData"))
			{
				var eventStr = callbackData.Get<string>("event");
				var placement = callbackData.Get<string>("placement");
				Debug.LogFormat("Callback event:{0} - {1}", eventStr, placement);

				switch (eventStr)
				{
					case "AdsReady":
						beginInvokeOnMainThread(() => { RaiseAdReady(placement); });
						break;

					case "AdsStart":
						beginInvokeOnMainThread(() => { RaiseAdStarted(placement); });
						break;

					case "AdsFinish":
						var finishState = callbackData.Get<string>("finishState");
						// Any other finish state counts as not shown; for example "SKIPPED" gives
						// RaiseAdFinished(placement, false).
						beginInvokeOnMainThread(() => { RaiseAdFinished(placement, finishState == "COMPLETED"); });
						break;

					// Errors raise no event, and event names not listed here are ignored as well.
					case "AdsError":
						break;

					case "AdsClick":
						beginInvokeOnMainThread(() => { RaiseAdClicked(placement); });
						break;
				}
			}
		}
	}

	public class UnityAdsIOS : IUnityAds
	{
		/// <summary>
		/// Native callbacks must be static methods, so they reach the object through this field,
		/// which holds the most recently constructed instance.
		/// </summary>
		static UnityAdsIOS instance;

		Action<Action> beginInvokeOnMainThread;

		/// <summary>
		/// The attribute lets the ahead-of-time compiled runtime hand this static method to native
		/// code as a function pointer of the named delegate type.
		/// </summary>
		[AOT.MonoPInvokeCallback(typeof(AdReadyCallbackNative))]
		static void OnAdReady(IntPtr placementId)
		{
			// The native text is copied into a managed string right away, so the scheduled lambda
			// never reads native memory.
			string placementIdStr = StringUtils.GetStringFromNativeUtf8(placementId);
			instance.beginInvokeOnMainThread(() => { instance.RaiseAdReady(placementIdStr); });
		}

		[AOT.MonoPInvokeCallback(typeof(AdStartedCallbackNative))]
		static void OnAdStarted(IntPtr placementId)
		{
			string placementIdStr = StringUtils.GetStringFromNativeUtf8(placementId);
			instance.beginInvokeOnMainThread(() => { instance.RaiseAdStarted(placementIdStr); });
		}

		[AOT.MonoPInvokeCallback(typeof(AdFinishedCallbackNative))]
		static void OnAdFinished(IntPtr placementId, bool shown)
		{
			string placementIdStr = StringUtils.GetStringFromNativeUtf8(placementId);
			instance.beginInvokeOnMainThread(() => { instance.RaiseAdFinished(placementIdStr, shown); });
		}

		[AOT.MonoPInvokeCallback(typeof(AdClickedCallbackNative))]
		static void OnAdClicked(IntPtr placementId)
		{
			string placementIdStr = StringUtils.GetStringFromNativeUtf8(placementId);
			instance.beginInvokeOnMainThread(() => { instance.RaiseAdClicked(placementIdStr); });
		}


		public delegate void AdReadyCallbackNative(IntPtr placementId);
		public delegate void AdStartedCallbackNative(IntPtr placementId);
		public delegate void AdFinishedCallbackNative(IntPtr placementId, bool shown);
		public delegate void AdClickedCallbackNative(IntPtr placementId);


		[System.Runtime.InteropServices.DllImport("__Internal")]
		static extern bool IOSUnityAdsIsSupported();

		[System.Runtime.InteropServices.DllImport("__Internal")]
		static extern void IOSUnityAdsInitialize(AdReadyCallbackNative cb1, AdStartedCallbackNative cb2, AdFinishedCallbackNative cb3, AdClickedCallbackNative cb4, IntPtr gameId, bool testMode);

		[System.Runtime.InteropServices.DllImport("__Internal")]
		static extern bool IOSUnityAdsIsReady(IntPtr placementId);

		[System.Runtime.InteropServices.DllImport("__Internal")]
		static extern void IOSUnityAdsShowAd(IntPtr placementId);

		public UnityAdsIOS(Action<Action> beginInvokeOnMainThread)
		{
			if (beginInvokeOnMainThread == null) return;
			instance = this;
			this.beginInvokeOnMainThread = beginInvokeOnMainThread;
		}

		public override bool IsSupported
		{
			get { return IOSUnityAdsIsSupported(); }
		}

		public override void Initialize(string gameId, bool testMode)
		{
			IntPtr gameIdPtr = StringUtils.AllocNativeUtf8FromString(gameId);
			// The four static callbacks are registered in one call together with the game id, and
			// the id buffer is freed right after that call returns.
			IOSUnityAdsInitialize(OnAdReady, OnAdStarted, OnAdFinished, OnAdClicked, gameIdPtr, testMode);
			Marshal.FreeHGlobal(gameIdPtr);
		}

		public override bool IsReady(string placementId)
		{
			IntPtr placementIdPtr = StringUtils.AllocNativeUtf8FromString(placementId);
			bool isReady = IOSUnityAdsIsReady(placementIdPtr);
			Marshal.FreeHGlobal(placementIdPtr);
			return isReady;
		}

		public override void ShowAd(string placementId)
		{
			IntPtr placementIdPtr = StringUtils.AllocNativeUtf8FromString(placementId);
			IOSUnityAdsShowAd(placementIdPtr);
			Marshal.FreeHGlobal(placementIdPtr);
		}

		public override string GetPendingRewardPlacementId()
		{
			// iOS keeps no pending reward, so callers always get null here.
			return null;
		}
	}
}
