// Stand-in for the PlayStation Mobile SDK's GameEngine2D (Sce.PlayStation.HighLevel.GameEngine2D and .Base): the
// node tree, the frame clock, the scheduler, actions, scene changes with their cleanup, and the camera mapping work
// for real; rendering only visits the visible nodes (AdHocDraw) and puts each visible Label's text on the text
// screen. No pixels are drawn.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	public struct Vector2i
	{
		public int X, Y;
		public Vector2i(int x, int y) { X = x; Y = y; }
	}

	public enum BlendMode { Normal, Additive }

	public delegate float DTween(float t);

	public static class Math
	{
		public const float Pi = (float)System.Math.PI;
		public static float PowEaseOut(float x, float p) { return 1 - (float)System.Math.Pow(1 - x, p); }
		/// <summary>The length, 0 for a zero vector.</summary>
		public static float SafeLength(this Vector2 v) { return v.Length(); }
		/// <summary>Turns the vector by an angle in radians.</summary>
		public static Vector2 Rotate(this Vector2 v, float angle)
		{
			float c = (float)System.Math.Cos(angle), s = (float)System.Math.Sin(angle);
			return new Vector2(v.X * c - v.Y * s, v.X * s + v.Y * c);
		}
	}

	public static class RandomExtensions
	{
		public static float NextFloat(this Random r) { return (float)r.NextDouble(); }
		public static float NextSignedFloat(this Random r) { return (float)r.NextDouble() * 2 - 1; }
		/// <summary>A point in the square -scale..scale on both axes.</summary>
		public static Vector2 NextVector2(this Random r, float scale = 1) { return new Vector2(r.NextSignedFloat(), r.NextSignedFloat()) * scale; }
	}
}

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	public class Node
	{
		public List<Node> Children = new List<Node>();
		public Node Parent;
		public bool Visible = true;
		public Vector2 Position;
		public Vector2 Scale = Vector2.One;
		/// <summary>A unit vector: the node's angle.</summary>
		public Vector2 Rotation = Vector2.UnitX;
		public event Action AdHocDraw;

		public void AddChild(Node child)
		{
			child.Parent = this;
			Children.Add(child);
		}

		public void RemoveChild(Node child, bool doCleanup)
		{
			Children.Remove(child);
			child.Parent = null;
			if (doCleanup)
				child.Cleanup();
		}

		public void RunAction(ActionBase action)
		{
			action.Target = this;
			action.Start();
			ActionBase.Running.Add(action);
		}

		public void StopAllActions()
		{
			ActionBase.Running.RemoveAll(a => a.Target == this);
		}

		/// <summary>Drops the actions and scheduled functions of this node and of its children.</summary>
		public virtual void Cleanup()
		{
			StopAllActions();
			Scheduler.Instance.Unschedule(this);
			foreach (Node child in Children)
				child.Cleanup();
		}

		internal Vector2 WorldPosition { get { return Parent == null ? Position : Parent.WorldPosition + Position; } }

		internal virtual void Draw()
		{
			if (!Visible)
				return;
			if (AdHocDraw != null)
				AdHocDraw();
			foreach (Node child in Children.ToArray())
				child.Draw();
		}
	}

	public class Camera2D
	{
		Vector2 center = Vector2.Zero;
		Vector2 half = Vector2.One;

		/// <summary>The view is height units high, width in the screen's 960:544 ratio, centred on center.</summary>
		public void SetViewFromHeightAndCenter(float height, Vector2 center)
		{
			this.center = center;
			half = new Vector2(height * 960f / 544f, height) / 2;
		}

		/// <summary>Normalized screen coordinates (-1..1 on both axes, y up) to world coordinates.</summary>
		public Vector2 NormalizedToWorld(Vector2 p) { return center + p * half; }
	}

	public class Scene : Node
	{
		public Camera2D Camera = new Camera2D();
		internal virtual Scene Shown { get { return this; } }
	}

	/// <summary>Current for Duration seconds, then replaces itself with the next scene; it shows the next scene.</summary>
	public class TransitionDirectionalFade : Scene
	{
		public float Duration;
		public DTween Tween;
		internal Scene Next;
		internal float Elapsed;
		public TransitionDirectionalFade(Scene next) { Next = next; }
		internal override Scene Shown { get { return Next; } }
	}

	public class TRS
	{
		/// <summary>The bottom-left corner, relative to the node.</summary>
		public Vector2 T;
		/// <summary>The size.</summary>
		public Vector2 S;
		public Vector2 Center { get { return T + S / 2; } }
		/// <summary>Puts the normalized point n of the quad (0.5, 0.5 is its centre) on the node's origin.</summary>
		public void Centering(Vector2 n) { T = -S * n; }
	}

	public class TextureInfo
	{
		public Texture2D Texture;
		public Vector2i NumTiles;
		public TextureInfo(Texture2D texture, Vector2i numTiles) { Texture = texture; NumTiles = numTiles; }
		public Vector2 TileSizeInPixels { get { return new Vector2(Texture.Width / NumTiles.X, Texture.Height / NumTiles.Y); } }
	}

	public class SpriteBase : Node
	{
		public Vector4 Color = new Vector4(1, 1, 1, 1);
		public BlendMode BlendMode;
		public TRS Quad = new TRS();
		public TextureInfo TextureInfo;
		public bool FlipU;
		public void CenterSprite() { Quad.Centering(new Vector2(0.5f, 0.5f)); }
	}

	public class SpriteTile : SpriteBase
	{
		public Vector2i TileIndex2D;
		public SpriteTile(TextureInfo info)
		{
			TextureInfo = info;
			Quad.S = info.TileSizeInPixels;
		}
	}

	public class SpriteList : Node { }

	public class ScissorNode : Node { }

	public class FontMap
	{
		public FontMap(Font font, int bufferSize) { }
		public FontMap(Font font, string characters, int bufferSize) { }
	}

	public class Label : Node
	{
		public string Text = "";
		public FontMap FontMap;
		public Vector4 Color = new Vector4(1, 1, 1, 1);
		public float HeightScale = 1;

		internal override void Draw()
		{
			if (!Visible)
				return;
			Vector2 p = WorldPosition;
			Screen.Add(Text, p.X, p.Y);
			base.Draw();
		}
	}

	/// <summary>The touch screen as the engine reads it: Pos is normalized, -1..1 on both axes, y up.</summary>
	public static class Input2
	{
		public class TouchData
		{
			public bool Down;
			public Vector2 Pos;
		}

		public static TouchData Touch00
		{
			get
			{
				return new TouchData {
					Down = InputScript.TouchStatus == TouchStatus.Down || InputScript.TouchStatus == TouchStatus.Move,
					Pos = new Vector2(InputScript.Finger.X / 480f - 1, InputScript.Finger.Y / 272f - 1) };
			}
		}
	}

	public class Scheduler
	{
		public static readonly Scheduler Instance = new Scheduler();
		readonly List<KeyValuePair<Node, Action<float>>> entries = new List<KeyValuePair<Node, Action<float>>>();

		/// <summary>func(dt) is called on every Director.Update until the node is cleaned up.</summary>
		public void Schedule(Node node, Action<float> func, float interval, bool paused, int priority = 0)
		{
			entries.Add(new KeyValuePair<Node, Action<float>>(node, func));
		}

		internal void Unschedule(Node node) { entries.RemoveAll(e => e.Key == node); }

		internal void Clear() { entries.Clear(); }

		internal void Update(float dt)
		{
			foreach (var e in entries.ToArray())
				if (entries.Contains(e))
					e.Value(dt);
		}
	}

	public class DirectorGL
	{
		public GraphicsContext Context;
	}

	public class Director
	{
		public static Director Instance { get; private set; }
		public const float FrameTime = 1f / 60f;
		public DirectorGL GL = new DirectorGL();
		public Scene CurrentScene { get; private set; }

		/// <summary>A new engine: no scene, no scheduled function, no running action.</summary>
		public static void Initialize(int spritesCapacity, int drawHelpersCapacity, GraphicsContext context)
		{
			Scheduler.Instance.Clear();
			ActionBase.Running.Clear();
			Instance = new Director();
			Instance.GL.Context = context;
		}

		public void RunWithScene(Scene scene, bool manualLoop) { CurrentScene = scene; }

		/// <summary>Makes scene current and cleans up the scene it replaces.</summary>
		public void ReplaceScene(Scene scene)
		{
			Scene old = CurrentScene;
			CurrentScene = scene;
			if (old != null && old != scene)
				old.Cleanup();
		}

		/// <summary>One frame: the scheduled functions, the running actions and the scene transition advance.</summary>
		public void Update()
		{
			Scheduler.Instance.Update(FrameTime);
			ActionBase.UpdateAll(FrameTime);
			var fade = CurrentScene as TransitionDirectionalFade;
			if (fade != null)
			{
				fade.Elapsed += FrameTime;
				if (fade.Elapsed >= fade.Duration)
					ReplaceScene(fade.Next);
			}
		}

		/// <summary>Visits the shown scene's visible nodes: their AdHocDraw runs and visible labels reach the screen.</summary>
		public void Render()
		{
			Screen.Clear();
			if (CurrentScene != null)
				CurrentScene.Shown.Draw();
		}

		public void PostSwap() { }
	}

	public abstract class ActionBase
	{
		internal static List<ActionBase> Running = new List<ActionBase>();
		public Node Target;
		public bool IsRunning { get; protected set; }

		internal virtual void Start() { IsRunning = true; }
		internal abstract void Step(float dt);

		internal static void UpdateAll(float dt)
		{
			foreach (ActionBase a in Running.ToArray())
			{
				if (!Running.Contains(a))
					continue;
				a.Step(dt);
				if (!a.IsRunning)
					Running.Remove(a);
			}
		}
	}

	public class CallFunc : ActionBase
	{
		readonly Action func;
		public CallFunc(Action func) { this.func = func; }
		internal override void Step(float dt)
		{
			IsRunning = false;
			func();
		}
	}

	/// <summary>An action that lasts Duration seconds and applies Apply(t) with t from 0 to 1 (through Tween).</summary>
	public abstract class ActionWithDuration : ActionBase
	{
		public float Duration;
		public DTween Tween = t => t;
		float elapsed;
		internal override void Start()
		{
			base.Start();
			elapsed = 0;
		}
		internal override void Step(float dt)
		{
			elapsed += dt;
			float t = Duration <= 0 ? 1 : System.Math.Min(elapsed / Duration, 1);
			Apply(Tween(t));
			if (t >= 1)
				IsRunning = false;
		}
		internal virtual void Apply(float t) { }
	}

	public class DelayTime : ActionWithDuration { }

	public class ScaleTo : ActionWithDuration
	{
		protected Vector2 from, to;
		readonly Vector2 target;
		public ScaleTo(Vector2 target, float duration) { this.target = target; Duration = duration; }
		internal override void Start()
		{
			base.Start();
			from = Target.Scale;
			to = Goal();
		}
		internal virtual Vector2 Goal() { return target; }
		internal override void Apply(float t) { Target.Scale = from + (to - from) * t; }
	}

	public class ScaleBy : ScaleTo
	{
		public ScaleBy(Vector2 factor, float duration) : base(factor, duration) { }
		internal override Vector2 Goal() { return from * base.Goal(); }
	}

	public class MoveBy : ActionWithDuration
	{
		readonly Vector2 delta;
		Vector2 from;
		public MoveBy(Vector2 delta, float duration) { this.delta = delta; Duration = duration; }
		internal override void Start()
		{
			base.Start();
			from = Target.Position;
		}
		internal override void Apply(float t) { Target.Position = from + delta * t; }
	}

	/// <summary>Tints a sprite's or a label's Color.</summary>
	public class TintTo : ActionWithDuration
	{
		readonly Vector4 to;
		Vector4 from;
		public TintTo(Vector4 color, float duration) { to = color; Duration = duration; }
		internal override void Start()
		{
			base.Start();
			from = Target is Label ? ((Label)Target).Color : ((SpriteBase)Target).Color;
		}
		internal override void Apply(float t)
		{
			Vector4 c = from + (to - from) * t;
			if (Target is Label)
				((Label)Target).Color = c;
			else
				((SpriteBase)Target).Color = c;
		}
	}

	public class Sequence : ActionBase
	{
		readonly List<ActionBase> actions = new List<ActionBase>();
		int index;
		public void Add(ActionBase action) { actions.Add(action); }
		internal override void Start()
		{
			base.Start();
			index = -1;
			Next();
		}
		void Next()
		{
			index++;
			if (index < actions.Count)
			{
				actions[index].Target = Target;
				actions[index].Start();
			}
		}
		/// <summary>Runs the current action; when it ends, the next one starts in the same frame.</summary>
		internal override void Step(float dt)
		{
			while (index < actions.Count)
			{
				actions[index].Step(dt);
				dt = 0;
				if (actions[index].IsRunning)
					return;
				Next();
			}
			IsRunning = false;
		}
	}

	public class RepeatForever : ActionBase
	{
		public ActionBase InnerAction;
		internal override void Start()
		{
			base.Start();
			InnerAction.Target = Target;
			InnerAction.Start();
		}
		internal override void Step(float dt)
		{
			InnerAction.Step(dt);
			if (!InnerAction.IsRunning)
				InnerAction.Start();
		}
	}
}
