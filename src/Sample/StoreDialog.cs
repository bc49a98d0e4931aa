using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Services;
using Sce.PlayStation.HighLevel.UI;

namespace Sample
{
	/// <summary>
	/// The store: the game's products from the billing service in a list of MyStoreItem rows, a BUY button
	/// for the checked one and a CLOSE button that returns to the game. Answers are shown in msg.
	/// </summary>
	public class StoreDialog : Dialog
	{
		/// <summary>The one product the game sells.</summary>
		public const string FullVersionLabel = "full_version";

		/// <summary>True while the store is open.</summary>
		public bool view;
		/// <summary>True while the billing dialog runs.</summary>
		public bool dialogIsBusy;
		/// <summary>BUY: enabled only while a product is checked.</summary>
		public Button Button_1;
		public MessageDialog msg = new MessageDialog();

		private readonly Action closed;
		private readonly InAppPurchaseDialog billing = new InAppPurchaseDialog();
		private readonly ListPanel list = new ListPanel();
		private readonly List<MyStoreItem> rows = new List<MyStoreItem>();
		private IReadOnlyList<InAppPurchaseProduct> products = new List<InAppPurchaseProduct>();
		private int checkedIndex = -1;
		private bool purchasing;

		public StoreDialog(Action closed)
		{
			this.closed = closed;
			SetSize(960, 544);

			var title = new Label { Text = "STORE" };
			title.SetPosition(90, 20);
			title.SetSize(300, 50);
			AddChildLast(title);

			list.SetPosition(90, 90);
			list.SetSize(780, 352);
			list.SetListItemCreator(MyStoreItem.Creator);
			list.SetListItemUpdater(UpdateRow);
			list.ItemSelected += OnItemSelected;
			AddChildLast(list);

			Button_1 = new Button { Text = "BUY", Enabled = false };
			Button_1.SetPosition(510, 460);
			Button_1.SetSize(170, 60);
			Button_1.ButtonAction += OnPurchase;
			AddChildLast(Button_1);

			var close = new Button { Text = "CLOSE" };
			close.SetPosition(700, 460);
			close.SetSize(170, 60);
			close.ButtonAction += OnClose;
			AddChildLast(close);

			billing.Finished += OnBillingFinished;
		}

		/// <summary>Shows the store and asks the billing service for the game's products.</summary>
		public void Open()
		{
			view = true;
			checkedIndex = -1;
			Button_1.Enabled = false;
			products = new List<InAppPurchaseProduct>();
			ShowProducts();
			Show();
			RequestProducts();
		}

		/// <summary>Buys the checked product (BUY, or Enter through AppMain).</summary>
		public void OnPurchase(object sender, TouchEventArgs e)
		{
			if (!view || dialogIsBusy || checkedIndex < 0)
				return;
			purchasing = true;
			dialogIsBusy = true;
			billing.Purchase(products[checkedIndex].Label);
		}

		/// <summary>Closes the store and returns to the game (CLOSE, or Back through AppMain).</summary>
		public void OnClose(object sender, TouchEventArgs e)
		{
			if (!view || dialogIsBusy)
				return;
			msg.OnClose(null, null);
			view = false;
			Hide();
			closed();
			PuzzleGameDemo.AppMain.pheMode = false;
		}

		private void RequestProducts()
		{
			dialogIsBusy = true;
			billing.GetProductInfo();
		}

		private void OnBillingFinished(object sender, EventArgs e)
		{
			dialogIsBusy = false;
			if (purchasing)
			{
				purchasing = false;
				if (billing.Result == CommonDialogResult.OK)
				{
					Unlock();
					msg.Open("PURCHASE COMPLETE");
					RequestProducts();
				}
				else
					msg.Open("PURCHASE CANCELLED");
				return;
			}
			products = billing.ProductList;
			Button_1.Enabled = checkedIndex >= 0;
			ShowProducts();
			foreach (InAppPurchaseProduct p in products)
				if (p.Label == FullVersionLabel && p.TicketIsOk)
					Unlock();
		}

		/// <summary>The billing service says the full version is bought: the game keeps that.</summary>
		private static void Unlock()
		{
			if (PuzzleGameDemo.Game.data.fullVersion)
				return;
			PuzzleGameDemo.Game.data.fullVersion = true;
			PuzzleGameDemo.Game.Save();
		}

		private void ShowProducts()
		{
			rows.Clear();
			list.Sections.Clear();
			list.Sections.Add(new ListSection("", products.Count));
			list.UpdateItems();
		}

		private void UpdateRow(ListPanelItem item)
		{
			var row = (MyStoreItem)item;
			InAppPurchaseProduct p = products[item.Index];
			row.ItemIndex = (item.Index + 1).ToString();
			row.ItemName = p.Name;
			row.ItemPrice = p.Price;
			row.ItemTicket = p.TicketIsOk ? "OWNED" : "";
			row.ItemCheck = item.Index == checkedIndex;
			rows.Add(row);
		}

		/// <summary>A tap on a row or its radio button checks that row only.</summary>
		private void OnItemSelected(object sender, ListPanelItemSelectedEventArgs e)
		{
			checkedIndex = e.Item.Index;
			foreach (MyStoreItem row in rows)
				row.ItemCheck = row.Index == checkedIndex;
			Button_1.Enabled = true;
		}
	}
}
