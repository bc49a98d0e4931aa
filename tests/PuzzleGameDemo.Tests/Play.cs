using System;
using System.IO;
using System.Linq;
using PuzzleGameDemo;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PuzzleGameDemo.Tests
{
	/// <summary>Starts the game as AppMain.Main does and runs its frames on an input script.</summary>
	public static class Play
	{
		public const string SaveFile = "/Documents/data.dat";

		/// <summary>A new start; fresh drops the save first. It ends on the title, its fade-in done, pad and finger
		/// released.</summary>
		public static void Start(bool fresh = true)
		{
			Directory.CreateDirectory("/Documents");
			if (fresh)
				File.Delete(SaveFile);
			AppMain.pheMode = false;
			InputScript.Use("");
			AppMain.InitializeG();
			AppMain.InitializeTitle();
			SystemEvents.CheckEvents();
			Director.Instance.Update();
			AppMain.RenderSub();
			AppMain.RenderSub();
			AppMain.Initialize();
			Frames("pad;up;wait 128");
		}

		/// <summary>Runs the frames of the script (commands as in the README), as AppMain.Main's loop does.</summary>
		public static void Frames(string script)
		{
			InputScript.Use(script.Replace(";", "\n"));
			while (true)
			{
				SystemEvents.CheckEvents();
				if (InputScript.Ended)
					return;
				AppMain.Update();
				AppMain.Render();
			}
		}

		/// <summary>A tap at a screen point, then frames to let the scene change settle.</summary>
		public static void Tap(int x, int y, int wait = 90)
		{
			Frames("touch " + x + " " + y + ";up;wait " + wait);
		}

		public static bool Shows(string text)
		{
			return Screen.Lines.Any(l => l.StartsWith("  " + text));
		}

		/// <summary>From the title to the map.</summary>
		public static void ToMap()
		{
			Tap(640, 176, 120);
		}
	}
}
