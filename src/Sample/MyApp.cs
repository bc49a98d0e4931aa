using System;
using Sce.PlayStation.HighLevel.UI;

namespace Sample
{
	/// <summary>
	/// The UI scene of store mode: a start panel with a START button that opens the store.
	/// </summary>
	public class MyApp : Scene
	{
		/// <summary>True while the start panel is the one in use (shown, store closed).</summary>
		public bool view = true;
		public StoreDialog store;
		private Panel startPanel;

		public MyApp()
		{
			startPanel = new Panel();
			startPanel.SetSize(960, 544);

			var title = new Label { Text = "STORE" };
			title.SetPosition(380, 150);
			title.SetSize(200, 50);
			startPanel.AddChildLast(title);

			var start = new Button { Text = "START" };
			start.SetPosition(380, 300);
			start.SetSize(200, 60);
			start.ButtonAction += OnStart;
			startPanel.AddChildLast(start);

			RootWidget.AddChildLast(startPanel);
			store = new StoreDialog(OnStoreClosed);
		}

		/// <summary>Opens the store (the START button, or Enter through AppMain).</summary>
		public void OnStart(object sender, TouchEventArgs e)
		{
			if (store.view)
				return;
			view = false;
			startPanel.Visible = false;
			store.Open();
		}

		private void OnStoreClosed()
		{
			view = true;
			startPanel.Visible = true;
		}
	}
}
