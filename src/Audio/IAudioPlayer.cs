/*
 * Defines the music player contract shared by the platforms, plus its iOS implementation, which
 * forwards each call to native functions linked into the app binary. Strings cross that boundary
 * as null-terminated UTF-8 buffers made by StringUtils.
 */
using Plugins.Utils;

namespace Audio
{
	using System;
	using System.Runtime.InteropServices;

	public abstract class IAudioPlayer
	{
		public abstract bool IsPlayingMusic
		{
			get;
		}

		public abstract void Init();

		public abstract void PlayMusic(string path, bool loop, float volume);

		public abstract void StopMusic();

		public abstract void PauseMusic();

		public abstract void ResumeMusic();

		public abstract void SetMusicVolume(float volume);
	}

	public class IOSAudioPlayer : IAudioPlayer
	{
		[DllImport("__Internal")]
		static extern void IOSAudioPlayerInit();

		[DllImport("__Internal")]
		static extern void IOSAudioPlayerPlayMusic(IntPtr pathPtr, bool loop, float volume);

		[DllImport("__Internal")]
		static extern void IOSAudioPlayerStopMusic();

		[DllImport("__Internal")]
		static extern bool IOSAudioPlayerIsPlayingMusic();

		[DllImport("__Internal")]
		static extern void IOSAudioPlayerPauseMusic();

		[DllImport("__Internal")]
		static extern void IOSAudioPlayerResumeMusic();

		[DllImport("__Internal")]
		static extern void IOSAudioPlayerSetMusicVolume(float volume);

		public override bool IsPlayingMusic
		{
			get
			{
				return IOSAudioPlayerIsPlayingMusic();
			}
		}

		public override void Init()
		{
			IOSAudioPlayerInit();
		}

		public override void PlayMusic(string path, bool loop, float volume)
		{
			// Paths are relative to the streaming assets folder; for example "music/menu.mp3"
			// becomes streamingAssetsPath + "/music/menu.mp3".
			var musicPath = UnityEngine.Application.streamingAssetsPath + "/" + path;
			var pathPtr = StringUtils.AllocNativeUtf8FromString(musicPath);
			IOSAudioPlayerPlayMusic(pathPtr, loop, volume);
			// The buffer is freed as soon as the native call returns, so native code must copy the
			// path if it keeps it.
			Marshal.FreeHGlobal(pathPtr);
		}

		public override void StopMusic()
		{
			IOSAudioPlayerStopMusic();
		}

		public override void PauseMusic()
		{
			IOSAudioPlayerPauseMusic();
		}

		public override void ResumeMusic()
		{
			IOSAudioPlayerResumeMusic();
		}

		public override void SetMusicVolume(float volume)
		{
			IOSAudioPlayerSetMusicVolume(volume);
		}
	}
}
