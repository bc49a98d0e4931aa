// Stand-in for the PlayStation Mobile SDK's in-app purchase service (Sce.PlayStation.Core.Services), written
// from the game's calls. It opens no network, shows no system dialog and never sells: every purchase ends not
// bought, and no ticket is held unless a test marks one with InAppPurchaseDialog.TestOnlyMarkBought.
// The products it knows are the ones the game declares in /Application/products.txt.
using System;
using System.Collections.Generic;
using System.IO;

namespace Sce.PlayStation.Core.Services
{
	public enum CommonDialogState { None, Running, Finished }
	public enum CommonDialogResult { OK, Canceled }

	public class InAppPurchaseProduct
	{
		/// <summary>The product's label, as the game declares it (e.g. full_version).</summary>
		public string Label { get; internal set; }
		public string Name { get; internal set; }
		/// <summary>"-": the stand-in's store has no prices.</summary>
		public string Price { get; internal set; }
		/// <summary>True when the user holds the product's ticket (has bought it).</summary>
		public bool TicketIsOk { get; internal set; }
	}

	/// <summary>
	/// One request at a time: GetProductInfo or Purchase sets State to Running; one frame later (the next
	/// UISystem.Update) State is Finished, Result and ProductList hold the answer and Finished is raised.
	/// </summary>
	public class InAppPurchaseDialog
	{
		private const string ProductsFile = "/Application/products.txt";
		private static readonly HashSet<string> bought = new HashSet<string>();
		private static readonly List<InAppPurchaseDialog> running = new List<InAppPurchaseDialog>();
		private CommonDialogResult pendingResult;
		private List<InAppPurchaseProduct> pendingList;

		public CommonDialogState State { get; private set; }
		public CommonDialogResult Result { get; private set; }
		/// <summary>The products of the last finished GetProductInfo.</summary>
		public IReadOnlyList<InAppPurchaseProduct> ProductList { get; private set; } = new List<InAppPurchaseProduct>();
		public event EventHandler Finished;

		/// <summary>Asks for the products with these labels, or for all the game's products when none is given.</summary>
		public void GetProductInfo(params string[] labels)
		{
			var list = new List<InAppPurchaseProduct>();
			foreach (InAppPurchaseProduct p in Declared())
				if (labels == null || labels.Length == 0 || Array.IndexOf(labels, p.Label) >= 0)
					list.Add(p);
			Start(CommonDialogResult.OK, list);
		}

		/// <summary>Asks to buy the product: it always ends Canceled, not bought.</summary>
		public void Purchase(string label)
		{
			Start(CommonDialogResult.Canceled, null);
		}

		/// <summary>For tests only: from now on the product's ticket is held, as if the user had bought it.</summary>
		public static void TestOnlyMarkBought(string label)
		{
			bought.Add(label);
		}

		/// <summary>Called once a frame (by UISystem.Update): finishes the requests started before.</summary>
		internal static void AdvanceFrame()
		{
			foreach (InAppPurchaseDialog d in running.ToArray())
			{
				running.Remove(d);
				d.Result = d.pendingResult;
				if (d.pendingList != null)
					d.ProductList = d.pendingList;
				d.State = CommonDialogState.Finished;
				if (d.Finished != null)
					d.Finished(d, EventArgs.Empty);
			}
		}

		private void Start(CommonDialogResult result, List<InAppPurchaseProduct> list)
		{
			pendingResult = result;
			pendingList = list;
			State = CommonDialogState.Running;
			running.Add(this);
		}

		/// <summary>products.txt: one product a line, its label, a space and its display name.</summary>
		private static List<InAppPurchaseProduct> Declared()
		{
			var list = new List<InAppPurchaseProduct>();
			foreach (string raw in File.ReadAllLines(StandInFiles.Resolve(ProductsFile)))
			{
				string line = raw.Trim();
				if (line.Length == 0)
					continue;
				int space = line.IndexOf(' ');
				string label = space < 0 ? line : line.Substring(0, space);
				string name = space < 0 ? line : line.Substring(space + 1).Trim();
				list.Add(new InAppPurchaseProduct { Label = label, Name = name, Price = "-", TicketIsOk = bought.Contains(label) });
			}
			return list;
		}
	}
}
