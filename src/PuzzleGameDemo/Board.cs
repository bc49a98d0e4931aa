/*
 * Runs one turn-based battle between the player's ships and a stage's enemy ships, each shown as a
 * crystal on a grid. The constructor fills a static ship catalogue, creates the crystal grid and
 * overlay sprites, and adds them as children in the order they are drawn; Refresh then places the
 * player's fleet in the two left columns and the stage's enemies in the rest. Each Tick runs
 * AttackTick, which advances attacks and can end the battle through Win or GameOver, then
 * UpdateInput, then counts WaitCount down; when it reaches zero NextCrystal picks the next crystal
 * through ChangeSelect and Trun, and either lets an enemy act on its own or hands the turn to
 * touch and gamepad input. SelectedCrystal, ShipSelectMode and WaitCount are the shared state
 * tying these steps together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Audio = Sce.PlayStation.Core.Audio;
using Font = Sce.PlayStation.Core.Imaging.Font;
using FontStyle = Sce.PlayStation.Core.Imaging.FontStyle;

namespace PuzzleGameDemo
{
	public class CrystalBlinker
	{
	}

	public class Board : Node
	{
		/// <summary>
		/// Tile size used to offset each crystal's life bar, score popup and life label from the
		/// tile center: with 160 the offset is (-64, -32).
		/// </summary>
		public static float CrystalSize = 160;

		public Vector2 StartPos = new Vector2(0, 0);
		public Vector2 OldPos = new Vector2(0, 0);

		public Vector2 Boost = new Vector2(0, 0);

		public static Vector2 Disp = new Vector2(0, 0);
		private int max_shot { get { return 768; } }

		public SpriteTile	Message;
		public Label		NameLabel;

		public Vector2 CrystalsOffset = new Vector2(428, 96);

		public Vector2 CrystalsOffsetLeft = new Vector2(128, 96);

		public Vector2i BoardSize;
		public SpriteList SpriteList;
		public Crystal SelectedCrystal;

		public List<Crystal> Crystals;
		public List<PlusScoreLabel> PlusScoreLabels;
		public SpriteTile Mentamu;

		public SpriteTile Background;
		public SpriteTile CrystalHighlight;
		public SpriteTile CrystalLockon;
		public SpriteTile Finger;

		/// <summary>
		/// Touch state of the previous and current frame; a tap counts only on the false-to-true
		/// edge.
		/// </summary>
		public bool WasTouch;
		public bool IsTouch;
		public Vector2	TouchStart = new Vector2(0, 0);
		public int ComboCount;
		/// <summary>
		/// Turn timer lowered once per Tick: NextCrystal runs on the tick it reaches exactly 0, and
		/// player commands are accepted only while it is negative; SelectCrystal and NextCrystal
		/// set it to 110 to space turns apart.
		/// </summary>
		public int WaitCount;
		public int NextWaitCount;

		public ScissorNode ScissorNode;

		public Label ScoreLabel;

		public int WaterValue = 0;
		public static int WaterLimit = 10000;
		public SpriteTile WaterTileBackground;
		public SpriteTile WaterTile;

		public Vector2 WaterTileBaseScale;

		public Support.ParticleEffectsManager ParticleEffectsManager;
		public ShotManager ShotManager;

		public float MentamuIn;

		/// <summary>
		/// Which crystals the current weapon may target, set by SelectWeapon: 0 living Type 1
		/// crystals, 1 living Type 0 crystals, 2 Type 0 crystals with no life left. SetSelectRing,
		/// CheckActive and UpdateInput all branch on it.
		/// </summary>
		public int ShipSelectMode;
		public bool WaterMode;

		public Label WeaponLabel;
		/// <summary>
		/// Maps a weapon's numeric value to a tile index on the button sheet; ChangeSelect indexes
		/// it with the weapon cast to byte, so each weapon value must be below its 19 entries.
		/// </summary>
		public List<int> WpnButtonNo = new List<int>();
		/// <summary>
		/// Indexed by weapon value, not by slot; only the selected ship's weapons are made visible.
		/// </summary>
		public SpriteTile[] WeaponButton;
		public SpriteTile WaterCanPanel;

		public int WaterNoTouchCounter;

		public Crystal HintCrystal;
		public Sequence HintSequence;
		public int HintDelayCounter;

		public Vector2	HintRestorePosition = new Vector2();

		public CrystalBlinker CrystalBlinker;

		/// <summary>
		/// Gamepad cursor column and row. They are only used modulo the board size and are kept far
		/// above zero (10000, or an index plus 30000 or 40000), so repeated decrements never make
		/// the modulo, and with it the list index, negative.
		/// </summary>
		private int ActiveX = 10000;
		private int ActiveY = 10000;
		/// <summary>
		/// Crystal under the gamepad lock-on cursor; CheckActive only ever sets it, so callers null
		/// it before a search.
		/// </summary>
		private Crystal ActiveCrystal = null;

		/// <summary>
		/// Each flag holds whether its button was down last frame, so a held button acts once per
		/// press; ActiveMode is true while the gamepad cursor is choosing a target rather than a
		/// weapon.
		/// </summary>
		private bool ActiveRight = false;
		private bool ActiveLeft = false;
		private bool ActiveUp = false;
		private bool ActiveDown = false;
		private bool ActiveEnter = false;
		private bool ActiveMode = false;

		public King King;

		/// <summary>
		/// Points earned in this battle; AttackTick shows it every tick and only Win adds it to the
		/// saved score.
		/// </summary>
		public int PlusScore = 0;
		/// <summary>
		/// Tutorial pointer step: Refresh sets 1 to show it near the weapon buttons, and the first
		/// weapon tap sets 2 and moves it to an enemy.
		/// </summary>
		public int FingerCount = 0;
		
		/// <summary>
		/// Catalogue shared by all boards and rebuilt by each constructor; Refresh gives crystals
		/// their ship by indexing it with the numbers held in the shop and stage lists. Slots 12 to
		/// 19 stay null.
		/// </summary>
		public static Ship[]	Ship;

		/// <summary>
		/// Builds every sprite and label once but places no crystal on the grid; Refresh assigns
		/// ships and positions before each battle.
		/// </summary>
		public Board (int size_x, int size_y)
		{
			BoardSize = new Vector2i (size_x, size_y);

			Background = (SpriteTile)Support.TiledSpriteFromFile("/Application/assets/board.png", 1, 1);

			CrystalHighlight = (SpriteTile)Support.TiledSpriteFromFile("/Application/assets/crystal_highlight.png", 1, 1);
			CrystalHighlight.BlendMode = BlendMode.Additive;
			CrystalHighlight.CenterSprite();

			CrystalLockon = (SpriteTile)Support.TiledSpriteFromFile("/Application/assets/lockon.png", 1, 1);
			CrystalLockon.BlendMode = BlendMode.Additive;
			CrystalLockon.CenterSprite();

			Finger = (SpriteTile)Support.TiledSpriteFromFile("/Application/assets/finger.png", 1, 1);
			Finger.CenterSprite();

			Mentamu = (SpriteTile)Support.TiledSpriteFromFile("/Application/assets/Mentamu.png",4,2);
			Mentamu.Visible = false;

			// Slots 0 to 11 and 20 are filled below; a ship's Trun is added to the 70-tick base
			// between its turns (see Trun()).
			Ship = new Ship[21];

			// galeado
			Ship[0] = new Ship();
			Ship[0].Kane	= 10;
			Ship[0].Trun	= 5;
			Ship[0].AddAttack(Weapon.GATLING);
			Ship[0].AddAttack(Weapon.MISSILE);
			Ship[0].Life	= 300;
			Ship[0].Name	= Game.msg[35, Game.Lang];
			Ship[0].Armor	= 5;
			Ship[0].Lock	= false;
			Ship[0].Comment	= Game.msg[24 ,Game.Lang];
			// No is used as the suffix of the voice files in SelectCrystal and Win and as the
			// portrait tile in AttackTick; -1 skips the voice and the portrait.
			Ship[0].No		= -1;

			// galeado2
			Ship[1] = new Ship();
			Ship[1].Kane	= 15;
			Ship[1].Trun	= 4;
			Ship[1].Life	= 250;
			Ship[1].AddAttack(Weapon.GATLING);
			Ship[1].AddAttack(Weapon.KAMIKAZE);
			Ship[1].Name	= Game.msg[36, Game.Lang];
			Ship[1].Lock	= false;
			Ship[1].Comment	= Game.msg[25 ,Game.Lang];
			Ship[1].No		= -1;

			// orargon
			Ship[2] = new Ship();
			Ship[2].Kane	= 1000;
			Ship[2].Trun	= 20;
			Ship[2].Life	= 700;
			Ship[2].AddAttack(Weapon.CANNON);
			Ship[2].AddAttack(Weapon.LASER);
			Ship[2].AddAttack(Weapon.BOM);
			Ship[2].Armor	= 5;
			Ship[2].Lock	= false;
			Ship[2].Name	= Game.msg[37, Game.Lang];
			Ship[2].Comment	= Game.msg[26 ,Game.Lang];
			Ship[2].No		= 0;

			// ezghet
			Ship[3] = new Ship();
			Ship[3].Kane	= 500;
			Ship[3].Trun	= 28;
			Ship[3].Life	= 1000;
			Ship[3].AddAttack(Weapon.CANNON);
			Ship[3].AddAttack(Weapon.SHIELD);
			Ship[3].AddAttack(Weapon.REPAIR);
			Ship[3].Name	= Game.msg[38, Game.Lang];
			Ship[3].Comment	= Game.msg[27 ,Game.Lang];
			Ship[3].No		= 1;

			// kerghaen
			Ship[4] = new Ship();
			Ship[4].Kane	= 1600;
			Ship[4].Trun	= 48;
			Ship[4].Life	= 2500;
			Ship[4].Armor	= 7;
			Ship[4].AddAttack(Weapon.BIGCANNON);
			Ship[4].AddAttack(Weapon.PARALYSIS);
			Ship[4].AddAttack(Weapon.MLASER);
			Ship[4].Name	= Game.msg[39, Game.Lang];
			Ship[4].Comment	= Game.msg[28 ,Game.Lang];
			Ship[4].No		= 4;

			// tormielle
			Ship[5] = new Ship();
			Ship[5].Kane	= 1000;
			Ship[5].Trun	= 20;
			Ship[5].Life	= 1000;
			Ship[5].AddAttack(Weapon.MISSILE);
			Ship[5].AddAttack(Weapon.REPAIR);
			Ship[5].AddAttack(Weapon.AIRCRAFT);
			Ship[5].Name	= Game.msg[40, Game.Lang];
			Ship[5].Comment	= Game.msg[29 , Game.Lang];
			Ship[5].No		= 3;

			// gango
			Ship[6] = new Ship();
			Ship[6].Kane	= 60;
			Ship[6].Trun	= 10;
			Ship[6].Life	= 350;
			Ship[6].AddAttack(Weapon.GATLING);
			Ship[6].AddAttack(Weapon.MISSILE);
			Ship[6].AddAttack(Weapon.TORPEDO);
			Ship[6].Name	= Game.msg[41, Game.Lang];
			Ship[6].Comment	= Game.msg[30 ,Game.Lang];
			Ship[6].No		= -1;

			// myoula
			Ship[7] = new Ship();
			Ship[7].Kane	= 70;
			Ship[7].Trun	= 5;
			Ship[7].Life	= 400;
			Ship[7].AddAttack(Weapon.GATLING);
			Ship[7].AddAttack(Weapon.PHOTON);
			Ship[7].AddAttack(Weapon.KAMIKAZE);
			Ship[7].Name	= Game.msg[42, Game.Lang];
			Ship[7].TrialLock= true;
			Ship[7].Comment	= Game.msg[31 ,Game.Lang];
			Ship[7].No		= -1;

			// grewater
			Ship[8] = new Ship();
			Ship[8].Kane	= 100;
			Ship[8].Trun	= 7;
			Ship[8].Life	= 200;
			Ship[8].Armor	= 2;
			Ship[8].AddAttack(Weapon.GATLING);
			Ship[8].AddAttack(Weapon.PARALYSIS);
			Ship[8].Name	= Game.msg[43, Game.Lang];
			Ship[8].TrialLock= true;
			Ship[8].Comment	= Game.msg[32 ,Game.Lang];
			Ship[8].No		= -1;
			
			// HELGHAST
			Ship[9] = new Ship();
			Ship[9].Kane	= 2000;
			Ship[9].Trun	= 58;
			Ship[9].Life	= 2000;
			Ship[9].AddAttack(Weapon.MLASER);
			Ship[9].AddAttack(Weapon.AIRCRAFT);
			Ship[9].AddAttack(Weapon.BOM);
			Ship[9].Armor	= 9;
			Ship[9].Name	= Game.msg[44, Game.Lang];
			Ship[9].TrialLock= true;
			Ship[9].Comment	= Game.msg[33 ,Game.Lang];
			Ship[9].No		= 2;

			// HERMES
			Ship[10] = new Ship();
			Ship[10].Kane	= 2500;
			Ship[10].Trun	= 38;
			Ship[10].Life	= 3000;
			Ship[10].Armor	= 5;
			Ship[10].AddAttack(Weapon.BIGCANNON);
			Ship[10].AddAttack(Weapon.LASER);
			Ship[10].AddAttack(Weapon.KAITEN);
			Ship[10].Name	= Game.msg[45, Game.Lang];
			Ship[10].TrialLock= true;
			Ship[10].Comment	= Game.msg[34 ,Game.Lang];
			Ship[10].No		= 5;

			// rguchei
			Ship[11] = new Ship();
			Ship[11].Kane	= 5200;
			Ship[11].Trun	= 18;
			Ship[11].Life	= 1000;
			Ship[11].Armor	= 2;
			Ship[11].AddAttack(Weapon.LASER);
			Ship[11].AddAttack(Weapon.AIRCRAFT);
			Ship[11].AddAttack(Weapon.KAITEN);
			Ship[11].Name	= Game.msg[49, Game.Lang];
			Ship[11].TrialLock= true;
			Ship[11].Comment	= Game.msg[50 ,Game.Lang];
			Ship[11].No		= 6;

			// untsuki
			Ship[20] = new Ship();
			// Slot 20 has no weapons and a Trun of 10000, so once it has acted its next turn comes
			// far later than any other ship's.
			Ship[20].Kane	= 0;
			Ship[20].Trun	= 10000;
			Ship[20].Life	= 400;
			Ship[20].Name	= "";
			Ship[20].No		= -1;

			// Entries follow weapon values: entry n is the button tile index for the weapon whose
			// value is n.
			WpnButtonNo.Add(6);
			WpnButtonNo.Add(4);
			WpnButtonNo.Add(5);
			WpnButtonNo.Add(3);
			WpnButtonNo.Add(7);
			WpnButtonNo.Add(8);
			WpnButtonNo.Add(9);
			WpnButtonNo.Add(10);
			WpnButtonNo.Add(11);
			WpnButtonNo.Add(0);
			WpnButtonNo.Add(8);
			WpnButtonNo.Add(1);
			WpnButtonNo.Add(8);
			WpnButtonNo.Add(8);
			WpnButtonNo.Add(6);
			WpnButtonNo.Add(0);
			WpnButtonNo.Add(0);
			WpnButtonNo.Add(0);
			WpnButtonNo.Add(0);

			// This 32-point font map is shared by every crystal, every score popup and
			// WeaponLabel; ScoreLabel gets its own 24-point map below.
			Font f = new Font("/Application/assets/b.ttf", 32, FontStyle.Regular);
			FontMap Sfontmap = new FontMap(f, 512);

			Crystals = new List<Crystal>();
			PlusScoreLabels = new List<PlusScoreLabel>();
			// Crystals and popups are stored row-major at index i + j * size_x, the layout
			// GetCrystalAtTile, Refresh and the gamepad cursor rely on.
			for (int j = 0; j < size_y; j++)
			{
				for (int i = 0; i < size_x; i++)
				{
					PlusScoreLabel l = new PlusScoreLabel();
					l.SetFont(Sfontmap);
					PlusScoreLabels.Add(l);

					Crystal c2 = new Crystal(Sfontmap);
					c2.Ship=Ship[0];
					c2.No=i+j*size_x;
					// Initial ships only; Refresh replaces them from the shop and stage lists.
					if(j==1) {
						c2.Ship=Ship[1];
					}

					Crystals.Add(c2);
				}
			}

			WeaponLabel = new Label();
			WeaponLabel.Text = "";
			WeaponLabel.FontMap = Sfontmap;
			WeaponLabel.Position = new Vector2(480, 64);
			WeaponLabel.Color = Support.Color(216, 216, 216, 155);
			WeaponLabel.HeightScale = 1;
			WeaponLabel.Visible = false;

			ScoreLabel = new Label();
			ScoreLabel.Text = "SCORE:"+"0";
			f = new Font("/Application/assets/b.ttf", 24, FontStyle.Regular);
			Sfontmap = new FontMap(f, 512);
			ScoreLabel.FontMap = Sfontmap;
			ScoreLabel.Position = new Vector2(150, 512);
			ScoreLabel.Color = Support.Color(255, 255, 255, 255);
			ScoreLabel.HeightScale = 1;

			// 水メーター
			WaterTile = Support.UnicolorSprite ("Water", 8, 32, 192, 96);
			WaterTile.Position = new Vector2 (293, 49);
			WaterTileBaseScale = new Vector2 (0.22916667f, 0.6617647f)* 32;
			WaterTile.Scale = WaterTileBaseScale;
			// Anchors the quad at its corner so scaling stretches the meter from Position instead
			// of from its center.
			WaterTile.Quad.Centering(new Vector2(0,0));

			WaterTileBackground = (SpriteTile)Support.TiledSpriteFromFile("/Application/assets/water_meter_bg.png", 1, 1);
			WaterTileBackground.Position = WaterTile.Position;
			WaterTile.Scale = WaterTileBaseScale;

			// メッセージ
			Message = (SpriteTile)Support.TiledSpriteFromFile("/Application/assets/boardMessage.png", 1, 1);
			Message.Position = new Vector2 (480, 272);
			Message.CenterSprite();

			// メッセージ・ネーム
			NameLabel = new Label();
			NameLabel.Text = "0";
			NameLabel.FontMap = Game.UIFontMap;
			NameLabel.Position = new Vector2(350, 434);

			// ウェポンボタン
			WeaponButton = new SpriteTile[20];
			// One button per weapon value, all cut from the same 4 by 5 sheet; ChangeSelect picks
			// each one's tile and position.
			for(int i = 0; i < WeaponButton.Count(); i++)
			{
				WeaponButton[i]= (SpriteTile)Support.TiledSpriteFromFile("/Application/assets/button.png",4,5);
				WeaponButton[i].CenterSprite();
			}

			// mizu-tsugu
			WaterCanPanel	= Support.UnicolorSprite("WaterCanPanel", 32, 32, 32, 160);
			WaterCanPanel.Position	= new Vector2(130 * 4, 60 * 4);
			WaterCanPanel.Scale		= new Vector2(0.6145833f, 0.25735295f)* 32;
			WaterCanPanel.Visible	= false;

			// reset
			King = new King();

			// Children draw in the order added, so the background comes first and the highlight,
			// buttons, messages and portrait last.
			AddChild(Background);

			AddChild (Crystals[1].Sprite);
			AddChild (Crystals[2].Sprite);
			AddChild (Crystals[3].Sprite);
			AddChild (Crystals[5].Sprite);
			AddChild (Crystals[6].Sprite);
			AddChild (Crystals[7].Sprite);

			AddChild (Crystals[9].Sprite);
			AddChild (Crystals[10].Sprite);
			AddChild (Crystals[11].Sprite);
			// Indices 0, 4 and 8 are added after the rest, so on a board four tiles wide the first
			// column draws on top of its neighbours.
			AddChild (Crystals[0].Sprite);
			AddChild (Crystals[4].Sprite);
			AddChild (Crystals[8].Sprite);

			foreach (Crystal c2 in Crystals)
			{
				AddChild(c2.LifeBar);
				AddChild(c2.SelectRing);
				AddChild(c2.LifeLabel);
			}

			foreach(PlusScoreLabel l in PlusScoreLabels)
			{
				AddChild(l.ScoreLabel);
			}

			ParticleEffectsManager = new Support.ParticleEffectsManager();
			AddChild(ParticleEffectsManager);

			ShotManager = new ShotManager();
			AddChild(ShotManager);

			AddChild(CrystalHighlight);
			AddChild(CrystalLockon);


			AddChild(Finger);

			{
				for(int j = 0; j < WeaponButton.Count(); j++)
				{
					AddChild(WeaponButton[j]);
				}				
			}

			AddChild(ScoreLabel);

			AddChild(WeaponLabel);

			AddChild(King);

			AddChild (Message);
			AddChild (NameLabel);

			AddChild(Mentamu);

			CrystalBlinker = new CrystalBlinker();

			// Runs one turn selection at build time; Refresh selects again before play starts.
			ChangeSelect();

			{
				// Starts at 1.5, then each loop snaps to full size in 0.1 s and squeezes
				// horizontally to 0.7 over 0.7 s, giving a tapping pulse.
				Finger.Scale = new Vector2(1.5f, 1.5f);

				Sequence FingerSequence = new Sequence();
				FingerSequence.Add(new ScaleTo(new Vector2(1.0f, 1.0f), 0.1f));
				FingerSequence.Add(new ScaleBy(new Vector2(0.7f, 1.0f), 0.7f));

				RepeatForever FingerRepeat = new RepeatForever {InnerAction = FingerSequence};
				Finger.RunAction(FingerRepeat);
			}
		}

		public struct ChainEvent
		{
			public Vector2i tile;
			public int count;
			public int power;
		}

		/// <summary>
		/// Yes button of the pause dialog: leaves the battle for the map.
		/// </summary>
		public void buttonMap(int index)
		{
			if (Game.SeFlag)
				Support.SoundSystem.Instance.Play("noise_016.wav");
			Game.Instance.GoMap(this);
		}

		/// <summary>
		/// No button of the pause dialog: hides it and restores the single pause button, which
		/// Start also triggers.
		/// </summary>
		public void buttonResume(int index)
		{
			Support.ClearButton(this);
			NameLabel.Visible = false;
			Message.Visible = false;
			Support.AddButton(this, 480, 480, 64, 64 , buttonPause, 0, 0, 0, GamePadButtons.Start);
		}

		/// <summary>
		/// Replaces the pause button with a yes/no pair; while Message is visible Tick only updates
		/// buttons, so the battle stays frozen.
		/// </summary>
		public void buttonPause(int index)
		{
			ShowMessage(Game.msg[18,Game.Lang]);
			Support.ClearButton(this);
			Support.AddButton(this, (float)Game.ButtonNo, 160, 64, 64, buttonResume, 0, 0, 0, Game.UIFontMap, Game.msg[6 ,Game.Lang], GamePadButtons.Back);
			Support.AddButton(this, (float)Game.ButtonYes, 160, 64, 64, buttonMap, 0, 0, 0, Game.UIFontMap, Game.msg[5 ,Game.Lang], GamePadButtons.Enter);
		}

		public void ShowMessage(string s)
		{
			Message.Visible = true;
			NameLabel.Position = new Vector2(180, 234);
			NameLabel.Text = s;
			NameLabel.Visible = true;
		}

		/// <summary>
		/// Pairs with the reload at the top of Refresh.
		/// </summary>
		public void Dsp()
		{
			Support.SpriteUnload("/Application/assets/board.png");
		}
		/// <summary>
		/// Resets per-battle state and rebuilds the grid: columns 0 and 1 take the player's ships
		/// in row-major order, the other columns take the stage's enemies, and slots without a ship
		/// are hidden.
		/// </summary>
		public void Refresh(int level)
		{
			Support.SpriteReload("/Application/assets/board.png");

			NameLabel.Visible = false;
			Message.Visible = false;

			ScoreLabel.Text = "SCORE:"+"0";
			PlusScore = 0;

			Game.Instance.Map.ScoreSabun = 0;

			WaterMode = false;
				
			Game.StopFlag = false;
			WaterValue = 0;

			King.ShowSprite(null);

			SelectedCrystal = null;
			CrystalHighlight.Visible = false;
			CrystalLockon.Visible = false;
			ActiveCrystal = null;

			// sidx walks the shop list and did walks the stage's enemy list, each advancing once
			// per slot on its side, so on a 4 by 3 board each side has 6 slots and reads at most 6
			// entries.
			int sidx = 0;
			int did = 0;


			for (int j = 0; j < BoardSize.Y; j++)
			{
				for (int i = 0; i < BoardSize.X; i++)
				{
					Crystal c2 = Crystals[j*BoardSize.X+i];

					// 味方
					c2.Sprite.Visible = true;

					int no;
					if(i < 2) {
						if(sidx < Shop.MyShipList.Count && Shop.MyShipList[sidx]!=null) {
							c2.Ship=Ship[Shop.MyShipList[sidx].No];
							c2.RandomizeType(0, Shop.MyShipList[sidx].No);
						} else {
							c2.RandomizeType(0, 0);
							c2.Hidden();
						}
						// ShipNo records the shop slot even when the slot is hidden.
						c2.ShipNo=sidx;
						sidx++;
					} else {			
						if(did < Game.Instance.Map.SelectStage.EnemyShipList.Count && Game.Instance.Map.SelectStage.EnemyShipList[did]!=null) {
							no = Game.Instance.Random.Next() % 2;
							no = Game.Instance.Map.SelectStage.EnemyShipList[did].No;
							c2.Ship=Ship[no];
							c2.RandomizeType(1, no);
						} else {
							c2.RandomizeType(1, 0);
							c2.Hidden();
						}
						did++;
					}

					c2.Sprite.Position = GetPositionAtTile(i, j);

					// CrystalHighlight and CrystalLockon are placed at Pos.
					c2.Pos=c2.Sprite.Position;
					c2.LifeBar.Position = GetPositionAtTile(i, j) + new Vector2(-CrystalSize * 0.4f, -CrystalSize * 0.2f);
					c2.SelectRing.Position = GetPositionAtTile(i, j);

					PlusScoreLabel l = PlusScoreLabels[j*BoardSize.X+i];
					l.Clear();
					l.ScoreLabel.Position   = GetPositionAtTile(i, j) + new Vector2(-CrystalSize * 0.4f, -CrystalSize * 0.2f);

					// ライフバー
					c2.LifeLabel.Position   = GetPositionAtTile(i, j) + new Vector2(-CrystalSize * 0.4f, -CrystalSize * 0.2f);

				}
			}


			// Advances turns up to 30 times until a Type 0 crystal is chosen, so the player
			// normally moves first; every call also spends the counters of the crystals it passes
			// over.
			for (int i = 0; i < 30; i++)
			{
				ChangeSelect();
				if(SelectedCrystal.Type==0) {
					break;
				}
			}

			// With WaitCount at 0, the first Tick lowers it to -1 and skips NextCrystal, so the
			// crystal chosen above is handled by UpdateInput.
			WaitCount = 0;

			// 一時停止ボタン
			Support.ClearButton(this);
			Support.AddButton(this, 480, 480, 64, 64 , buttonPause, 0, 0, 0, GamePadButtons.Start);

			// FIRST-FINGER
			Finger.Visible = false;
			// Info[0] marks the tutorial pointer as shown, so it appears only until that flag is
			// set.
			if(!Game.data.Info[0]) {
				FingerCount = 1;
				Finger.Position = new Vector2( 133 * 4, 54 * 1);
				Finger.Visible = true;
				Game.data.Info[0]=true;
			}

		}

		/// <summary>
		/// Spreads the grid over 600 by 480 units and shifts the two player columns to a separate
		/// offset, leaving a gap before the enemy columns. On a 4 by 3 board tile (1,0) is
		/// (150,0)+(128,96)=(278,96) and tile (2,1) is (300,160)+(428,96)=(728,256).
		/// </summary>
		public Vector2 GetPositionAtTile(int x, int y)
		{
			if(x<2) {
				return new Vector2(600.0f / BoardSize.X * x, 480.0f / BoardSize.Y * y) + CrystalsOffsetLeft;
			} else {
				return new Vector2(600.0f / BoardSize.X * x, 480.0f / BoardSize.Y * y) + CrystalsOffset;
			}
		}

		/// <summary>
		/// Linear search by reference; a crystal not in the grid yields (0,0), the same as the
		/// top-left tile.
		/// </summary>
		public Vector2i GetTilePosition(Crystal crystal)
		{
			for(int j = 0; j < BoardSize.Y; j++)
			{
				for(int i = 0; i < BoardSize.X; i++)
				{
					if(crystal == Crystals[j * BoardSize.X + i])
						return new Vector2i(i, j);
				}
			}

			return new Vector2i(0, 0);
		}

		/// <summary>
		/// Returns the crystal whose sprite center is nearest the point within 100 units, else
		/// null; hidden and dead crystals are included, so callers check Type and Life.
		/// </summary>
		public Crystal GetCrystalAtPosition(Vector2 position)
		{
			float temp = 100;
			Crystal ret = null;
			foreach(Crystal c2 in Crystals) {
				if(temp>(position - c2.Sprite.Position).Length()) {
					temp = (position - c2.Sprite.Position).Length();
					ret=c2;
				}
			}
			return ret;
		}

		/// <summary>
		/// Hit-tests the selected ship's weapon buttons, laid out as in ChangeSelect at (352 + 128
		/// i, 48), returning the slot of the nearest within 48 units or -1. A touch at (490,50) is
		/// about 10 from slot 1 at (480,48), so 1 is returned. SelectedCrystal must be set.
		/// </summary>
		public int GetWpnAtPosition(Vector2 position)
		{
			float temp = 48;
			int ret = -1;

			for(int i=0;i<SelectedCrystal.Ship.WpnNo.Count;i++) {
				if(temp>(position-new Vector2((352)+i*128,48)).Length()) {
					temp = (position-new Vector2((352)+i*128,48)).Length();
					ret=i;
				}
			}

			return ret;
		}

		/// <summary>
		/// Bounds-checked row-major lookup; tiles off the board give null.
		/// </summary>
		public Crystal GetCrystalAtTile(int x, int y)
		{
			if (x < 0 || x >= BoardSize.X)
				return null;
			if (y < 0 || y >= BoardSize.Y)
				return null;

			Crystal crystal = Crystals[y * BoardSize.X + x];

			return crystal;
		}

		public ActionBase MakeGameOverDestroyCrystalAction(int x, int y)
		{
			// The crystal is looked up when the action runs, not when it is built, so whichever
			// crystal holds the tile at that moment is used.
			CallFunc f = new CallFunc(() => {

				Crystal crystal = GetCrystalAtTile(x, y);

				// Queues seven fall steps and counts each in ShuffleSteps before hiding the
				// crystal.
				for(int i=0;i<7;i++) {
					crystal.QueueFallAction();
					crystal.ShuffleSteps ++;
				}
				crystal.Visible = false;

				});

			return f;
		}

		public ActionBase MakeExplodeCrystalAction(int x, int y)
		{
			CallFunc f = new CallFunc(() => {

				Crystal crystal = GetCrystalAtTile(x, y);

				var center = crystal.Sprite.Quad.Center + Vector2.UnitX * -8;

				// Random.Next() is non-negative, so the count is 4 + 3 * SubType plus 0 to 3:
				// SubType 2 gives 10 to 13 particles of size 2.
				int numParticles = 4 + crystal.SubType * 3 + Game.Instance.Random.Next() % 4;

				float size = 1 + crystal.SubType * 0.5f;

				Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst (numParticles, center, Vector2.UnitY * 1.5f, crystal.GetTypeColor (), 2, size);
				// A zero quad size collapses the sprite without changing its Visible flag.
				crystal.Sprite.Quad.S = Vector2.Zero;
			});

			return f;
		}

		/// <summary>
		/// Ends a won battle: freezes Tick through StopFlag, banks PlusScore, lowers the chosen
		/// stage's life by 50 and runs ScoreUpdate, then after 3.5 s returns to the map with a
		/// result message. When every stage is Type 0 the campaign is complete, 10000 is added and
		/// the game resets.
		/// </summary>
		public void Win()
		{
			bool conq = false;

			Game.StopFlag = true;

			Support.ClearButton(this);

			Game.data.score+=PlusScore;
			Game.Instance.Map.ScoreSabun += PlusScore;

			Game.Instance.Map.SelectStage.AddLife(-50,0);

			// conq comes from ScoreUpdate and chooses both the banner and the branch that runs
			// after the map starts.
			int addF=ScoreUpdate(ref conq);

			if(conq) {
				King.DoMessage(King.SpriteGameOver);
			} else {
				King.DoMessage(King.SpriteVictory);
			}

			// 勝利SE
			if(Game.SeFlag) {
				Crystal tmp = null;
				// The victory voice uses the first living player ship with a voice number; if none
				// qualifies a generic sound plays.
				foreach (Crystal c2 in Crystals)
				{
					if(c2.Type==0 && c2.Life>0 && c2.Ship.No!=-1) {
						tmp = c2;
						break;
					}
				}
				if(tmp!=null) {
					Support.SoundSystem.Instance.Play("koe/win"+tmp.Ship.No+".wav");
				} else {
					Support.SoundSystem.Instance.Play("magic_017.wav");
				}
			}

			Sequence sequence = new Sequence();
			
			sequence.Add(new DelayTime { Duration = 3.5f });
			// StartMap runs first so the message and its OK button below are attached to the map
			// after it has started.
			sequence.Add(new CallFunc(() => {Game.Instance.StartMap();}));

			sequence.Add(new CallFunc(() => {
				if(conq) {
					Game.data.AllClear=true;
					Game.data.score+=10000;
					Game.Reset();
					Game.Instance.Map.ShowMessage(Game.msg[23 ,Game.Lang]);
				} else {
					Game.Instance.Map.ShowMessage(Game.msg[1 ,Game.Lang]+" +"+Game.msg[46 ,Game.Lang]+addF.ToString()+" +"+Game.msg[47 ,Game.Lang]+PlusScore.ToString());
				}
				Support.ClearButton(Game.Instance.Map);
				Support.AddButton(Game.Instance.Map, (float)Game.ButtonNo, 160, 64, 64, Game.Instance.Map.buttonMessageOk, 0, 0, 0, Game.UIFontMap, Game.msg[16 ,Game.Lang], GamePadButtons.Enter);
			}));
			RunAction(sequence);
		}

		/// <summary>
		/// Runs at the end of every battle: adds 5 life to each stage, sums Seisan over stages of
		/// Type 0 into both the map's score delta and the saved score, and saves. conq comes back
		/// true only when every stage is Type 0 after its AddLife call, which also holds for an
		/// empty stage list. With stage types 0, 0, 1 and Seisan 30 and 20 it returns 50 and conq
		/// is false.
		/// </summary>
		public int ScoreUpdate(ref bool conq)
		{
			int addF=0;

			conq = true;

			foreach(Stage s in Map.Stages)
			{
				s.AddLife(5, s.Type);
				if(s.Type==0) {
					addF += s.Seisan;
				} else {
					conq = false;
				}

			}

			Game.Instance.Map.ScoreSabun += addF;

			Game.data.score+=addF;

			Game.data.MyStageList = Map.Stages;
			Game.Save();

			return addF;
		}

		public void Esc()
		{

		}

		/// <summary>
		/// Ends a lost battle like Win but without banking PlusScore: stage income is still counted
		/// by ScoreUpdate, whose save happens before each owned stage gets AddLife(-10, 1).
		/// </summary>
		public void GameOver()
		{
			bool conq = false;

			Game.StopFlag = true;

			Support.ClearButton(this);

			int addF=ScoreUpdate(ref conq);

			// 領土-10
			foreach(Stage s in Map.Stages)
			{
				if(s.Type==0) {
					s.AddLife(-10, 1);
				}
			}

			King.DoMessage (King.SpriteDefeat);

			Sequence sequence = new Sequence();

			if(Game.SeFlag)
				Support.SoundSystem.Instance.Play("noise_016.wav");

			sequence.Add(new DelayTime { Duration = 3.5f });
			sequence.Add(new CallFunc(() => {Game.Instance.StartMap();}));
			sequence.Add(new CallFunc(() => {
				Game.Instance.Map.ShowMessage(Game.msg[1 ,Game.Lang]+" +"+Game.msg[46 ,Game.Lang]+addF.ToString());
				Support.ClearButton(Game.Instance.Map);
				Support.AddButton(Game.Instance.Map, (float)Game.ButtonNo, 160, 64, 64, Game.Instance.Map.buttonMessageOk, 0, 0, 0, Game.UIFontMap, Game.msg[16 ,Game.Lang], GamePadButtons.Enter);
			}));
			RunAction(sequence);
		}

		/// <summary>
		/// Per-frame driver. While a message is showing only buttons are updated, and while
		/// StopFlag is set nothing runs. Any exception thrown during the tick is caught and
		/// dropped, so the frame simply ends early.
		/// </summary>
		public void Tick (float dt)
		{
			try {

				if (Message.Visible) {
				
					Input2.TouchData touch = Input2.Touch00;

					WasTouch = IsTouch;
					IsTouch = touch.Down;
					Vector2 nscreen = touch.Pos;
					Vector2 screen = Game.Instance.GameScene.Camera.NormalizedToWorld (nscreen);

					Crystal c2 = GetCrystalAtPosition (screen);

					GamePadData gamePadData = GamePad.GetData (0);

					if (!Game.StopFlag) {
						Support.UpdateButton ((int)screen.X, (int)screen.Y, IsTouch, gamePadData);
					}
				
					return;
				}

				if (Game.StopFlag)
					return;

				AttackTick ();

				UpdateInput (dt);

				// The decrement comes before the test: NextCrystal fires only on the step from 1
				// to 0, and afterwards the count keeps falling below zero, which is when
				// UpdateInput accepts commands.
				WaitCount--;
				if (WaitCount == 0) {
					NextCrystal ();
				}

			} catch (System.Exception) {

			}
		}

		/// <summary>
		/// Simulates time until a crystal's turn: each step lowers every crystal's Trun by one,
		/// dead ones included, and the first living crystal in list order at or below zero is
		/// chosen and given 70 + its ship's Trun more. Counters of 3 and 5 pick the first after 3
		/// steps and leave the second at 2. After 400 steps with no pick, SelectedCrystal stays
		/// null.
		/// </summary>
		public void Trun()
		{
			SelectedCrystal=null;

			for(int x = 0; x<400; x++)
			{
				foreach (Crystal c in Crystals)
				{
					c.Trun--;
				}

				foreach (Crystal c in Crystals)
				{
					if(c.Trun<=0 && c.Life>0) {
						SelectedCrystal=c;
						c.Trun+=70+c.Ship.Trun;
						break;
					}
				}

				if(SelectedCrystal!=null) {
					break;
				}
			}
		}

		/// <summary>
		/// Moves the turn to the next crystal and sets up its controls. A crystal with Para set is
		/// reset and loses this turn, and one more Trun picks the next. For a Type 0 crystal its
		/// ship's weapon buttons are shown in slot order and the current weapon is enlarged; for
		/// Type 1 all buttons and rings are hidden.
		/// </summary>
		public void ChangeSelect()
		{
			Trun();

			if(SelectedCrystal==null) {
				return;
			}
			if(SelectedCrystal.Para) {
				SelectedCrystal.Reset();
				Trun();
			}

			// -320 is also the value AttackTick checks to keep the portrait hidden until a target
			// exists.
			MentamuIn = -320;

			// trun-reset
			SelectedCrystal.Reset();

			if(SelectedCrystal.Type==0) {
				for(int j = 0; j < WeaponButton.Count(); j++)
				{
					WeaponButton[j].Visible=false;
					WeaponButton[j].Scale = new Vector2(1,1);
				}
				int k=0;
				foreach ( Weapon w in SelectedCrystal.Ship.WpnNo) {
					int no = (byte)w;
					WeaponButton[no].Visible=true;
					int kx = WpnButtonNo[no];
					// The sheet is 4 by 5 with rows counted from the bottom: tile index 6 becomes
					// column 2, row 3 - 1 = 2.
					WeaponButton[no].TileIndex2D = new Vector2i(kx%4,3-kx/4);
					WeaponButton[no].Position = new Vector2((352)+k*128,48);
					k++;
				}

				// Enlarges the button for the weapon in the crystal's current slot.
				WeaponButton[(byte)SelectedCrystal.Ship.WpnNo[SelectedCrystal.WpnNo]].Scale = new Vector2(1.2f, 1.2f);

				SelectWeapon();
			} else {
				for(int j = 0; j < WeaponButton.Count(); j++)
				{
					WeaponButton[j].Visible=false;
				}
				SetSelectRing(false, false);
			}

			CrystalHighlight.Position = SelectedCrystal.Pos;
			CrystalHighlight.Visible = true;
		}

		/// <summary>
		/// Advances every crystal's attack and checks for the end of battle. If both sides are
		/// empty in the same tick, the battle is lost: only GameOver runs.
		/// </summary>
		public void AttackTick()
		{
			bool s1=false,s2=false;

			int i=0;
			foreach (Crystal c in Crystals)
			{
				c.AttackTick();
				if(c.Type==0 && c.Life>0)	s1=true;
				if(c.Type==1 && c.Life>0)	s2=true;
				// Popups are moved here every tick, one per crystal index.
				PlusScoreLabels[i].Move();
				i++;
			}
			if(!s1) {
				GameOver();
			}
			else if(!s2) {
				Win();
			}

			ScoreLabel.Text = "SCORE:"+PlusScore.ToString();

			if(SelectedCrystal==null) {
			} else {
				// The portrait shows only for the player's ships with a voice number, and stays
				// hidden when no target is set and the slide-in has either not started (-320) or
				// finished (past 147).
				if(SelectedCrystal.Ship.No==-1 || SelectedCrystal.Type!=0 || (SelectedCrystal.TagetCrystal==null && (MentamuIn>150-3 || MentamuIn==-320))) {
					Mentamu.Visible=false;
				} else {
					// Past 140 the portrait fades with alpha 255 - 25 * (MentamuIn - 140), so 145
					// gives 130. MentamuIn eases toward 150 by a tenth of the gap per tick and
					// never reaches it, so the alpha stays above zero.
					if(MentamuIn>140) {
						Mentamu.Color = Support.Color(255, 255, 255, (byte)(255-(MentamuIn-140)*25));
					} else {
						Mentamu.Color = Support.Color(255, 255, 255, 255);
					}
					Mentamu.Visible = true;
					// The portrait sheet is 4 by 2 with the bottom row first: ship number 5 gives
					// tile (1, 0).
					Mentamu.TileIndex2D = new Vector2i(SelectedCrystal.Ship.No%4,1-SelectedCrystal.Ship.No/4);
					Mentamu.Position = new Vector2(MentamuIn, 0);
					MentamuIn += (150-MentamuIn)/10;
				}
			}
		}

		/// <summary>
		/// Starts the next turn. A Type 0 crystal is left to UpdateInput with WaitCount still
		/// negative; a Type 1 crystal picks a random weapon and a random target, retrying up to 90
		/// times until the target's ring is lit for that weapon, then waits 110 ticks.
		/// </summary>
		public void NextCrystal()
		{
			ChangeSelect();

			// 未選択時
			if(SelectedCrystal.Type==0) {
				return;
			}
			// 自動選択
			if(SelectedCrystal.Ship.WpnNo.Count >0) {
				for(int i=0;i<90;i++) {
					SelectedCrystal.WpnNo = Game.Instance.Random.Next()%SelectedCrystal.Ship.WpnNo.Count;
					SelectWeapon();
					// SelectWeapon has just lit the rings of legal targets, so a visible ring
					// marks an acceptable pick.
					SelectedCrystal.TagetCrystal = Crystals[Game.Instance.Random.Next() % Crystals.Count];
					if(SelectedCrystal.TagetCrystal.SelectRing.Visible) {
						break;
					}
				}
			}

			// The rings were needed only for the check above.
			SetSelectRing(false, false);
			WeaponLabel.Visible = false;

			WaitCount = 55+55;
		}

		/// <summary>
		/// left lights Type 0 rings and right lights Type 1 rings; on a Type 1 turn they are
		/// swapped, so the arguments mean own side and other side. Mode 2 then keeps only crystals
		/// with no life lit, other modes only living ones.
		/// </summary>
		public void SetSelectRing(bool left, bool right)
		{
			if(SelectedCrystal.Type==1) {
				bool swap = left;
				left=right;
				right=swap;
			}
			foreach (Crystal c in Crystals)
			{
				if(c.Type==0) {
					c.SelectRing.Visible = left;
				} else {
					c.SelectRing.Visible = right;
				}
				if(ShipSelectMode==2) {
					if(c.Life>0) {
						c.SelectRing.Visible = false;
					}
				} else {
					if(c.Life<=0) {
						c.SelectRing.Visible = false;
					}
				}
			}
		}

		/// <summary>
		/// Reads the weapon in the current slot and sets ShipSelectMode and the rings: REPAIR and
		/// SHIELD target the shooter's own living ships, AIRCRAFT its own fallen ones, any other
		/// weapon living ships of the other side. The label is roughly centered at 480 using 8
		/// units per character: GATLING gives 480 - 56 - 3 = 421.
		/// </summary>
		public void SelectWeapon()
		{
			string str = "";

			switch(SelectedCrystal.Ship.WpnNo[SelectedCrystal.WpnNo]) {
			case Weapon.REPAIR		:
				str="REPAIR";
				ShipSelectMode=1;
				SetSelectRing(true, false);
				break;
			case Weapon.SHIELD		:
				str="SHIELD";
				ShipSelectMode=1;
				SetSelectRing(true, false);
				break;
			case Weapon.AIRCRAFT	:
				str="AIRCRAFT";
				ShipSelectMode=2;
				SetSelectRing(true, false);
				break;
			default					:
				str=""+SelectedCrystal.Ship.WpnNo[SelectedCrystal.WpnNo];
				ShipSelectMode=0;
				SetSelectRing(false, true);
				break;
			}
			WeaponLabel.Position = new Vector2(480-str.Length*8-3, 80);
			WeaponLabel.Visible = true;
			WeaponLabel.Text = str;
		}

		/// <summary>
		/// Commits the selected crystal's target and starts the 110-tick wait; the lock-on marker
		/// appears over the target at 1.5 and shrinks to 0.75 over 0.4 s before hiding.
		/// </summary>
		public void SelectCrystal(Crystal crystal)
		{
			// lock-on
			if(Game.SeFlag) {
				if(SelectedCrystal.Ship.No==-1)
					Support.SoundSystem.Instance.Play("se_lockon.wav");
				else
					Support.SoundSystem.Instance.Play("koe/select"+SelectedCrystal.Ship.No+".wav");
			}

			// trun-reset
			SelectedCrystal.Reset();

			// set-target
			SelectedCrystal.TagetCrystal=crystal;

			WaitCount = 55 + 55;

			// 誘導カーソル
			CrystalLockon.Position = crystal.Pos;
			CrystalLockon.Visible = true;
			CrystalLockon.Scale = new Vector2(1.5f, 1.5f);

			// 誘導カーソル・アニメーション
			Sequence actn = new Sequence();
			actn.Add( new ScaleBy(new Vector2(0.5f, 0.5f),0.4f));
			actn.Add( new CallFunc(() =>{CrystalLockon.Visible=false;}));

			CrystalLockon.RunAction(actn);
		}

		/// <summary>
		/// Sets ActiveCrystal to c only if c is a legal target for ShipSelectMode; it never clears
		/// it, so the result is true whenever ActiveCrystal is set, even from an earlier call.
		/// Callers null ActiveCrystal first when the answer must refer to c alone. A hit also moves
		/// the lock-on marker there at half size.
		/// </summary>
		public bool CheckActive(Crystal c)
		{
			switch(ShipSelectMode) {
			case 0:
				if(c!=null && c.Type==1 && c.Life>0) {
					ActiveCrystal = c;
				}
				break;
			case 1:
				if(c!=null && c.Type==0 && c.Life>0) {
					ActiveCrystal = c;
				}
				break;
			case 2:
				if(c!=null && c.Type==0 && c.Life<=0) {
					ActiveCrystal = c;
				}
				break;
			}

			if(ActiveCrystal!=null) {
				CrystalLockon.Position = ActiveCrystal.Pos;
				CrystalLockon.Visible = true;
				CrystalLockon.Scale = new Vector2(0.5f, 0.5f);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Turns touch and gamepad input into weapon and target choices. Gamepad presses become a
		/// fake new touch (IsTouch true, WasTouch false) with c2 or w set, so one target-select
		/// block handles both inputs. Nothing is chosen unless WaitCount is below zero.
		/// </summary>
		public void UpdateInput (float dt)
		{
			Input2.TouchData touch = Input2.Touch00;
			GamePadData gamePadData = GamePad.GetData(0);

			WasTouch = IsTouch;
			IsTouch = touch.Down;
			Vector2 nscreen = touch.Pos;
			Vector2 screen = Game.Instance.GameScene.Camera.NormalizedToWorld (nscreen);

			// c2 is the touched crystal and w the touched weapon slot; the gamepad handling below
			// may overwrite both.
			Crystal c2 = GetCrystalAtPosition(screen);

			int w=GetWpnAtPosition(screen);

			Vector2 disp = TouchStart - screen;

			float distance = disp.SafeLength ();
			// wait-count
			if(WaitCount<0) {
				if(ActiveMode) {
					// Up raises ActiveY (stick Y below -0.5 counts as up). Each step first tries
					// the same column in the new row, then any column of that row, wrapping with
					// modulo, and gives up after Crystals.Count rows.
					if((gamePadData.Buttons & GamePadButtons.Up)!=0 || gamePadData.AnalogLeftY<-0.5f)
					{
						if(!ActiveUp) {
							ActiveCrystal = null;
							for (int s = 0; s < Crystals.Count; s++)
							{
								ActiveY++;
								if(CheckActive(Crystals[ActiveY%BoardSize.Y*BoardSize.X+ActiveX%BoardSize.X])) {
									break;
								}
								for(int k=0;k<BoardSize.X;k++) {
									if(CheckActive(Crystals[ActiveY%BoardSize.Y*BoardSize.X+k])) {
										// Re-based on 40000 so later decrements stay positive.
										ActiveX=k+40000;
										break;
									}
								}
								if(ActiveCrystal!=null) {
									break;
								}
							}
						}
						ActiveUp=true;
					} else {
						ActiveUp=false;
					}
					if((gamePadData.Buttons & GamePadButtons.Down)!=0 || gamePadData.AnalogLeftY>0.5f)
					{
						if(!ActiveDown) {
							ActiveCrystal = null;
							for (int s = 0; s < Crystals.Count; s++)
							{
								// Same search as Up, moving one row the other way per step.
								ActiveY--;
								if(CheckActive(Crystals[ActiveY%BoardSize.Y*BoardSize.X+ActiveX%BoardSize.X])) {
									break;
								}
								for(int k=0;k<BoardSize.X;k++) {
									if(CheckActive(Crystals[ActiveY%BoardSize.Y*BoardSize.X+k])) {
										ActiveX=k+40000;
										break;
									}
								}
								if(ActiveCrystal!=null) {
									break;
								}
							}
						}
						ActiveDown=true;
					} else {
						ActiveDown=false;
					}
					if((gamePadData.Buttons & GamePadButtons.Left)!=0 || gamePadData.AnalogLeftX<-0.5f)
					{
						if(!ActiveLeft) {
							ActiveCrystal = null;
							for (int s = 0; s < Crystals.Count; s++)
							{
								// Left and Right search columns instead: the same row first, then
								// any row of that column.
								ActiveX--;
								if(CheckActive(Crystals[ActiveY%BoardSize.Y*BoardSize.X+ActiveX%BoardSize.X])) {
									break;
								}
								for(int k=0;k<BoardSize.Y;k++) {
									if(CheckActive(Crystals[k*BoardSize.X+ActiveX%BoardSize.X])) {
										ActiveY=k+30000;
										break;
									}
								}
								if(ActiveCrystal!=null) {
									break;
								}
							}
						}
						ActiveLeft=true;
					} else {
						ActiveLeft=false;
					}
					if((gamePadData.Buttons & GamePadButtons.Right)!=0 || gamePadData.AnalogLeftX>0.5f)
					{
						if(!ActiveRight) {
							ActiveCrystal = null;
							for (int s = 0; s < Crystals.Count; s++)
							{
								ActiveX++;
								if(CheckActive(Crystals[ActiveY%BoardSize.Y*BoardSize.X+ActiveX%BoardSize.X])) {
									break;
								}
								for(int k=0;k<BoardSize.Y;k++) {
									if(CheckActive(Crystals[k*BoardSize.X+ActiveX%BoardSize.X])) {
										ActiveY=k+30000;
										break;
									}
								}
								if(ActiveCrystal!=null) {
									break;
								}
							}
						}
						ActiveRight=true;
					} else {
						ActiveRight=false;
					}
					// Enter confirms the cursor crystal as a fresh tap on it and leaves cursor
					// mode.
					if((gamePadData.Buttons & GamePadButtons.Enter)!=0 && ActiveCrystal!=null)
					{
						if(!ActiveEnter) {
							IsTouch = true;
							WasTouch=false;
							c2=ActiveCrystal;
							ActiveCrystal=null;
							ActiveMode=false;
							CrystalLockon.Visible=false;
							ActiveEnter=true;
						}
					} else {
						ActiveEnter=false;
					}
					// Back leaves cursor mode without choosing.
					if((gamePadData.Buttons & GamePadButtons.Back)!=0)
					{
						if(Game.SeFlag)
							Support.SoundSystem.Instance.Play("watermode.wav");
						ActiveCrystal=null;
						ActiveMode=false;
						CrystalLockon.Visible=false;
					}
				} else {
					// Outside cursor mode Left and Right step the weapon slot with wraparound, so
					// slot 0 goes to the last slot. The fake tap carries c2 null and so reaches
					// only the weapon branch below.
					if((gamePadData.Buttons & GamePadButtons.Left)!=0 || gamePadData.AnalogLeftX<-0.5f)
					{
						if(!ActiveLeft) {
							w=SelectedCrystal.WpnNo;
							w--;
							if(w<0) {
								w=SelectedCrystal.Ship.WpnNo.Count-1;
							}
							IsTouch = true;
							WasTouch=false;
							c2=null;
						}
						ActiveLeft=true;
					} else {
						ActiveLeft=false;
					}
					if((gamePadData.Buttons & GamePadButtons.Right)!=0 || gamePadData.AnalogLeftX>0.5f)
					{
						if(!ActiveRight) {
							w=SelectedCrystal.WpnNo;
							w++;
							if(w>=SelectedCrystal.Ship.WpnNo.Count) {
								w=0;
							}
							IsTouch = true;
							WasTouch=false;
							c2=null;
						}
						ActiveRight=true;
					} else {
						ActiveRight=false;
					}
					// Enter switches to cursor mode. If no cursor crystal is set, the first legal
					// crystal in row-major order is chosen and its row and column are re-based on
					// 30000 and 40000. ActiveEnter is set so the same held press does not confirm
					// at once in cursor mode.
					if((gamePadData.Buttons & GamePadButtons.Enter)!=0)
					{
						if(Game.SeFlag)
							Support.SoundSystem.Instance.Play("watermode.wav");
						if(ActiveCrystal!=null && !CheckActive(ActiveCrystal)) {
							ActiveCrystal=null;
						}

						if(ActiveCrystal==null) {
							for(int k=0;k<Crystals.Count;k++) {
								if(CheckActive(Crystals[k])) {
									ActiveY=k/BoardSize.X+30000;
									ActiveX=k%BoardSize.X+40000;
									break;
								}
							}
						}
						ActiveMode=true;
						ActiveEnter=true;
					}
				}						
			}

			// target-select
			if(IsTouch && !WasTouch && WaitCount<0) {
				// select-weapon-button
				if(w!=-1) {
					// Tutorial step 2: after the first weapon tap the pointer moves just right of
					// the first living Type 1 crystal.
					if(FingerCount==1) {
						foreach (Crystal c in Crystals)
						{
							if(c.Type==1 && c.Life>0) {
								Finger.Position = new Vector2( c.Pos.X + 32, c.Pos.Y);
								break;
							}
						}
						Finger.Visible = true;
						FingerCount = 2;
					}
					SelectedCrystal.WpnNo=w;
					for(int j = 0; j < WeaponButton.Count(); j++)
					{
						WeaponButton[j].Scale = new Vector2(1,1);
					}
					// Buttons are indexed by weapon value, so the slot's weapon is cast to byte;
					// the pulse starts from the scale reset just above.
					WeaponButton[(byte)SelectedCrystal.Ship.WpnNo[w]].RunAction(new ScaleBy(new Vector2(1.2f, 1.2f),0.4f));
					SelectWeapon();
					// Clearing c2 stops the same tap from also choosing a target.
					c2=null;
					if(Game.SeFlag)
						Support.SoundSystem.Instance.Play("watermode.wav");
				}
				// select-target
				if(c2!=null) {
					// A target tap hides the tutorial pointer and is accepted only if legal for
					// ShipSelectMode, by the same rules as CheckActive.
					Finger.Visible = false;
					switch(ShipSelectMode) {
					case 0:
						if(c2!=null && c2.Type==1 && c2.Life>0) {
							SelectCrystal(c2);
						}
						break;
					case 1:
						if(c2!=null && c2.Type==0 && c2.Life>0) {
							SelectCrystal(c2);
						}
						break;
					case 2:
						if(c2!=null && c2.Type==0 && c2.Life<=0) {
							SelectCrystal(c2);
						}
						break;
					}
				}
			}

			// Buttons get the touch and pad state every frame, apart from the turn logic above.
			if(!Game.StopFlag) {
				Support.UpdateButton ((int)screen.X, (int)screen.Y, IsTouch, gamePadData);
			}
		}
	}

}
