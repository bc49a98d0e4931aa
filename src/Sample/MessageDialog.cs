using System;
using Sce.PlayStation.HighLevel.UI;

namespace Sample
{
	/// <summary>A message with a CLOSE button, shown above the store.</summary>
	public class MessageDialog : Dialog
	{
		/// <summary>True while the message is shown.</summary>
		public bool view;
		private Label text;

		public MessageDialog()
		{
			SetPosition(230, 172);
			SetSize(500, 200);

			text = new Label();
			text.SetPosition(20, 30);
			text.SetSize(460, 50);
			text.HorizontalAlignment = HorizontalAlignment.Center;
			AddChildLast(text);

			var close = new Button { Text = "CLOSE" };
			close.SetPosition(170, 120);
			close.SetSize(160, 60);
			close.ButtonAction += OnClose;
			AddChildLast(close);
		}

		public void Open(string message)
		{
			text.Text = message;
			view = true;
			Show();
		}

		/// <summary>Closes the message (its CLOSE button, or Back through AppMain).</summary>
		public void OnClose(object sender, TouchEventArgs e)
		{
			if (!view)
				return;
			view = false;
			Hide();
		}
	}
}
