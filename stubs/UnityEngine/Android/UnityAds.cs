/*
 * Stand-in for the ads SDK (com.unity3d.ads.UnityAds) and the ad network behind it, as the game's
 * Java ads listener sees them: init makes the placements "video" and "rewardedVideo" ready; showing
 * a ready placement runs to completion and leaves it as the pending reward; the host sets
 * UserClicksAds for the device's user to click the ads shown. Each event sets the callback data,
 * then runs the game's runnable.
 */
namespace Android
{
	using System.Collections.Generic;
	using UnityEngine;

	public static class UnityAds
	{
		public static bool isSupported()
		{
			return true;
		}
	}

	public class UnityAdsListner
	{
		private static readonly string[] Placements = { "video", "rewardedVideo" };

		public static bool UserClicksAds;

		private readonly HashSet<string> ready = new HashSet<string>();
		private AndroidJavaRunnable runnable;
		private CallbackData callbackData;
		private string pendingRewardPlacementId;

		public class CallbackData
		{
			public string @event;
			public string placement;
			public string finishState;
		}

		public void init(string gameId, bool testMode, AndroidJavaRunnable runnable)
		{
			this.runnable = runnable;
			foreach (var placement in Placements)
			{
				ready.Add(placement);
				Raise("AdsReady", placement, null);
			}
		}

		public bool isReady(string placementId)
		{
			return ready.Contains(placementId);
		}

		public void show(string placementId)
		{
			if (!isReady(placementId))
			{
				Raise("AdsError", placementId, null);
				Raise("AdsFinish", placementId, "ERROR");
				return;
			}
			Raise("AdsStart", placementId, null);
			if (UserClicksAds)
			{
				Raise("AdsClick", placementId, null);
			}
			pendingRewardPlacementId = placementId;
			Raise("AdsFinish", placementId, "COMPLETED");
		}

		public string getPendingRewardPlacementId()
		{
			var placementId = pendingRewardPlacementId;
			pendingRewardPlacementId = null;
			return placementId;
		}

		public CallbackData getCallbackData()
		{
			return callbackData;
		}

		private void Raise(string eventName, string placement, string finishState)
		{
			callbackData = new CallbackData { @event = eventName, placement = placement, finishState = finishState };
			runnable();
		}
	}
}
