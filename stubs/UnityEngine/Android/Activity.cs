/*
 * Stand-in for the Android side of the app: com.unity3d.player.UnityPlayer with its one
 * android.app.Activity, the package's assets (android.content.res.AssetManager and
 * AssetFileDescriptor, read from a folder on disk that the host sets).
 */
namespace Android
{
	using System;
	using System.IO;
	using UnityEngine;

	public static class UnityPlayer
	{
		public static Activity currentActivity = new Activity();
	}

	public class Activity
	{
		public static string PackageName = "app.standin";

		public string getPackageName()
		{
			return PackageName;
		}

		public PackageManager getPackageManager()
		{
			return new PackageManager();
		}

		public AssetManager getAssets()
		{
			return new AssetManager();
		}

		public void runOnUiThread(AndroidJavaRunnable runnable)
		{
			runnable();
		}

		/// <summary>
		/// The game's Java glue crashes the process on purpose, as a native crash would.
		/// </summary>
		public void NativeCrash()
		{
			Environment.FailFast("NativeCrash");
		}
	}

	public class AssetManager
	{
		/// <summary>
		/// The folder that holds the app's assets.
		/// </summary>
		public static string AssetsPath = ".";

		public AssetFileDescriptor openFd(string fileName)
		{
			var path = Path.Combine(AssetsPath, fileName);
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("java.io.FileNotFoundException: " + fileName, fileName);
			}
			return new AssetFileDescriptor(path);
		}
	}

	public class AssetFileDescriptor
	{
		private readonly FileDescriptor fileDescriptor;

		public AssetFileDescriptor(string path)
		{
			fileDescriptor = new FileDescriptor(path);
		}

		public FileDescriptor getFileDescriptor()
		{
			return fileDescriptor;
		}

		public long getStartOffset()
		{
			return 0;
		}

		public long getLength()
		{
			return new FileInfo(fileDescriptor.Path).Length;
		}

		public void close()
		{
		}
	}

	public class FileDescriptor
	{
		public readonly string Path;

		public FileDescriptor(string path)
		{
			Path = path;
		}
	}
}
