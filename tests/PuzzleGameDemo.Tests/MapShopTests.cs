/*
 * Drives the star map and the shipyard through Play's scripted taps and pad frames, then checks
 * the current scene, the text on screen, the war fund and the fleet. Each test begins with
 * Play.Start, so it opens on the title with a new save. The helpers build on one another:
 * ToCatalogue goes through ToShipyard, which goes through Play.ToMap. Fleet turns the six slots
 * into ship numbers so a whole fleet compares as one array. Tests of saving call Play.Start(fresh:
 * false) to reload what the game wrote.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Xunit;

namespace PuzzleGameDemo.Tests
{
	/// <summary>Jobs 3, 4, 7, 8 and 9: the star map, attacking a system, the map's pause and the shipyard.</summary>
	public class MapShopTests
	{
		static Scene Current { get { return Director.Instance.CurrentScene; } }

		/// <summary>The shipyard from the map's SHIPYARD button, its first-visit help closed with OK.</summary>
		static void ToShipyard()
		{
			Play.ToMap();
			// SHIPYARD, with 120 frames for the scene change; 864,160 is then the first-visit
			// help's OK.
			Play.Tap(864, 64, 120);
			Play.Tap(864, 160, 10);
		}

		/// <summary>The shipyard's BUILD catalogue; pad Right is held for the given frames (15 px of scroll each).</summary>
		static void ToCatalogue(int rightFrames = 0)
		{
			ToShipyard();
			// With rightFrames 52 the catalogue scrolls about 52 × 15 = 780 px, and cards are 256
			// apart, so card 3 (PHILADELPHIA) is centred; 120 frames give about 1800 px, card 7.
			Play.Tap(736, 64, 10);
			if (rightFrames > 0)
				Play.Frames("pad Right;wait " + rightFrames + ";pad;wait 40");
		}

		static int[] Fleet()
		{
			// An empty slot becomes -1 and a ship its No, so a fresh start reads { -1, 0, -1, 1,
			// -1, 2 }.
			return Shop.MyShipList.Select(s => s == null ? -1 : s.No).ToArray();
		}

		[Fact]
		public void TheMapShowsThirteenSystemsAndItsButtonsAndThePadStepsOverAttackableSystems()
		{
			Play.Start();
			Play.ToMap();
			Assert.Same(Game.Instance.MapScene, Current);
			// Each system's production label is drawn as a line of the form "  number @ x,y", so
			// this counts 13 systems.
			Assert.Equal(13, Screen.Lines.Count(l => Regex.IsMatch(l, @"^  \d+ @ ")));
			Assert.True(Play.Shows("115 @ 362,118"));
			Assert.True(Play.Shows("WAR FUND:1000"));
			Assert.True(Play.Shows("SHIPYARD"));
			Assert.True(Play.Shows("PAUSE"));
			// the player's own system runs one tint loop, not one more for each time its colour was set
			var running = (System.Collections.IList)typeof(ActionBase).GetField("Running", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.Equal(1, running.Cast<ActionBase>().Count(a => a.Target == Map.Stages[0].Sprite));

			Play.Frames("pad Right;pad;wait 2");
			Assert.Same(Map.Stages[1], Game.Instance.Map.ActiveStage);
			Play.Frames("pad Down;pad;wait 2");
			Assert.Same(Map.Stages[2], Game.Instance.Map.ActiveStage);
			// System 0 is the player's own: stepping back from 1 skips it and wraps to 12.
			Play.Frames("pad Left;pad;pad Up;pad;wait 2");
			Assert.Same(Map.Stages[12], Game.Instance.Map.ActiveStage);
		}

		[Fact]
		public void TouchingASystemOrPadCursorAndEnterOpensTheBattle()
		{
			Play.Start();
			Play.ToMap();
			Play.Tap(120, 424);
			Assert.Same(Game.Instance.GameScene, Current);

			Play.Start();
			Play.ToMap();
			// Right picks system 1 and Enter opens it; the pad is released between the two so that
			// each counts as a press.
			Play.Frames("pad Right;pad;pad Enter;pad;wait 90");
			Assert.Same(Game.Instance.GameScene, Current);
		}

		[Fact]
		public void ATrialLockedSystemAsksForTheFullVersionWithGoStoreAndCancel()
		{
			Play.Start();
			Play.ToMap();
			// The system at 362,118 is trial-locked, so the map stays up and shows the message.
			Play.Tap(362, 118);
			Assert.Same(Game.Instance.MapScene, Current);
			Assert.True(Play.Shows("PLEASE BUY THE FULL VERSION"));
			Assert.True(Play.Shows("GO STORE"));

			// 864,160 is CANCEL here: the message closes and store mode stays off, while GO STORE
			// at 96,160 turns AppMain.pheMode on.
			Play.Tap(864, 160, 5);
			Assert.False(Play.Shows("PLEASE BUY THE FULL VERSION"));
			Assert.True(Play.Shows("SHIPYARD"));
			Assert.False(AppMain.pheMode);

			Play.Tap(362, 118, 5);
			Play.Tap(96, 160, 5);
			Assert.True(AppMain.pheMode);
		}

		[Fact]
		public void WithNoShipInTheFleetASystemAsksForAShip()
		{
			Play.Start();
			for (int i = 0; i < 6; i++)
				Shop.MyShipList[i] = null;
			Play.ToMap();
			Play.Tap(120, 424);
			Assert.Same(Game.Instance.MapScene, Current);
			Assert.True(Play.Shows("PLEASE SET A SHIP"));
			Play.Tap(864, 160, 5);
			Assert.False(Play.Shows("PLEASE SET A SHIP"));
			Assert.True(Play.Shows("PAUSE"));

			// by pad: an Enter that closes the message and is still held does not open it again
			Play.Frames("pad Right;pad;pad Enter;pad;wait 2");
			Assert.True(Play.Shows("PLEASE SET A SHIP"));
			Play.Frames("pad Enter;wait 5");
			Assert.False(Play.Shows("PLEASE SET A SHIP"));
		}

		[Fact]
		public void PauseCancelReturnsToTheMapAndGoTitleGoesToTheTitle()
		{
			Play.Start();
			Play.ToMap();
			// 96,64 is the map's PAUSE button.
			Play.Tap(96, 64, 5);
			Assert.True(Play.Shows("GO TITLE"));
			Assert.True(Play.Shows("GIVE UP"));
			Assert.True(Play.Shows("CANCEL"));

			Play.Tap(864, 160, 5);
			Assert.False(Play.Shows("GO TITLE"));
			Assert.True(Play.Shows("SHIPYARD"));

			// by pad: Triangle is GIVE UP, Back is CANCEL
			Play.Frames("pad Start;pad;pad Triangle;pad;wait 5");
			Assert.True(Play.Shows("DO YOU GIVE UP?"));
			// Back closes the question, Start opens the pause again, and Back then cancels it; the
			// bare pad frames release the buttons so that each one is a fresh press.
			Play.Frames("pad Back;pad;pad Start;pad;pad Back;pad;wait 5");
			Assert.False(Play.Shows("GO TITLE"));
			Assert.True(Play.Shows("SHIPYARD"));

			Play.Tap(96, 64, 5);
			// GO TITLE, with 150 frames for the scene change.
			Play.Tap(480, 160, 150);
			Assert.Same(Game.Instance.TitleScene, Current);
			Assert.True(Play.Shows("START"));
		}

		[Fact]
		public void GiveUpAsksThenResetsTheWarKeepsDevelopedShipsAndGoesToTheTitle()
		{
			Play.Start();
			// Sets state that GIVE UP must reset: fund 5000, a PHILADELPHIA (No 3) in slot 0, ship
			// 3 developed and system 1 owned.
			Game.data.score = 5000;
			Shop.MyShipList[0] = new MyShip(3);
			Board.Ship[3].Lock = false;
			Map.Stages[1].Type = 0;
			Play.ToMap();

			Play.Tap(96, 64, 5);
			Play.Tap(672, 160, 5);
			Assert.True(Play.Shows("DO YOU GIVE UP?"));
			// CANCEL on the question leaves the fund at 5000.
			Play.Tap(864, 160, 5);
			Assert.Equal(5000, Game.data.score);
			Assert.True(Play.Shows("SHIPYARD"));

			Play.Tap(96, 64, 5);
			Play.Tap(672, 160, 5);
			Play.Tap(96, 160, 150);
			// The fund and fleet return to their starting values and system 1 goes back to the
			// enemy, but ship 3 stays developed.
			Assert.Equal(1000, Game.data.score);
			Assert.Equal(new[] { -1, 0, -1, 1, -1, 2 }, Fleet());
			Assert.Equal(1, Map.Stages[1].Type);
			Assert.False(Board.Ship[3].Lock);
			Assert.Same(Game.Instance.TitleScene, Current);
		}

		[Fact]
		public void DraggingAShipOntoAnotherSlotSwapsThemAndMapSavesTheFleet()
		{
			Play.Start();
			ToShipyard();
			Assert.Same(Game.Instance.ShopScene, Current);
			// slot 1 (HELLCAT) at 400,112 onto slot 2 (empty) at 160,272, then slot 3 (CORSAIR) onto slot 5 (IOWA)
			Play.Frames("touch 400 112;touch 280 192;touch 160 272;up;wait 20");
			Play.Frames("touch 400 272;touch 400 352;touch 400 432;up;wait 20");
			// The first drag swaps HELLCAT (0) with the empty slot 2, giving { -1, -1, 0, 1, -1, 2
			// }; the second swaps slot 3's CORSAIR (1) with slot 5's IOWA (2).
			Assert.Equal(new[] { -1, -1, 0, 2, -1, 1 }, Fleet());

			// MAP writes the fleet to the save, which the fresh-free start reads back.
			Play.Tap(864, 64, 120);
			Assert.Same(Game.Instance.MapScene, Current);
			Play.Start(fresh: false);
			Assert.Equal(new[] { -1, -1, 0, 2, -1, 1 }, Fleet());
		}

		[Fact]
		public void DraggingAShipOntoTheTrashAsksThenSellsItForHalfItsCost()
		{
			Play.Start();
			ToShipyard();
			// Slot 5's IOWA is dragged onto the trash at the top right.
			const string drag = "touch 400 432;touch 560 300;touch 720 200;up;wait 20";
			Play.Frames(drag);
			Assert.True(Play.Shows("DO YOU SELL THE IOWA  500"));
			Assert.True(Play.Shows("SELL"));
			// CANCEL refuses the sale: the fund stays at 1000 and slot 5 keeps IOWA (No 2).
			Play.Tap(864, 160, 20);
			Assert.Equal(1000, Game.data.score);
			Assert.Equal(2, Fleet()[5]);

			Play.Frames(drag);
			Play.Tap(96, 160, 20);
			// SELL pays half of IOWA's cost: 1000 + 500 = 1500, and slot 5 is emptied.
			Assert.Equal(1500, Game.data.score);
			Assert.Equal(new[] { -1, 0, -1, 1, -1, -1 }, Fleet());
		}

		[Fact]
		public void PadRightHighlightsAShipAndSquareSendsItToTheTrash()
		{
			Play.Start();
			ToShipyard();
			Play.Frames("pad Right;pad;wait 2");
			Crystal highlighted = Game.Instance.Shop.Crystals[1];
			// The highlighted ship is tinted with this colour.
			Assert.Equal(Support.Color(255, 55, 65, 255), highlighted.Sprite.Color);
			Assert.True(Play.Shows("HELLCAT"));

			Play.Frames("pad Square;pad;wait 20");
			Assert.True(Play.Shows("DO YOU SELL THE HELLCAT  5"));
			Play.Frames("pad Enter;pad;wait 5");
			// HELLCAT sells for 5, half of its build cost of 10, so the fund goes to 1005.
			Assert.Equal(1005, Game.data.score);
			Assert.Equal(new[] { -1, -1, -1, 1, -1, 2 }, Fleet());
		}

		[Fact]
		public void TheCatalogueScrollsByDragAndPadAndCancelGoesBack()
		{
			Play.Start();
			ToCatalogue();
			Assert.True(Play.Shows("HELLCAT @ 416,376"));
			// A leftward drag of 280 px moves the catalogue on by one card, and it then settles on
			// CORSAIR.
			Play.Frames("touch 700 300;touch 600 300;touch 500 300;touch 420 300;up;wait 60");
			Assert.True(Play.Shows("CORSAIR @ 416,376"));
			// 17 frames of 15 px give 255 px, one card on to IOWA; 34 frames give 510 px, back two
			// cards to HELLCAT.
			Play.Frames("pad Right;wait 17;pad;wait 40");
			Assert.True(Play.Shows("IOWA @ 416,376"));
			Play.Frames("pad Left;wait 34;pad;wait 40");
			Assert.True(Play.Shows("HELLCAT @ 416,376"));
			// held past the end, it stops with the last card centred
			Play.Frames("pad Right;wait 200;pad;wait 40");
			// The scroll is capped at 10 cards × 256 px = 2560, although 200 frames would carry it
			// to 3000.
			Assert.Equal(10 * 256f, Game.Instance.Shop.Scroll);

			Play.Tap(864, 64, 5);
			Assert.False(Game.Instance.Shop.BuyMode);
			Assert.True(Play.Shows("SHIPBUILDING"));
			Assert.True(Play.Shows("MAP"));
		}

		[Fact]
		public void BuildPutsTheShipInTheFirstFreeSlotForItsCost()
		{
			Play.Start();
			ToCatalogue();
			// BUILD on HELLCAT costs 10, so 1000 becomes 990 and the ship fills slot 0, the first
			// empty one.
			Play.Frames("touch 96 64;up;wait 5");
			Assert.True(Play.Shows("NEW SHIP"));
			Assert.Equal(990, Game.data.score);
			Assert.Equal(new[] { 0, 0, -1, 1, -1, 2 }, Fleet());
			Play.Frames("wait 110");
			Assert.True(Play.Shows("SHIPBUILDING"));
		}

		[Fact]
		public void DevelopUnlocksALockedShipForFiveTimesItsCost()
		{
			Play.Start();
			// One short of PHILADELPHIA's develop cost of 2500, five times its cost of 500.
			Game.data.score = 2499;
			ToCatalogue(52);
			Assert.True(Play.Shows("PHILADELPHIA @ 416,376"));
			Assert.True(Play.Shows("DEVELOP COST:2500"));
			Assert.True(Play.Shows("DEVELOP @"));
			Play.Tap(96, 64, 5);
			Assert.True(Play.Shows("NOT ENOUGH WAR FUND"));
			Assert.True(Board.Ship[3].Lock);
			Play.Tap(864, 160, 5);

			Game.data.score = 2500;
			Play.Tap(96, 64, 5);
			Assert.False(Board.Ship[3].Lock);
			Assert.False(Game.data.Lock[3]);
			// The exact cost leaves the fund at 0. The lock is cleared in both the ship table and
			// the save data, and no ship is built.
			Assert.Equal(0, Game.data.score);
			Assert.Equal(new[] { -1, 0, -1, 1, -1, 2 }, Fleet());
			Play.Tap(864, 160, 5);
			Assert.True(Play.Shows("BUILD @"));
		}

		[Fact]
		public void NotEnoughWarFundAndAFullFleetRefuseABuild()
		{
			Play.Start();
			// 5 is less than HELLCAT's cost of 10.
			Game.data.score = 5;
			ToCatalogue();
			Play.Tap(96, 64, 5);
			Assert.True(Play.Shows("NOT ENOUGH WAR FUND"));
			Assert.Equal(new[] { -1, 0, -1, 1, -1, 2 }, Fleet());
			Play.Tap(864, 160, 5);

			Game.data.score = 1000;
			for (int i = 0; i < 6; i++)
				Shop.MyShipList[i] = new MyShip(1);
			Play.Tap(96, 64, 5);
			Assert.True(Play.Shows("SHIP IS FULL"));
			// A full fleet refuses the build before any charge is made.
			Assert.Equal(1000, Game.data.score);
		}

		[Fact]
		public void ATrialLockedShipOffersGoStore()
		{
			Play.Start();
			ToCatalogue(120);
			Assert.True(Play.Shows("WILDCAT @ 416,376"));
			Assert.True(Play.Shows("GO STORE"));
			// For a trial-locked ship the action button is GO STORE, which turns on store mode and
			// builds nothing.
			Play.Tap(96, 64, 5);
			Assert.True(AppMain.pheMode);
			Assert.Equal(new[] { -1, 0, -1, 1, -1, 2 }, Fleet());
		}
	}
}
