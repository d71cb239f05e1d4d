/*
 * Plays one background music track on Android by driving a single android.media.MediaPlayer
 * through JNI. Init creates the player once and must run before PlayMusic. PlayMusic resets the
 * player, binds an asset from the app package, prepares and starts it. The pause, resume, volume
 * and stop calls then act on that same player.
 */
namespace Audio
{
	using UnityEngine;

	public class AndroidAudioPlayer : IAudioPlayer
	{
		private AndroidJavaObject player;

		// do not using MediaPlayer for frequent, short audios
		// for that purpose use SoundPool
		private const int AndroidStreamMusic = 3;

		public override void Init()
		{
			if (player == null)
			{
				// Created only once, so later Init calls keep the existing player and its state.
				player = new AndroidJavaObject("android.media.MediaPlayer");
				if (player != null)
				{
					player.Call("setAudioStreamType", AndroidStreamMusic);
				}
			}
		}

		public override bool IsPlayingMusic
		{
			get
			{
				return player != null && player.Call<bool>("isPlaying");
			}
		}

		public override void PauseMusic()
		{
			if (IsPlayingMusic)
			{
				player.Call("pause");
			}
		}

		/// <summary>
		/// The player is reset first, which returns it to idle, the only state in which
		/// setDataSource is accepted, so a new track can replace one that is playing.
		/// </summary>
		public override void PlayMusic(string path, bool loop, float volume)
		{
			// https://developer.android.com/reference/android/media/MediaPlayer.html#reset()
			player.Call("reset");

            using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject assets = currentActivity.Call<AndroidJavaObject>("getAssets"))
            using (AndroidJavaObject afd = assets.Call<AndroidJavaObject>("openFd", path))
            using (AndroidJavaObject fileDescriptor = afd.Call<AndroidJavaObject>("getFileDescriptor"))
            {
                // The asset sits inside the package file, so the descriptor is paired with its
                // start offset and length to read just that slice.
                try
                {
                    player.Call("setDataSource", fileDescriptor, afd.Call<long>("getStartOffset"), afd.Call<long>("getLength"));
                }
                finally
                {
                    afd.Call("close");
                }
            }

            player.Call("setLooping", loop);
            // https://developer.android.com/reference/android/media/MediaPlayer.html#prepare()
            player.Call("prepare");
            SetMusicVolume(volume);
            // prepare blocks until the source is ready, and volume is set after it so playback
            // starts at the requested level.
            player.Call("start");
        }

		public override void ResumeMusic()
		{
			if (player != null)
			{
				player.Call("start");
			}
		}

		public override void SetMusicVolume(float volume)
		{
			if (player != null)
			{
				// The same value goes to the left and right channels.
				player.Call("setVolume", volume, volume);
			}
		}

		public override void StopMusic()
		{
			if (player != null)
			{
				player.Call("stop");
			}
		}
	}
}
