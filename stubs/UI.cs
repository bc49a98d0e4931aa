// Stand-in for the PlayStation Mobile SDK's UI toolkit (Sce.PlayStation.HighLevel.UI), written from the
// game's calls. It draws nothing: UISystem.Render hands each visible text to Screen, which prints it.
// It keeps the widget tree, positions and taps; it does no layout by anchors, no fonts, colours, effects,
// scrolling or animation.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Services;

namespace Sce.PlayStation.HighLevel.UI
{
	[Flags]
	public enum Anchors { None = 0, Top = 1, Bottom = 2, Height = 4, Left = 8, Right = 16, Width = 32 }
	public enum LayoutOrientation { Horizontal, Vertical }
	public enum CheckBoxStyle { CheckBox, RadioButton }
	public enum LineBreak { Character, Word }
	public enum HorizontalAlignment { Left, Center, Right }
	public enum TextTrimming { None, Character, EllipsisCharacter }

	public struct UIColor
	{
		public float R, G, B, A;
		public UIColor(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
	}

	/// <summary>A font choice; the stand-in loads no font.</summary>
	public class UIFont
	{
		public UIFont(FontAlias alias, int size, FontStyle style) { }
	}

	/// <summary>The event data of a tap. The stand-in carries no touch details.</summary>
	public class TouchEventArgs : EventArgs { }

	/// <summary>Accepted by UISystem.SetScene; the stand-in has no transitions.</summary>
	public class SceneTransition { }

	/// <summary>A rectangle in pixels relative to its parent (origin top-left, y down), with children in draw order.</summary>
	public class Widget
	{
		private readonly List<Widget> children = new List<Widget>();
		internal float X, Y, Width, Height;

		public string Name { get; set; }
		public bool Visible { get; set; } = true;
		/// <summary>Kept but not applied: the stand-in never resizes a parent.</summary>
		public Anchors Anchors { get; set; }
		public Widget Parent { get; private set; }
		internal IReadOnlyList<Widget> ChildList { get { return children; } }

		public void SetPosition(float x, float y) { X = x; Y = y; }
		public void SetSize(float width, float height) { Width = width; Height = height; }

		public void AddChildLast(Widget child)
		{
			if (child.Parent != null)
				child.Parent.children.Remove(child);
			children.Add(child);
			child.Parent = this;
		}

		internal void RemoveAllChildren()
		{
			foreach (Widget c in children)
				c.Parent = null;
			children.Clear();
		}

		/// <summary>The text this widget shows, or null.</summary>
		internal virtual string DrawnText { get { return null; } }
		/// <summary>True for the widgets a tap is handed to.</summary>
		internal virtual bool TakesTap { get { return false; } }
		internal virtual void OnTap() { }
		/// <summary>False for a child that is outside what this widget shows (list rows past its bottom).</summary>
		internal virtual bool Shows(Widget child) { return true; }
	}

	public class Panel : Widget
	{
		public UIColor BackgroundColor { get; set; }
	}

	public class Label : Widget
	{
		public string Text { get; set; }
		public UIColor TextColor { get; set; }
		public UIFont Font { get; set; }
		public LineBreak LineBreak { get; set; }
		public HorizontalAlignment HorizontalAlignment { get; set; }
		public TextTrimming TextTrimming { get; set; }
		internal override string DrawnText { get { return Text; } }
	}

	public class Button : Widget
	{
		public string Text { get; set; }
		/// <summary>A disabled button ignores taps.</summary>
		public bool Enabled { get; set; } = true;
		public event EventHandler<TouchEventArgs> ButtonAction;
		internal override string DrawnText { get { return Text; } }
		internal override bool TakesTap { get { return true; } }
		internal override void OnTap()
		{
			if (Enabled && ButtonAction != null)
				ButtonAction(this, new TouchEventArgs());
		}
	}

	/// <summary>A check box shows no text. A tap toggles it; a radio button is only ever checked by a tap.</summary>
	public class CheckBox : Widget
	{
		/// <summary>Setting it raises nothing; only a tap that changes it raises CheckedChanged.</summary>
		public bool Checked { get; set; }
		public CheckBoxStyle Style { get; set; }
		public event EventHandler<TouchEventArgs> CheckedChanged;
		internal override bool TakesTap { get { return true; } }
		internal override void OnTap()
		{
			if (Style == CheckBoxStyle.RadioButton && Checked)
				return;
			Checked = !Checked;
			if (CheckedChanged != null)
				CheckedChanged(this, new TouchEventArgs());
		}
	}

	/// <summary>A row of a ListPanel, made by the list's creator and filled by its updater.</summary>
	public class ListPanelItem : Panel
	{
		/// <summary>The row's place among all rows of the list, from 0.</summary>
		public int Index { get; internal set; }
		internal override bool TakesTap { get { return true; } }
	}

	public delegate ListPanelItem ListItemCreator();
	public delegate void ListItemUpdater(ListPanelItem item);

	/// <summary>A section of a ListPanel: a title (the stand-in draws none) and a number of rows.</summary>
	public class ListSection
	{
		public string Title { get; set; }
		public int ItemCount { get; set; }
		public ListSection(string title, int itemCount) { Title = title; ItemCount = itemCount; }
	}

	public class ListPanelItemSelectedEventArgs : EventArgs
	{
		public ListPanelItem Item { get; private set; }
		public ListPanelItemSelectedEventArgs(ListPanelItem item) { Item = item; }
	}

	/// <summary>
	/// Rows stacked top to bottom, section by section. UpdateItems makes every row with the creator and fills it with
	/// the updater. Rows that start below the panel's bottom are not shown (the stand-in does not scroll).
	/// </summary>
	public class ListPanel : Widget
	{
		private ListItemCreator creator;
		private ListItemUpdater updater;

		public List<ListSection> Sections { get; } = new List<ListSection>();
		/// <summary>Raised after a tap on a row (or on a widget in it).</summary>
		public event EventHandler<ListPanelItemSelectedEventArgs> ItemSelected;

		public void SetListItemCreator(ListItemCreator itemCreator) { creator = itemCreator; }
		public void SetListItemUpdater(ListItemUpdater itemUpdater) { updater = itemUpdater; }

		public void UpdateItems()
		{
			RemoveAllChildren();
			float y = 0;
			int index = 0;
			foreach (ListSection section in Sections)
			{
				for (int i = 0; i < section.ItemCount; i++)
				{
					ListPanelItem item = creator();
					item.Index = index++;
					item.SetPosition(0, y);
					AddChildLast(item);
					if (updater != null)
						updater(item);
					y += item.Height;
				}
			}
		}

		internal override bool Shows(Widget child) { return child.Y < Height; }

		internal void Select(ListPanelItem item)
		{
			if (ItemSelected != null)
				ItemSelected(this, new ListPanelItemSelectedEventArgs(item));
		}
	}

	/// <summary>A widget shown above the scene, by Show, until Hide. Its position is on the screen.</summary>
	public class Dialog : Widget
	{
		public void Show() { UISystem.Open(this); }
		public void Hide() { UISystem.Close(this); }
	}

	public class Scene
	{
		/// <summary>The full-screen panel (960x544) that holds the scene's widgets.</summary>
		public Panel RootWidget { get; private set; }
		public Scene()
		{
			RootWidget = new Panel();
			RootWidget.SetSize(UISystem.ScreenWidth, UISystem.ScreenHeight);
		}
	}

	/// <summary>
	/// Holds the current scene and the open dialogs, hands taps to them and "draws" their texts.
	/// Update also advances the in-app purchase stand-in by one frame (see Services.cs).
	/// </summary>
	public static class UISystem
	{
		internal const float ScreenWidth = 960, ScreenHeight = 544;
		private static Scene scene;
		private static readonly List<Dialog> dialogs = new List<Dialog>();
		private static Widget pressed;

		public static void Initialize(GraphicsContext graphics) { }

		public static void SetScene(Scene newScene, SceneTransition transition) { scene = newScene; }

		internal static void Open(Dialog dialog)
		{
			if (!dialogs.Contains(dialog))
				dialogs.Add(dialog);
		}

		internal static void Close(Dialog dialog) { dialogs.Remove(dialog); }

		/// <summary>
		/// A tap is a touch Down and Up on the same widget; it goes to the Button, CheckBox or list row under it,
		/// in the topmost open dialog while one is open (dialogs are modal), else in the scene.
		/// </summary>
		public static void Update(List<TouchData> touches)
		{
			InAppPurchaseDialog.AdvanceFrame();
			if (touches == null || touches.Count == 0)
				return;
			TouchData t = touches[0];
			float x = (t.X + 0.5f) * ScreenWidth, y = (t.Y + 0.5f) * ScreenHeight;
			if (t.Status == TouchStatus.Down)
				pressed = HitTest(x, y);
			else if (t.Status == TouchStatus.Up)
			{
				Widget target = HitTest(x, y);
				if (target != null && target == pressed)
					Tap(target);
				pressed = null;
			}
		}

		public static void Render()
		{
			if (scene != null)
				Draw(scene.RootWidget, 0, 0);
			foreach (Dialog d in dialogs.ToArray())
				Draw(d, 0, 0);
		}

		private static void Draw(Widget w, float parentX, float parentY)
		{
			if (!w.Visible)
				return;
			float x = parentX + w.X, y = parentY + w.Y;
			string text = w.DrawnText;
			if (!string.IsNullOrEmpty(text))
				Screen.Add(text, x, y);
			foreach (Widget c in w.ChildList)
				if (w.Shows(c))
					Draw(c, x, y);
		}

		private static Widget HitTest(float x, float y)
		{
			if (dialogs.Count > 0)
				return Find(dialogs[dialogs.Count - 1], x, y, 0, 0);
			return scene == null ? null : Find(scene.RootWidget, x, y, 0, 0);
		}

		/// <summary>The deepest, topmost visible widget that takes taps under the point.</summary>
		private static Widget Find(Widget w, float x, float y, float parentX, float parentY)
		{
			if (!w.Visible)
				return null;
			float left = parentX + w.X, top = parentY + w.Y;
			IReadOnlyList<Widget> children = w.ChildList;
			for (int i = children.Count - 1; i >= 0; i--)
			{
				if (!w.Shows(children[i]))
					continue;
				Widget found = Find(children[i], x, y, left, top);
				if (found != null)
					return found;
			}
			bool inside = x >= left && x < left + w.Width && y >= top && y < top + w.Height;
			return inside && w.TakesTap ? w : null;
		}

		private static void Tap(Widget target)
		{
			target.OnTap();
			for (Widget w = target; w != null; w = w.Parent)
			{
				var item = w as ListPanelItem;
				if (item != null && item.Parent is ListPanel)
				{
					((ListPanel)item.Parent).Select(item);
					break;
				}
			}
		}
	}
}
