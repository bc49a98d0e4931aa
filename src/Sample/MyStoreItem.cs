/*
 * Builds one row of a UI list panel: a check box drawn as a radio button and four white text
 * labels, whose text is read and written through the Item properties. The constructor runs
 * InitializeWidget, which creates the widgets, styles them, adds them as children, applies the
 * horizontal layout and calls UpdateLanguage. Only after that is the optional CheckedChanged
 * handler attached. SetWidgetLayout can later switch between the horizontal row and a vertical
 * arrangement, and it records the choice for the default-effect methods.
 */
using System;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.UI;

namespace Sample
{
	public class MyStoreItem : ListPanelItem
	{
	private Sce.PlayStation.HighLevel.UI.CheckBox CheckBox_1;
	private Sce.PlayStation.HighLevel.UI.Label Label_1;
	private Sce.PlayStation.HighLevel.UI.Label Label_2;
	private Sce.PlayStation.HighLevel.UI.Label Label_3;
	private Sce.PlayStation.HighLevel.UI.Label Label_4;
	
	/// <summary>
	/// Last orientation passed to SetWidgetLayout. InitializeDefaultEffect and StartDefaultEffect
	/// switch on it.
	/// </summary>
	private LayoutOrientation _currentLayoutOrientation;
	
	private void InitializeWidget()
	{
		InitializeWidget(LayoutOrientation.Horizontal);
	}
	
	/// <summary>
	/// The widgets must be created first, because the layout step and every Item property use these
	/// fields.
	/// </summary>
	private void InitializeWidget(LayoutOrientation orientation)
	{
		
		// Create the widgets
		CheckBox_1 = new Sce.PlayStation.HighLevel.UI.CheckBox();
		CheckBox_1.Name = "CheckBox_1";
		Label_1 = new Sce.PlayStation.HighLevel.UI.Label();
		Label_1.Name = "Label_1";
		Label_2 = new Sce.PlayStation.HighLevel.UI.Label();
		Label_2.Name = "Label_2";
		Label_3 = new Sce.PlayStation.HighLevel.UI.Label();
		Label_3.Name = "Label_3";
		Label_4 = new Sce.PlayStation.HighLevel.UI.Label();
		Label_4.Name = "Label_4";
		
		// Set the widgets properties
		CheckBox_1.Style = CheckBoxStyle.RadioButton;
		Label_1.TextColor = new Sce.PlayStation.HighLevel.UI.UIColor(1.00f, 1.00f, 1.00f, 1.00f);
		Label_1.Font = new Sce.PlayStation.HighLevel.UI.UIFont(FontAlias.System, 25, FontStyle.Regular);
		Label_1.LineBreak = LineBreak.Character;
		Label_1.HorizontalAlignment = HorizontalAlignment.Center;
		Label_2.TextColor = new Sce.PlayStation.HighLevel.UI.UIColor(1.00f, 1.00f, 1.00f, 1.00f);
		Label_2.Font = new Sce.PlayStation.HighLevel.UI.UIFont(FontAlias.System, 25, FontStyle.Regular);
		Label_2.LineBreak = LineBreak.Character;
		Label_3.TextColor = new Sce.PlayStation.HighLevel.UI.UIColor(1.00f, 1.00f, 1.00f, 1.00f);
		Label_3.Font = new Sce.PlayStation.HighLevel.UI.UIFont(FontAlias.System, 25, FontStyle.Regular);
		Label_3.TextTrimming = TextTrimming.Character;
		Label_3.LineBreak = LineBreak.Character;
		Label_3.HorizontalAlignment = HorizontalAlignment.Right;
		Label_4.TextColor = new Sce.PlayStation.HighLevel.UI.UIColor(1.00f, 1.00f, 1.00f, 1.00f);
		Label_4.Font = new Sce.PlayStation.HighLevel.UI.UIFont(FontAlias.System, 25, FontStyle.Regular);
		Label_4.LineBreak = LineBreak.Character;
		Label_4.HorizontalAlignment = HorizontalAlignment.Right;
		
		// Add widgets to the container
		this.BackgroundColor = new Sce.PlayStation.HighLevel.UI.UIColor(0.00f, 0.00f, 0.00f, 0.047058824f);
		AddChildLast(CheckBox_1);
		AddChildLast(Label_1);
		AddChildLast(Label_2);
		AddChildLast(Label_3);
		AddChildLast(Label_4);
		
		// Set layout.
		SetWidgetLayout(orientation);
		
		UpdateLanguage();
	}
	/// <summary>
	/// Sizes the item and places its five children for the given orientation, then stores that
	/// orientation. In the horizontal row the widgets run left to right with small gaps: for
	/// example, Label_2 spans x 94 to 514 and Label_3 starts at 516. Label_2 stretches with the
	/// row's width, while Label_3 and Label_4 stay tied to the right edge.
	/// </summary>
	public void SetWidgetLayout(LayoutOrientation orientation)
	{
		switch (orientation) {
		// The vertical layout swaps the item's size to 88 by 780.
		case LayoutOrientation.Vertical:
			this.SetSize(88.00f, 780.00f);
			this.Anchors = Anchors.None;
			CheckBox_1.SetPosition(17.00f, 18.00f);
			CheckBox_1.SetSize(56.00f, 56.00f);
			CheckBox_1.Anchors = Anchors.Top | Anchors.Right | Anchors.Left | Anchors.Bottom;
			CheckBox_1.Visible = true;
			Label_1.SetPosition(17.00f, 18.00f);
			Label_1.SetSize(214.00f, 36.00f);
			Label_1.Anchors = Anchors.Top | Anchors.Right | Anchors.Left | Anchors.Bottom;
			Label_1.Visible = true;
			Label_2.SetPosition(277.00f, 78.00f);
			Label_2.SetSize(214.00f, 36.00f);
			Label_2.Anchors = Anchors.Top | Anchors.Right | Anchors.Left | Anchors.Bottom;
			Label_2.Visible = true;
			Label_3.SetPosition(500.00f, 78.00f);
			Label_3.SetSize(214.00f, 36.00f);
			Label_3.Anchors = Anchors.Top | Anchors.Right | Anchors.Left | Anchors.Bottom;
			Label_3.Visible = true;
			Label_4.SetPosition(500.00f, 78.00f);
			Label_4.SetSize(214.00f, 36.00f);
			Label_4.Anchors = Anchors.Top | Anchors.Right | Anchors.Left | Anchors.Bottom;
			Label_4.Visible = true;
			break;
		case LayoutOrientation.Horizontal:
			this.SetSize(780.00f, 88.00f);
			this.Anchors = Anchors.None;
			CheckBox_1.SetPosition(12.00f, 26.00f);
			CheckBox_1.SetSize(39.00f, 39.00f);
			CheckBox_1.Anchors = Anchors.Right | Anchors.Left | Anchors.Bottom;
			CheckBox_1.Visible = true;
			Label_1.SetPosition(48.00f, 28.00f);
			Label_1.SetSize(44.00f, 36.00f);
			Label_1.Anchors = Anchors.Right | Anchors.Left | Anchors.Bottom;
			Label_1.Visible = true;
			Label_2.SetPosition(94.00f, 28.00f);
			Label_2.SetSize(420.00f, 36.00f);
			Label_2.Anchors = Anchors.Left | Anchors.Width | Anchors.Bottom;
			Label_2.Visible = true;
			Label_3.SetPosition(516.00f, 28.00f);
			Label_3.SetSize(121.00f, 36.00f);
			Label_3.Anchors = Anchors.Right | Anchors.Width | Anchors.Bottom;
			Label_3.Visible = true;
			Label_4.SetPosition(639.00f, 28.00f);
			Label_4.SetSize(101.00f, 36.00f);
			Label_4.Anchors = Anchors.Right | Anchors.Width | Anchors.Bottom;
			Label_4.Visible = true;
			break;
		}
		// This is stored even when neither case matched.
		_currentLayoutOrientation = orientation;
	}
	public void UpdateLanguage()
	{
	}
	/// <summary>
	/// Both cases are empty, so neither orientation sets up an effect here.
	/// </summary>
	public void InitializeDefaultEffect()
	{
		switch (_currentLayoutOrientation) {
		case LayoutOrientation.Vertical:
		break;
		case LayoutOrientation.Horizontal:
		break;
		}
	}
	/// <summary>
	/// As in InitializeDefaultEffect, neither case starts an effect.
	/// </summary>
	public void StartDefaultEffect()
	{
		switch (_currentLayoutOrientation) {
		case LayoutOrientation.Vertical:
		break;
		case LayoutOrientation.Horizontal:
		break;
		}
	}
	
	/// <summary>
	/// Factory for the list panel. Items made here get no CheckedChanged handler.
	/// </summary>
	public static ListPanelItem Creator()
	{
		return new MyStoreItem(null);
	}
	
	/// <summary>
	/// The handler is attached after InitializeWidget, because CheckBox_1 is null until then.
	/// </summary>
	public MyStoreItem(EventHandler<TouchEventArgs> onCheck = null)
	{
		InitializeWidget();
		if (onCheck != null)
		{
			CheckBox_1.CheckedChanged += onCheck;
		}
	}
	
	/// <summary>
	/// Reads and writes the check box state directly.
	/// </summary>
	public bool ItemCheck
	{
	set
	{
		CheckBox_1.Checked = value;
	}
	get
	{
		return CheckBox_1.Checked;
	}
	}
	
	/// <summary>
	/// Index text, shown centred in Label_1.
	/// </summary>
	public string ItemIndex
	{
	set
	{
		Label_1.Text = value;
	}
	get
	{
		return Label_1.Text;
	}
	}
	
	public string ItemName
	{
	set
	{
		Label_2.Text = value;
	}
	get
	{
		return Label_2.Text;
	}
	}
	
	/// <summary>
	/// Price text, right-aligned. Text that is too long is trimmed by character.
	/// </summary>
	public string ItemPrice
	{
	set
	{
		Label_3.Text = value;
	}
	get
	{
		return Label_3.Text;
	}
	}
	
	/// <summary>
	/// Ticket text, right-aligned in the last column.
	/// </summary>
	public string ItemTicket
	{
	set
	{
		Label_4.Text = value;
	}
	get
	{
		return Label_4.Text;
	}
	}
	}
}
