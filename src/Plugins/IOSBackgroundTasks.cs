/*
 * Wraps native background tasks. BeginBackgroundTask starts a task with a shared static expiry
 * handler and stores the caller's callback under the returned task id, and EndBackgroundTask
 * removes that entry before ending the task. When native code reports expiry, the handler finds
 * the callback through the static instance and calls it with the task id. Every access to the
 * dictionary takes its lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Plugins
{
	public class IOSBackgroundTasks
	{
		public delegate void BackgroundTaskExpiringCallback(UInt32 taskId);

		[DllImport("__Internal")]
		private static extern UInt32 IOSBeginBackgroundTask(BackgroundTaskExpiringCallback cb);

		[DllImport("__Internal")]
		private static extern void IOSEndBackgroundTask(UInt32 taskId);

		private static IOSBackgroundTasks instance = null;

		private readonly Dictionary<UInt32, BackgroundTaskExpiringCallback> backgroundTaskExpirationCallbacks = new Dictionary<uint, BackgroundTaskExpiringCallback>();

		public IOSBackgroundTasks()
		{
			instance = this;
		}

		private static void Log(string message)
		{
			IOSLogger.Log(message);
		}

		[AOT.MonoPInvokeCallback(typeof(BackgroundTaskExpiringCallback))]
		private static void OnBackgroundTaskExpiring(UInt32 taskId)
		{
			Log("IOSBackgroundTasks.OnBackgroundTaskExpiring begin");
			BackgroundTaskExpiringCallback callback;
			// The lock covers only the lookup; the callback runs after the lock is released, and
			// an id that was never registered or has already ended is logged instead.
			lock (instance.backgroundTaskExpirationCallbacks)
			{
				instance.backgroundTaskExpirationCallbacks.TryGetValue(taskId, out callback);
			}

			if (callback != null)
			{
				callback(taskId);
			}
			else
			{
				Log(string.Format("background task with id {0} not found", taskId));
			}

			Log("IOSBackgroundTasks.OnBackgroundTaskExpiring end");
		}

		public UInt32 BeginBackgroundTask(BackgroundTaskExpiringCallback cb)
		{
			Log("IOSBackgroundTasks.BeginBackgroundTask begin");
			
			UInt32 taskId = IOSBeginBackgroundTask(OnBackgroundTaskExpiring);
			lock (backgroundTaskExpirationCallbacks)
			{
				// Dictionary.Add throws if native code returns an id that is still present, i.e.
				// one that has not yet ended.
				backgroundTaskExpirationCallbacks.Add(taskId, cb);
			}

			Log("IOSBackgroundTasks.BeginBackgroundTask return taskId " + taskId);
			return taskId;
		}

		public void EndBackgroundTask(UInt32 taskId)
		{
			Log("IOSBackgroundTasks.EndBackgroundTask begin task Id " + taskId);
			
			lock (backgroundTaskExpirationCallbacks)
			{
				backgroundTaskExpirationCallbacks.Remove(taskId);
			}
			IOSEndBackgroundTask(taskId);

			Log("IOSBackgroundTasks.EndBackgroundTask end");
		}
	}
}
