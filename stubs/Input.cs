// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Input and .Environment): the touch screen and the
// pad are read from an input script (standard input, or a test's own text), one command a frame; the system
// settings come from the process. No real device, no browser, no network.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Sce.PlayStation.Core.Input
{
	[Flags]
	public enum GamePadButtons
	{
		Left = 1 << 0, Up = 1 << 1, Right = 1 << 2, Down = 1 << 3,
		Square = 1 << 4, Cross = 1 << 5, Circle = 1 << 6, Triangle = 1 << 7,
		L = 1 << 8, R = 1 << 9, Start = 1 << 10, Select = 1 << 11,
		Enter = 1 << 12, Back = 1 << 13,
	}

	public struct GamePadData
	{
		public GamePadButtons Buttons;
		public GamePadButtons ButtonsDown;
		public float AnalogLeftX, AnalogLeftY;
	}

	public static class GamePad
	{
		public static GamePadData GetData(int port) { return InputScript.Pad; }
	}

	public enum TouchStatus { None, Down, Up, Move }

	/// <summary>X and Y are normalized -0.5..0.5 from the screen centre, y down.</summary>
	public struct TouchData
	{
		public float X, Y;
		public TouchStatus Status;
		public int ID;
	}

	public static class Touch
	{
		public static List<TouchData> GetData(int port)
		{
			var list = new List<TouchData>();
			if (InputScript.TouchStatus != TouchStatus.None)
				list.Add(new TouchData { X = InputScript.Finger.X / 960f - 0.5f, Y = 0.5f - InputScript.Finger.Y / 544f, Status = InputScript.TouchStatus });
			return list;
		}
	}

	/// <summary>
	/// The stand-in's input script: `touch X Y`, `up`, `pad NAME ...`, `stick X Y`, `wait N` (see README). Standard
	/// input is read by default; a test hands in its own text with Use, and its end only stops the input.
	/// </summary>
	public static class InputScript
	{
		static TextReader reader;
		static bool fromConsole = true;
		static int waitFrames;
		static bool fingerDown, wasDown;
		static GamePadButtons held, heldBefore;
		static float stickX, stickY;
		internal static Vector2 Finger;
		internal static TouchStatus TouchStatus;
		internal static GamePadData Pad;
		public static bool Ended { get; private set; }

		public static void Use(string script)
		{
			reader = new StringReader(script);
			fromConsole = false;
			Ended = false;
			waitFrames = 0;
		}

		/// <summary>Called once a frame by SystemEvents.CheckEvents.</summary>
		internal static void NextFrame()
		{
			if (waitFrames > 0)
				waitFrames--;
			else
				ReadCommand();
			TouchStatus = fingerDown ? (wasDown ? TouchStatus.Move : TouchStatus.Down) : (wasDown ? TouchStatus.Up : TouchStatus.None);
			wasDown = fingerDown;
			Pad = new GamePadData { Buttons = held, ButtonsDown = held & ~heldBefore, AnalogLeftX = stickX, AnalogLeftY = stickY };
			heldBefore = held;
		}

		static void ReadCommand()
		{
			if (reader == null)
				reader = Console.In;
			while (true)
			{
				string line = Ended ? null : reader.ReadLine();
				if (line == null)
				{
					if (fromConsole)
						System.Environment.Exit(0);
					Ended = true;
					return;
				}
				int hash = line.IndexOf('#');
				if (hash >= 0)
					line = line.Substring(0, hash);
				string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length == 0)
					continue;
				switch (w[0])
				{
				case "touch":
					fingerDown = true;
					Finger = new Vector2(Number(w[1]), Number(w[2]));
					return;
				case "up":
					fingerDown = false;
					return;
				case "pad":
					held = 0;
					for (int i = 1; i < w.Length; i++)
						held |= (GamePadButtons)Enum.Parse(typeof(GamePadButtons), w[i], true);
					return;
				case "stick":
					stickX = Number(w[1]);
					stickY = Number(w[2]);
					return;
				case "wait":
					waitFrames = int.Parse(w[1]) - 1;
					return;
				default:
					throw new InvalidDataException("unknown input command: " + line);
				}
			}
		}

		static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
	}
}

namespace Sce.PlayStation.Core.Environment
{
	public static class SystemEvents
	{
		internal static int Frame;

		/// <summary>Marks the start of a frame: the input script advances here.</summary>
		public static void CheckEvents()
		{
			Frame++;
			Input.InputScript.NextFrame();
		}
	}

	public enum YesNoLayout { CROSS_YES, CIRCLE__YES }

	public static class SystemParameters
	{
		public static string Language { get { return CultureInfo.CurrentUICulture.Name; } }
		public static YesNoLayout YesNoLayout { get { return YesNoLayout.CROSS_YES; } }
	}

	public static class Shell
	{
		public struct Action
		{
			internal string Url;
			public static Action BrowserAction(string url) { return new Action { Url = url }; }
		}

		/// <summary>Opens nothing: prints the browser action's address.</summary>
		public static void Execute(ref Action action)
		{
			Console.WriteLine("browser: " + action.Url);
		}
	}
}
