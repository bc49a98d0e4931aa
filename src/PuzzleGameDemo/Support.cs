using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
	/// <summary>
	/// Shared helpers of every scene: sprites from cached textures, colours, angles, on-screen buttons, sound and
	/// music.
	/// </summary>
	public static class Support
	{
		private static Dictionary<string, TextureInfo> textures = new Dictionary<string, TextureInfo>();

		/// <summary>
		/// A sprite on the file's texture cut into tilesX by tilesY tiles. The texture is loaded once per path (again
		/// after SpriteUnload).
		/// </summary>
		public static SpriteTile TiledSpriteFromFile(string path, int tilesX, int tilesY)
		{
			TextureInfo info;
			if (!textures.TryGetValue(path, out info))
			{
				info = new TextureInfo(new Texture2D(path, false), new Vector2i(tilesX, tilesY));
				textures.Add(path, info);
			}
			else if (info.Texture == null)
			{
				SpriteReload(path);
			}
			return new SpriteTile(info);
		}

		/// <summary>
		/// Frees the texture of that path (if it is loaded); the sprites made from it keep their TextureInfo for
		/// SpriteReload.
		/// </summary>
		public static void SpriteUnload(string path)
		{
			if (textures[path].Texture != null)
				textures[path].Texture.Dispose();
			textures[path].Texture = null;
		}

		public static void SpriteReload(string path)
		{
			textures[path].Texture = new Texture2D(path, false);
		}

		/// <summary>
		/// A sprite of one colour: a one-pixel texture, scaled by the caller.
		/// </summary>
		public static SpriteTile UnicolorSprite(string name, byte r, byte g, byte b, byte a)
		{
			TextureInfo info;
			if (!textures.TryGetValue(name, out info))
			{
				Texture2D texture = new Texture2D(1, 1, false, PixelFormat.Rgba);
				texture.SetPixels(0, new byte[] { r, g, b, a }, 0, 0, 1, 1);
				info = new TextureInfo(texture, new Vector2i(1, 1));
				textures.Add(name, info);
			}
			return new SpriteTile(info);
		}

		public static Vector4 Color(byte r, byte g, byte b, byte a)
		{
			return new Vector4(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
		}

		/// <summary>
		/// Tints the sprite that runs it (sprite) to color in seconds.
		/// </summary>
		public static ActionBase TinTimeMe(SpriteBase sprite, Vector4 color, float seconds)
		{
			return new TintTo(color, seconds);
		}

		/// <summary>
		/// The angle in degrees of the vector from b to a, e.g. GetArrow(velocity, Vector2.Zero) is the heading.
		/// </summary>
		public static float GetArrow(Vector2 a, Vector2 b)
		{
			return (float)(System.Math.Atan2(a.Y - b.Y, a.X - b.X) * 180.0 / System.Math.PI);
		}

		/// <summary>
		/// The vector of that length at that angle in degrees.
		/// </summary>
		public static Vector2 AddArrow(float angle, float length)
		{
			double r = angle * System.Math.PI / 180.0;
			return new Vector2((float)System.Math.Cos(r), (float)System.Math.Sin(r)) * length;
		}

		/// <summary>
		/// The step that turns angle from toward angle to by rate of the gap, the short way round.
		/// </summary>
		public static float Sabun(float from, float to, float rate)
		{
			float d = ((to - from) % 360 + 540) % 360 - 180;
			return d * rate;
		}

		// ボタン
		private static List<ButtonData> buttons = new List<ButtonData>();
		private static ButtonData pushed;
		private static bool wasTouch;

		public static void AddButton(Node node, float x, float y, float w, float h, delegateButton button, int tx, int ty, int index, GamePadButtons pad)
		{
			ButtonData b = new ButtonData();
			b.SpriteButton = TiledSpriteFromFile("/Application/assets/button.png", 4, 5);
			b.SpriteButton.TileIndex2D = new Vector2i(tx, ty);
			b.SpriteButton.CenterSprite();
			b.SpriteButton.Position = new Vector2(x, y);
			b.x = x;
			b.y = y;
			b.width = w;
			b.height = h;
			b.tx = tx;
			b.ty = ty;
			b.index = index;
			b.button = button;
			b.padButton = pad;
			b.visible = true;
			b.Enable = true;
			node.AddChild(b.SpriteButton);
			buttons.Add(b);
		}

		/// <summary>
		/// A button with its text label under it.
		/// </summary>
		public static void AddButton(Node node, float x, float y, float w, float h, delegateButton button, int tx, int ty, int index, FontMap fontMap, string text, GamePadButtons pad = 0)
		{
			AddButton(node, x, y, w, h, button, tx, ty, index, pad);
			ButtonData b = buttons[buttons.Count - 1];
			b.key = text;
			b.ButtonLabel = new Label();
			b.ButtonLabel.Text = text;
			b.ButtonLabel.FontMap = fontMap;
			b.ButtonLabel.Position = new Vector2(x - w / 2, y - h / 2 - 32);
			node.AddChild(b.ButtonLabel);
		}

		/// <summary>
		/// Takes every live button off the list and off the screen.
		/// </summary>
		public static void ClearButton(Node node)
		{
			foreach (ButtonData b in buttons)
			{
				if (b.SpriteButton.Parent != null)
					b.SpriteButton.Parent.RemoveChild(b.SpriteButton, true);
				if (b.ButtonLabel != null && b.ButtonLabel.Parent != null)
					b.ButtonLabel.Parent.RemoveChild(b.ButtonLabel, true);
			}
			buttons.Clear();
			pushed = null;
		}

		/// <summary>
		/// Fires at most one button: the one a touch went down on and was lifted on, or else the first whose pad
		/// button is newly pressed. x and y are world coordinates.
		/// </summary>
		public static void UpdateButton(int x, int y, bool isTouch, GamePadData pad)
		{
			ButtonData fire = null;
			if (isTouch && !wasTouch)
			{
				pushed = buttons.Find(b => IsOn(b, x, y));
				if (pushed != null)
				{
					pushed.push = true;
					pushed.SpriteButton.Color = Color(128, 128, 128, 255);
				}
			}
			if (!isTouch && pushed != null)
			{
				pushed.push = false;
				pushed.SpriteButton.Color = Color(255, 255, 255, 255);
				if (IsOn(pushed, x, y))
					fire = pushed;
				pushed = null;
			}
			wasTouch = isTouch;
			if (fire == null)
				fire = buttons.Find(b => (pad.ButtonsDown & b.padButton) != 0);
			if (fire != null)
				fire.button(fire.index);
		}

		private static bool IsOn(ButtonData b, int x, int y)
		{
			return System.Math.Abs(x - b.x) <= b.width / 2 && System.Math.Abs(y - b.y) <= b.height / 2;
		}

		/// <summary>
		/// Board's particle bursts: the same particle system as ShotManager.
		/// </summary>
		public class ParticleEffectsManager : ShotManager
		{
		}

		public class SoundSystem
		{
			public static readonly SoundSystem Instance = new SoundSystem();
			private Dictionary<string, SoundPlayer> players = new Dictionary<string, SoundPlayer>();

			/// <summary>
			/// Plays a sound effect of the assets, e.g. "se_expl.wav" or "koe/select3.wav".
			/// </summary>
			public void Play(string name)
			{
				SoundPlayer player;
				if (!players.TryGetValue(name, out player))
				{
					player = new Sound("/Application/assets/" + name).CreatePlayer();
					players.Add(name, player);
				}
				player.Play();
			}
		}

		public class MusicSystem
		{
			public static readonly MusicSystem Instance = new MusicSystem();
			private Dictionary<string, BgmPlayer> players = new Dictionary<string, BgmPlayer>();
			private string playing;

			/// <summary>
			/// Plays a music file of the assets; the music that is already playing goes on.
			/// </summary>
			public void PlayNoClobber(string name)
			{
				if (name == playing)
					return;
				BgmPlayer player;
				if (!players.TryGetValue(name, out player))
				{
					player = new Bgm("/Application/assets/" + name).CreatePlayer();
					players.Add(name, player);
				}
				if (playing != null)
					players[playing].Stop();
				player.Play();
				playing = name;
			}
		}
	}
}
