/*
 * Checks the title, the browser link, the text language and a save that survives a new start.
 * Further classes check Support's touch and pad button handling, a homing missile shot and
 * SampleSprite's model matrix and text sizing. Each game test opens with Play.Start. Global
 * settings that a test changes, such as the console writer and the UI culture, are put back in a
 * finally block, so a failed assertion cannot leak them into later tests.
 */
using System;
using System.Globalization;
using System.IO;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Xunit;

namespace PuzzleGameDemo.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartShowsTheTitleButtons()
		{
			Play.Start();
			Assert.True(Play.Shows("START"));
			Assert.True(Play.Shows("GO STORE"));
			Assert.True(Play.Shows("MORE GAME"));
		}

		[Fact]
		public void MoreGameOpensTheSiteInTheBrowser()
		{
			Play.Start();
			// Console output is captured while MORE GAME is tapped because the browser request is
			// written there.
			TextWriter console = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				Play.Tap(832, 112);
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("browser: http://www.games.example/psp.html", output.ToString());
		}

		[Theory]
		[InlineData("ja-JP", "戦闘開始", "購入画面へ")]
		[InlineData("fr-FR", "DEMARRAGE", "GO MAGASIN")]
		public void TextsFollowTheSystemLanguage(string culture, string start, string store)
		{
			CultureInfo before = CultureInfo.CurrentUICulture;
			// The title texts are chosen during Start, so the culture only needs to hold while
			// Start runs.
			CultureInfo.CurrentUICulture = new CultureInfo(culture);
			try
			{
				Play.Start();
			}
			finally
			{
				CultureInfo.CurrentUICulture = before;
			}
			Assert.True(Play.Shows(start));
			Assert.True(Play.Shows(store));
		}

		[Fact]
		public void SavedWarFundFleetAndOwnerComeBackInANewStart()
		{
			Play.Start();
			Game.data.score = 4321;
			Shop.MyShipList[0] = new MyShip(3);
			// Save writes Game.data, so the live fleet and system lists are handed to it first.
			Game.data.MyShipList = Shop.MyShipList;
			Map.Stages[5].Type = 0;
			Game.data.MyStageList = Map.Stages;
			Game.Save();

			Play.Start(fresh: false);
			Assert.Equal(4321, Game.data.score);
			Assert.Equal(3, Shop.MyShipList[0].No);
			Assert.Equal(0, Map.Stages[5].Type);
			// System 6 was never changed and must still belong to the enemy.
			Assert.Equal(1, Map.Stages[6].Type);
		}
	}

	public class SupportTests
	{
		/// <summary>
		/// A pad state with no buttons down, so only the touch arguments drive UpdateButton.
		/// </summary>
		private static GamePadData NoPad = new GamePadData();

		[Fact]
		public void ATapFiresItsButtonOnceAndATouchEndingOffItFiresNothing()
		{
			Play.Start();
			int fired = 0;
			Support.ClearButton(Game.Instance.TitleScene);
			Support.AddButton(Game.Instance.TitleScene, 100, 100, 64, 64, i => fired++, 0, 0, 0, GamePadButtons.Circle);

			Support.UpdateButton(100, 100, true, NoPad);
			// Moving to 110,90 while still pressed stays on the button but fires nothing until the
			// release.
			Support.UpdateButton(110, 90, true, NoPad);
			Assert.Equal(0, fired);
			Support.UpdateButton(110, 90, false, NoPad);
			// A second frame with the finger up must not fire the button again.
			Support.UpdateButton(110, 90, false, NoPad);
			Assert.Equal(1, fired);

			Support.UpdateButton(100, 100, true, NoPad);
			// A touch that moves to 300,300 and is released there fires nothing.
			Support.UpdateButton(300, 300, true, NoPad);
			Support.UpdateButton(300, 300, false, NoPad);
			Assert.Equal(1, fired);
		}

		[Fact]
		public void APadButtonFiresOnThePressNotWhileHeldNorTheButtonsItsHandlerAdds()
		{
			Play.Start();
			Play.ToMap();
			Play.Tap(864, 64, 120);                  // SHIPYARD: the first visit shows a message with OK (Enter)
			Play.Frames("pad Enter;wait 20");        // OK closes it; BUILD (Enter) is not fired while held
			Assert.False(Game.Instance.Shop.BuyMode);
			Play.Frames("pad;pad Enter;wait 20");    // BUILD opens the catalogue; its BUILD (Enter) is not fired
			Assert.True(Game.Instance.Shop.BuyMode);
			Assert.Equal(1000, Game.data.score);
			// The unchanged fund and the unchanged three ships show that BUILD never ran.
			Assert.Equal(3, Shop.MyShipList.FindAll(s => s != null).Count);
		}
	}

	public class ShotTests
	{
		[Fact]
		public void AMissileLaunchedAwayFromItsTargetTurnsReachesItAndHurtsIt()
		{
			Play.Start();
			Play.ToMap();
			Play.Tap(120, 424, 120);                 // system 1: the battle waits for the player's choice
			Crystal target = Game.Instance.Board.Crystals.Find(c => c.Type == 1 && c.Life > 0);
			int life = target.Life;
			// The missile starts 200 px left of the target and flies away from it at -5, so it has
			// to turn to reach it. The damage is 30 minus armor, which is 25 for armor 5.
			Vector2 start = target.Sprite.Position + new Vector2(-200, 0);
			Game.Instance.Board.ShotManager.AddParticleMiss(start, new Vector2(-5, 0), Support.Color(255, 255, 255, 255), 1, target);
			Play.Frames("wait 120");
			Assert.Equal(life - (30 - target.Ship.Armor), target.Life);
		}
	}

	public class SampleSpriteTests
	{
		private static Vector2 Transform(Matrix4 m, float x, float y)
		{
			// Applies the 2D rows of a 4×4 matrix M[row, column], with column 3 as the
			// translation.
			return new Vector2(m.M[0, 0] * x + m.M[0, 1] * y + m.M[0, 3], m.M[1, 0] * x + m.M[1, 1] * y + m.M[1, 3]);
		}

		[Fact]
		public void TheModelMatrixTurnsAndScalesAboutTheCentreAndKeepsThePosition()
		{
			var sprite = new Sample.SampleSprite(new Texture2D(64, 64, false, PixelFormat.Rgba), 100, 50);
			Vector2 corner = Transform(sprite.CreateModelMatrix(), 0, 0);
			Assert.Equal(100, corner.X, 3);
			Assert.Equal(50, corner.Y, 3);

			sprite.Degree = 90;
			sprite.ScaleX = 2;
			Vector2 centre = Transform(sprite.CreateModelMatrix(), 32, 32);
			Vector2 turned = Transform(sprite.CreateModelMatrix(), 64, 32);
			// The texture's centre, 32,32, lands at 100 + 32 = 132 and 50 + 32 = 82 whatever the
			// turn or scale. The point 64,32 is 32 px right of the centre; scaled by 2 that is 64,
			// and turned 90° it lands at 82 + 64 = 146 straight below the centre.
			Assert.Equal(132, centre.X, 3);
			Assert.Equal(82, centre.Y, 3);
			Assert.Equal(132, turned.X, 3);
			Assert.Equal(146, turned.Y, 3);
			sprite.Dispose();
		}

		[Fact]
		public void ATextSpriteIsSizedToItsText()
		{
			var font = new Sce.PlayStation.Core.Imaging.Font(Sce.PlayStation.Core.Imaging.FontAlias.System, 20, Sce.PlayStation.Core.Imaging.FontStyle.Regular);
			var sprite = new Sample.SampleSprite("SCORE", 0xff00ff00, font, 10, 20);
			Assert.Equal(font.GetTextWidth("SCORE"), sprite.Texture.Width);
			Assert.Equal(font.Metrics.Height, sprite.Texture.Height);
			Assert.Equal(sprite.Texture.Width / 2, sprite.CenterX);
		}
	}
}
