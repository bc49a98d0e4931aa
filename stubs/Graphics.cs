// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Graphics and .Imaging): textures, fonts and images
// are checked for their files and measured, but nothing is drawn. The "screen" is text: each presented frame
// whose texts differ from the last one prints "frame N:" and one line per visible text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Imaging;

namespace Sce.PlayStation.Core.Graphics
{
	/// <summary>The stand-in's text screen.</summary>
	public static class Screen
	{
		static List<string> drawing = new List<string>();
		static List<string> shown = new List<string>();

		/// <summary>The texts of the last presented frame, in draw order.</summary>
		public static IReadOnlyList<string> Lines { get { return shown; } }

		internal static void Clear() { drawing = new List<string>(); }

		internal static void Add(string text, float x, float y)
		{
			if (!string.IsNullOrEmpty(text))
				drawing.Add("  " + text.Replace(System.Environment.NewLine, " / ") + " @ " + (int)x + "," + (int)y);
		}

		internal static void Present()
		{
			if (drawing.SequenceEqual(shown))
				return;
			shown = drawing;
			Console.WriteLine("frame " + SystemEvents.Frame + ":");
			foreach (string line in shown)
				Console.WriteLine(line);
		}
	}

	public class GraphicsContext
	{
		public void SetClearColor(float r, float g, float b, float a) { }
		public void Clear() { Screen.Clear(); }
		public void SwapBuffers() { Screen.Present(); }
	}

	public enum PixelFormat { Rgba }

	public enum VertexFormat { Float2, Float3 }

	public class Texture2D : IDisposable
	{
		public int Width { get; private set; }
		public int Height { get; private set; }

		/// <summary>Reads the size of a PNG file (its IHDR chunk); the pixels are not loaded.</summary>
		public Texture2D(string fileName, bool mipmap)
		{
			byte[] head = new byte[24];
			using (var s = File.OpenRead(StandInFiles.Resolve(fileName)))
				s.Read(head, 0, head.Length);
			Width = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
			Height = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
		}

		public Texture2D(int width, int height, bool mipmap, PixelFormat format)
		{
			Width = width;
			Height = height;
		}

		public void SetPixels(int level, byte[] pixels, int x, int y, int w, int h) { }
		public Texture2D ShallowClone() { return (Texture2D)MemberwiseClone(); }
		public void Dispose() { }
	}

	public class VertexBuffer : IDisposable
	{
		public VertexBuffer(int vertexCount, params VertexFormat[] formats) { }
		public void SetVertices(int stream, float[] vertices) { }
		public void Dispose() { }
	}
}

namespace Sce.PlayStation.Core.Imaging
{
	public enum FontAlias { System }

	public enum FontStyle { Regular, Bold, Italic }

	public class FontMetrics
	{
		public int Height;
	}

	/// <summary>A font file is checked for, not read: glyphs measure size / 2 wide and size high.</summary>
	public class Font
	{
		public int Size { get; private set; }
		public FontMetrics Metrics { get; private set; }

		public Font(string fileName, int size, FontStyle style)
		{
			StandInFiles.Resolve(fileName);
			Size = size;
			Metrics = new FontMetrics { Height = size };
		}

		public Font(FontAlias alias, int size, FontStyle style)
		{
			Size = size;
			Metrics = new FontMetrics { Height = size };
		}

		public int GetTextWidth(string text) { return text.Length * Size / 2; }
	}

	public enum ImageMode { Rgba }

	public struct ImageSize
	{
		public int Width, Height;
		public ImageSize(int width, int height) { Width = width; Height = height; }
	}

	public struct ImageColor
	{
		public int R, G, B, A;
		public ImageColor(int r, int g, int b, int a) { R = r; G = g; B = b; A = a; }
	}

	public struct ImagePosition
	{
		public int X, Y;
		public ImagePosition(int x, int y) { X = x; Y = y; }
	}

	public class Image : IDisposable
	{
		ImageSize size;
		public Image(ImageMode mode, ImageSize size, ImageColor color) { this.size = size; }
		public void DrawText(string text, ImageColor color, Font font, ImagePosition position) { }
		public byte[] ToBuffer() { return new byte[size.Width * size.Height * 4]; }
		public void Dispose() { }
	}
}
