using Sce.PlayStation.Core.Services;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Xunit;

namespace PuzzleGameDemo.Tests
{
	/// <summary>Job 10: the store (UI scene Sample.MyApp) from the title's GO STORE.</summary>
	public class StoreTests
	{
		/// <summary>GO STORE, then the start panel's START by pad Enter: the store asks for the products.</summary>
		static void OpenStore()
		{
			Play.Tap(736, 144, 5);
			Play.Frames("pad Enter;pad;wait 5");
		}

		[Fact]
		public void GoStoreShowsTheStoreSceneWhoseStartListsTheProductAndCloseReturnsToTheGame()
		{
			Play.Start();
			Play.Frames("pad Enter");	// held from the title on: not a press in the store scene
			Play.Tap(736, 144, 5);
			Assert.True(AppMain.pheMode);
			Assert.True(Play.Shows("STORE @ 380,150"));
			Assert.True(Play.Shows("START @ 380,300"));

			Play.Frames("pad;pad Enter;pad;wait 5");
			Assert.True(AppMain.app.store.view);
			// a MyStoreItem row: index, name and price at its own places in the list
			Assert.True(Play.Shows("1 @ 138,118"));
			Assert.True(Play.Shows("Full version @ 184,118"));
			Assert.True(Play.Shows("BUY"));

			Play.Tap(785, 544 - 490, 5);
			Assert.False(AppMain.pheMode);
			Assert.Same(Game.Instance.TitleScene, Director.Instance.CurrentScene);
			Assert.True(Play.Shows("START @ 608,112"));
		}

		/// <summary>
		/// Not bought first, then bought: the stand-in's ticket cannot be taken back, so both live in this one test
		/// and no other test reads the ticket.
		/// </summary>
		[Fact]
		public void APurchaseEndsNotBoughtAndABoughtFullVersionIsSavedAndOpensTheMapTrialLock()
		{
			Play.Start();
			OpenStore();
			Assert.False(Play.Shows("OWNED"));
			Play.Tap(200, 544 - 130, 5);	// the row
			Play.Tap(595, 544 - 490, 5);	// BUY
			Assert.True(Play.Shows("PURCHASE CANCELLED"));
			Play.Frames("pad Back;pad;wait 5");
			Assert.False(Play.Shows("PURCHASE CANCELLED"));
			Assert.True(AppMain.app.store.view);	// one Back closes the message alone
			Play.Tap(785, 544 - 490, 5);	// CLOSE
			Assert.False(AppMain.pheMode);
			Assert.False(Game.data.fullVersion);

			InAppPurchaseDialog.TestOnlyMarkBought("full_version");
			OpenStore();
			Assert.True(Play.Shows("OWNED"));
			Assert.True(Game.data.fullVersion);
			Play.Frames("pad Back;pad;wait 5");
			Assert.False(AppMain.pheMode);

			Play.Start(fresh: false);
			Assert.True(Game.data.fullVersion);
			Play.ToMap();
			Play.Tap(362, 118);
			Assert.False(Play.Shows("PLEASE BUY THE FULL VERSION"));
			Assert.Same(Game.Instance.GameScene, Director.Instance.CurrentScene);
		}
	}
}
