// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Audio): sound and music files are checked for,
// and their players accept play and stop, but make no sound.
namespace Sce.PlayStation.Core.Audio
{
	public class Sound
	{
		public Sound(string fileName) { StandInFiles.Resolve(fileName); }
		public SoundPlayer CreatePlayer() { return new SoundPlayer(); }
	}

	public class SoundPlayer
	{
		public void Play() { }
	}

	public class Bgm
	{
		public Bgm(string fileName) { StandInFiles.Resolve(fileName); }
		public BgmPlayer CreatePlayer() { return new BgmPlayer(); }
	}

	public class BgmPlayer
	{
		public void Play() { }
		public void Stop() { }
	}
}
