// Stands in for the PlayStation Mobile SDK audio: nothing is heard, but players keep time and state.
using System;
using System.Diagnostics;

namespace Sce.PlayStation.Core.Audio
{
	public enum SoundStatus { Playing, Stopped }
	public enum BgmStatus { Stopped, Playing, Paused }

	public class Sound
	{
		internal double m_seconds;

		// The length comes from the WAV header: data size / byte rate.
		public Sound(string path)
		{
			byte[] b = Sce.PlayStation.Core.Host.Read(path, 1 << 16);
			int rate = 0;
			for (int i = 12; i + 8 <= b.Length; i += 8 + (BitConverter.ToInt32(b, i + 4) + 1 & ~1))
			{
				string id = System.Text.Encoding.ASCII.GetString(b, i, 4);
				if (id == "fmt " && i + 16 <= b.Length) rate = BitConverter.ToInt32(b, i + 16);
				if (id == "data") { m_seconds = rate > 0 ? (double)(uint)BitConverter.ToInt32(b, i + 4) / rate : 0; break; }
			}
		}

		public SoundPlayer CreatePlayer() { return new SoundPlayer(this); }
	}

	public class SoundPlayer
	{
		Sound m_sound;
		Stopwatch m_clock = new Stopwatch();
		float m_rate = 1;
		bool m_loop;

		internal SoundPlayer(Sound sound) { m_sound = sound; }

		/// <summary>
		/// Volume is ignored here, as nothing is heard; the SDK player applies it.
		/// </summary>
		public float Volume { set { } }
		public float PlaybackRate { set { m_rate = value; } }
		public bool Loop { set { m_loop = value; } }

		public SoundStatus Status
		{
			get { return m_clock.IsRunning && (m_loop || m_clock.Elapsed.TotalSeconds < m_sound.m_seconds / m_rate) ? SoundStatus.Playing : SoundStatus.Stopped; }
		}

		public void Play() { m_clock.Restart(); }
		public void Stop() { m_clock.Reset(); }
		public void Dispose() { Stop(); }
	}

	public class Bgm
	{
		/// <summary>
		/// This only checks that the file exists, because a zero-byte read still throws when it is
		/// missing; the SDK loads the music.
		/// </summary>
		public Bgm(string path) { Sce.PlayStation.Core.Host.Read(path, 0); }

		public BgmPlayer CreatePlayer() { return new BgmPlayer(); }
		public void Dispose() { }
	}

	public class BgmPlayer
	{
		BgmStatus m_status = BgmStatus.Stopped;

		internal BgmPlayer() { }

		public float Volume { get; set; }
		public bool Loop { get; set; }
		public BgmStatus Status { get { return m_status; } }

		public void Play() { m_status = BgmStatus.Playing; }
		public void Stop() { m_status = BgmStatus.Stopped; }
		public void Resume() { m_status = BgmStatus.Playing; }
		public void Dispose() { Stop(); }
	}
}
