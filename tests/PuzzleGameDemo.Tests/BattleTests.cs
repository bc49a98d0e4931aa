using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Xunit;

namespace PuzzleGameDemo.Tests
{
	/// <summary>Battles (jobs 5 and 6): opened from the map on system 1, whose one enemy (400 life, no
	/// weapon) sits at 728,256.</summary>
	public class BattleTests
	{
		static Board board { get { return Game.Instance.Board; } }

		static void Attack()
		{
			Play.ToMap();
			Play.Tap(120, 424, 120);
			Assert.Same(Game.Instance.GameScene, Director.Instance.CurrentScene);
		}

		/// <summary>The player taps the enemy on each of its turns until the board ends the battle.</summary>
		static void FightByTaps()
		{
			for (int i = 0; i < 20 && !Game.StopFlag; i++)
				Play.Frames("touch 728 256;up;wait 130");
			Assert.True(Game.StopFlag);
		}

		static int Revenue() { return Map.Stages.Where(s => s.Type == 0).Sum(s => s.Seisan); }

		[Fact]
		public void WonBattlePaysScoreAndRevenueIntoWarFundAndSavesIt()
		{
			Play.Start();
			int fund = Game.data.score;
			Attack();
			FightByTaps();

			int gains = board.PlusScore, revenue = Revenue(), attacked = Map.Stages[1].Seisan;
			Assert.Equal(400, gains);
			Assert.True(Play.Shows("SCORE:" + gains + " @"));
			Assert.Equal(fund + gains + revenue, Game.data.score);
			Play.Frames("wait 400");
			Assert.Same(Game.Instance.MapScene, Director.Instance.CurrentScene);
			Assert.True(Play.Shows("WAR FUND +REVENUE" + revenue + " +MILITARY GAINS" + gains + " @"));
			// the home system, at its top production, keeps showing it after its pay
			Play.Frames("pad Enter;pad;wait 5");
			Assert.True(Play.Shows("100 @ 80,494"));

			Play.Start(fresh: false);
			Assert.Equal(fund + gains + revenue, Game.data.score);
			Assert.Equal(attacked, Map.Stages[1].Seisan);
		}

		[Fact]
		public void LostBattleCostsEveryOwnedSystemTenProduction()
		{
			Play.Start();
			Play.ToMap();
			Map.Stages[2].Type = 0;	// a second owned system; all are at their top production
			int[] before = Map.Stages.Select(s => s.Seisan).ToArray();
			Play.Tap(120, 424, 120);
			foreach (Crystal c in board.Crystals.Where(c => c.Type == 0))
				c.AddLife(-10000);
			Play.Frames("wait 400");

			for (int i = 0; i < Game.STAGE_COUNT; i++)
				Assert.Equal(before[i] - (Map.Stages[i].Type == 0 ? 10 : 0), Map.Stages[i].Seisan);
			Assert.True(Play.Shows("WAR FUND +REVENUE" + (before[0] + before[2]) + " @"));

			// both fleets gone in the same frame: the battle is lost, and paid once
			Play.Start();
			int fund = Game.data.score;
			Attack();
			foreach (Crystal c in board.Crystals)
				c.AddLife(-10000);
			Play.Frames("wait 400");
			Assert.Equal(fund + 100, Game.data.score);
			Assert.True(Play.Shows("WAR FUND +REVENUE100 @"));
		}

		[Fact]
		public void ShipsFollowTheRulesOfBattle()
		{
			Play.Start();
			Shop.MyShipList[0] = new MyShip(3);	// ezghet: CANNON, SHIELD, REPAIR
			Shop.MyShipList[2] = new MyShip(5);	// tormielle: MISSILE, REPAIR, AIRCRAFT
			Attack();
			Crystal aegis = board.Crystals[0], hellcat = board.Crystals[1], carrier = board.Crystals[4], iowa = board.Crystals[9];

			// armor 5 takes 55 of a cannon shell's 60
			Hit(hellcat);
			Assert.Equal(300 - 55, hellcat.Life);

			// a shield holds off every hit until the shielded ship's own next turn
			Use(aegis, Weapon.SHIELD, iowa);
			for (int i = 0; i < 20 && board.SelectedCrystal != iowa; i++)
			{
				Hit(iowa);
				Assert.Equal(700, iowa.Life);
				board.ChangeSelect();
			}
			Hit(iowa);
			Assert.Equal(700 - 55, iowa.Life);

			// repair gives 200 but never more than the ship's life
			Use(aegis, Weapon.REPAIR, iowa);
			Assert.Equal(iowa.Ship.Life, iowa.Life);

			// a paralysed ship loses its turn
			hellcat.Para = true;
			for (int i = 0; i < 20 && hellcat.Para; i++)
			{
				board.ChangeSelect();
				Assert.NotSame(hellcat, board.SelectedCrystal);
			}
			Assert.False(hellcat.Para);

			// a wreck never acts, even when its turn is due
			hellcat.AddLife(-10000);
			hellcat.Trun = 0;
			for (int i = 0; i < 20; i++)
			{
				board.Trun();
				Assert.NotSame(hellcat, board.SelectedCrystal);
				Assert.True(board.SelectedCrystal.Life > 0);
			}

			// aircraft bring the wreck back as a ship of the carrier's side
			Use(carrier, Weapon.AIRCRAFT, hellcat);
			Assert.Equal(carrier.Type, hellcat.Type);
			Assert.Same(Board.Ship[1], hellcat.Ship);
			Assert.Equal(Board.Ship[1].Life, hellcat.Life);
		}

		/// <summary>A cannon shell lands on c through the board's ShotManager.</summary>
		static void Hit(Crystal c)
		{
			board.ShotManager.AddParticleShot(c.Sprite.Position, Vector2.Zero, Support.Color(255, 255, 255, 255), 1, c);
			board.ShotManager.Tick(1 / 60f);
		}

		/// <summary>The ship in slot a fires weapon w at t until its attack is done.</summary>
		static void Use(Crystal a, Weapon w, Crystal t)
		{
			a.WpnNo = a.Ship.WpnNo.IndexOf(w);
			a.TagetCrystal = t;
			for (int i = 0; i < 200 && a.TagetCrystal != null; i++)
				a.AttackTick();
			Assert.Null(a.TagetCrystal);
		}

		[Fact]
		public void PauseOffersResumeAndEscapeToTheMap()
		{
			Play.Start();
			Attack();
			Play.Frames("pad Start;pad;wait 5");
			Assert.True(Play.Shows("RESUME"));
			Assert.True(Play.Shows("ESCAPE"));
			Play.Tap(Game.ButtonYes, 160, 120);
			Assert.Same(Game.Instance.MapScene, Director.Instance.CurrentScene);
		}

		[Fact]
		public void ConqueringAllSystemsPays10000AndStartsOver()
		{
			Play.Start();
			Play.ToMap();
			foreach (Stage s in Map.Stages)
				s.Type = 0;
			Map.Stages[1].Type = 1;
			Map.Stages[1].Seisan = 50;	// one win takes its last 50
			Play.Tap(120, 424, 120);
			FightByTaps();
			int fund = Game.data.score;
			Play.Frames("wait 400");

			Assert.Equal(fund + 10000, Game.data.score);
			Assert.True(Play.Shows("CONGRATULATIONS"));
			Assert.Equal(1, Map.Stages.Count(s => s.Type == 0));
		}
	}
}
