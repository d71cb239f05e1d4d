/*
 * Stand-in for android.media.MediaPlayer: its states for the calls that the game makes, and what
 * it would play. There is no sound device, so a player plays from start until pause, stop or reset.
 */
namespace Android
{
	using System;

	public class MediaPlayer
	{
		private enum State
		{
			Idle,
			Initialized,
			Prepared,
			Started,
			Paused,
			Stopped
		}

		/// <summary>
		/// The player created last, which the host reads as the device's music output.
		/// </summary>
		public static MediaPlayer Last;

		private State state;

		public MediaPlayer()
		{
			Last = this;
		}

		public string DataSource { get; private set; }

		public bool Looping { get; private set; }

		public float LeftVolume { get; private set; } = 1;

		public float RightVolume { get; private set; } = 1;

		/// <summary>
		/// There is no sound device, so every stream type plays alike.
		/// </summary>
		public void setAudioStreamType(int streamType)
		{
		}

		public void reset()
		{
			state = State.Idle;
			DataSource = null;
		}

		public void setDataSource(FileDescriptor fd, long offset, long length)
		{
			Expect("setDataSource", State.Idle);
			DataSource = fd.Path;
			state = State.Initialized;
		}

		public void setLooping(bool looping)
		{
			Looping = looping;
		}

		public void prepare()
		{
			Expect("prepare", State.Initialized, State.Stopped);
			state = State.Prepared;
		}

		public void setVolume(float leftVolume, float rightVolume)
		{
			LeftVolume = leftVolume;
			RightVolume = rightVolume;
		}

		public void start()
		{
			Expect("start", State.Prepared, State.Started, State.Paused);
			state = State.Started;
		}

		public void pause()
		{
			Expect("pause", State.Started, State.Paused);
			state = State.Paused;
		}

		public void stop()
		{
			Expect("stop", State.Prepared, State.Started, State.Paused, State.Stopped);
			state = State.Stopped;
		}

		public bool isPlaying()
		{
			return state == State.Started;
		}

		private void Expect(string call, params State[] states)
		{
			if (Array.IndexOf(states, state) < 0)
			{
				throw new IllegalStateException(call + " called in state " + state);
			}
		}
	}

	public class IllegalStateException : InvalidOperationException
	{
		public IllegalStateException(string message)
			: base(message)
		{
		}
	}
}
