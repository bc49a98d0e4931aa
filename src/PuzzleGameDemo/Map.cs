/*
 * Runs the stage-select map: it builds 13 stage markers, lays them out, and handles touch and
 * gamepad input for choosing a stage, pausing, giving up or opening the shop. The constructor
 * fills the static Stages list and calls Reset, and Refresh then places each stage and sets its
 * enemy ships. Tick runs every frame and takes one of two paths. While Message is visible, only
 * the on-screen buttons respond. Otherwise the score counter animates, every stage ticks, and
 * UpdateInput handles stage selection. Button sets are swapped with Support.ClearButton and
 * Support.AddButton, and SetButton restores the main pair and hides the message again.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Input;

namespace PuzzleGameDemo {
	public class Map : Node {
		public bool WasTouch = false;
		public bool IsTouch = false;
		public Vector2 TouchStart;
		public SpriteTile Background;
		public ShotManager ShotManager;
		public SpriteTile Message;
		public SpriteTile CrystalLockon;
		public int ScoreCount;
		public int ScoreValue;
		public Label ScoreLabel;
		public Label NameLabel;
		public Crystal SelectedCrystal;
		public Vector2 StagesOffsetLeft = new Vector2(236, 96);
		public Vector2i BoardSize;
		/// <summary>
		/// Static and replaced by each new Map. Reset indexes entries 0 to 12, so it needs a
		/// constructed Map first.
		/// </summary>
		public static List<Stage> Stages;
		public Vector2i GridSize;
		public Stage SelectStage;
		public int ScoreSabun;
		public SpriteTile Finger;
		/// <summary>
		/// Index into Stages of the gamepad cursor. Holding a direction moves it only once, because
		/// ActiveRight and ActiveLeft remember that the direction was already held on the previous
		/// frame.
		/// </summary>
		private int ActiveNo = 0;
		private bool ActiveRight = false;
		private bool ActiveLeft = false;
		public Stage ActiveStage = null;

		public Map (int size_x,int size_y)
		{
			BoardSize = new Vector2i(size_x,size_y);
			GridSize = new Vector2i(240,160);

			CrystalLockon = Support.TiledSpriteFromFile("/Application/assets/lockon.png",1,1);
			CrystalLockon.BlendMode = BlendMode.Additive;
			CrystalLockon.CenterSprite();

			Finger = Support.TiledSpriteFromFile("/Application/assets/finger.png",1,1);
			Finger.CenterSprite();
			Finger.Visible = false;

			Background = Support.TiledSpriteFromFile("/Application/assets/boardMap.png",1,1);

			ScoreLabel = new Label {
				Text = "0",
				FontMap = Game.UIFontMap,
				Position = new Vector2 ( 600.0f, 466.0f),
				Color = Support.Color(255, 255, 255, 255),
				HeightScale = 1.0f
			};

			Message = Support.TiledSpriteFromFile("/Application/assets/boardMessage.png",1,1);
			Message.Position = new Vector2(480,272);
			Message.CenterSprite();

			NameLabel = new Label {
				Text = "0",
				FontMap = Game.UIFontMap,
				Position = new Vector2 ( 350.0f, 434.0f)
			};

			AddChild(Background);

			Stages = new List<Stage>();
			for(int i=0;i<13;i++) {
				Stage mybullet = new Stage(); 
				Stages.Add (mybullet);
				AddChild(mybullet.Sprite);
				AddChild(mybullet.ScoreLabel);
				AddChild(mybullet.Flag);
			}
			SelectStage = Stages[0];
			Reset();
			AddChild(CrystalLockon);
			AddChild(Message);
			AddChild(ScoreLabel);
			AddChild(NameLabel);
			AddChild(Finger);

			ShotManager = new ShotManager();
			AddChild(ShotManager);

			Finger.Scale = new Vector2(1.5f,1.5f);
			// Each loop snaps the finger to scale 1.0 in 0.1s, then ScaleBy (0.7,1.0) squeezes X
			// to 0.7 over 0.7s. The next loop restores it to 1.0, giving a repeating horizontal
			// pulse.
			Sequence sp = new Sequence();
			sp.Add(new ScaleTo(new Vector2(1.0f,1.0f),0.1f));
			sp.Add(new ScaleBy(new Vector2(0.7f,1.0f),0.7f));
			RepeatForever rep = new RepeatForever() {
				InnerAction = sp
			};
			Finger.RunAction(rep);
		}

		/// <summary>
		/// All 13 stages get Type 1 and MaxSeisan 80+i*5, so stage 12 gets 140. Stages 7 to 12 are
		/// locked. Stage 0 is then overwritten as the single Type 0 stage with MaxSeisan 100. Type
		/// 1 is the only type that touch selection and the gamepad cursor accept.
		/// </summary>
		public static void Reset()
		{
			for(int i=0;i<13;i++) {
				Stages[i].Type = 1;
				Stages[i].MaxSeisan = 80 + i*5;
				Stages[i].AddLife( 100 + i, 0);
				Stages[i].SetColor();
				Stages[i].ScoreSabun=0;
			}
			for(int i=7;i<13;i++) {
				Stages[i].Lock = true;
			}
			Stages[0].MaxSeisan = 100;
			Stages[0].Type = 0;
			Stages[0].AddLife( 100, 0);
			Stages[0].SetColor();
			Stages[0].ScoreSabun=0;
		}
		public void Refresh(int level)
		{
			{
				int n=0;
				CrystalLockon.Visible = false;

				// Sized by Stages.Count but filled for indices 0 to 12, so it relies on the 13
				// stages the constructor creates.
				Vector2[] vec = new Vector2[Stages.Count];


				vec[0] = new Vector2(80,50);
				vec[1] = new Vector2(120,120);
				vec[2] = new Vector2(130,190);
				vec[3] = new Vector2(210,80);
				vec[4] = new Vector2(210,280);
				vec[5] = new Vector2(256,180);
				vec[6] = new Vector2(345,120);
				vec[7] = new Vector2(362,426);
				vec[8] = new Vector2(469,256);
				vec[9] = new Vector2(616,113);

				vec[10] = new Vector2(584,448);
				vec[11] = new Vector2(750,296);
				vec[12] = new Vector2(852,119);

				foreach(Stage element in Stages) {
					element.Sprite.Visible = true;
					// Layout coordinates are measured from the top of a 544-high screen and
					// flipped here. For example, vec[0] (80,50) becomes (80,494). The flag sits 32
					// units to the left of its stage.
					element.Sprite.Position = new Vector2(vec[n].X,544-vec[n].Y);
					element.SetTile(n);
					element.ScoreLabel.Position = element.Sprite.Position;
					element.Flag.Position = element.Sprite.Position + new Vector2(-32,0);
					n++;
				}
				Stages[0].SetEnemyShip(-1,20,-1,-1,-1,-1);
				Stages[1].SetEnemyShip(-1,20,-1,-1,-1,-1);
				Stages[2].SetEnemyShip(1,20,1,-1,20,-1);
				Stages[3].SetEnemyShip(-1,1,-1,-1,2,-1);
				Stages[4].SetEnemyShip(1,0,1,6,5,6);
				Stages[5].SetEnemyShip(0,7,0,5,9,5);
				Stages[6].SetEnemyShip(5,0,5,5,4,5);

				Stages[7].SetEnemyShip(3,6,1,-1,6,-1);
				Stages[8].SetEnemyShip(1,7,2,0,7,0);
				Stages[9].SetEnemyShip(6,8,6,3,9,3);

				Stages[10].SetEnemyShip(1,7,1,3,7,3);
				Stages[11].SetEnemyShip(7,8,7,4,8,4);
				Stages[12].SetEnemyShip(10,9,10,4,8,4);

				SetButton();
				Game.StopFlag = false;
				Finger.Visible = false;
				// Info[1] is set once the hint is shown, so the pointing finger appears only on
				// the first Refresh that finds it unset.
				if(!Game.data.Info[1]) {
					Finger.Position = new Vector2(152,414);
					Finger.Visible = true;
					Game.data.Info[1] = true;
				}

			}
		}
		public void SetButton()
		{
			Support.ClearButton(this);
			NameLabel.Visible = false;
			Message.Visible = false;

			Support.AddButton(this,(float)Game.ButtonNo, 64, 64, 64, buttonShop,0,0,0,Game.UIFontMap,Game.msg[0,Game.Lang],GamePadButtons.Square);
			Support.AddButton(this,(float)Game.ButtonYes, 64, 64, 64, buttonPause,0,0,0,Game.UIFontMap,Game.msg[18,Game.Lang],GamePadButtons.Start);
		}
		/// <summary>
		/// Swaps the main buttons for title, give-up and back. Back goes through buttonMessageOk to
		/// SetButton, which also hides Message and returns Tick to the map path.
		/// </summary>
		public void buttonPause(int dt)
		{
			ShowMessage(Game.msg[18,Game.Lang]);
			Support.ClearButton(this);
			Support.AddButton(this,480, 160, 64, 64, buttonTitle,0,0,0,Game.UIFontMap,Game.msg[22,Game.Lang],GamePadButtons.Select);
			Support.AddButton(this,672, 160, 64, 64, buttonGiveup,0,0,0,Game.UIFontMap,Game.msg[20,Game.Lang],GamePadButtons.Triangle);
			Support.AddButton(this,864, 160, 64, 64, buttonMessageOk,0,0,0,Game.UIFontMap,Game.msg[3,Game.Lang],GamePadButtons.Back);
		}

		public void buttonGiveup(int dt)
		{
			ShowMessage(Game.msg[21,Game.Lang]);
			Support.ClearButton(this);
			Support.AddButton(this,(float)Game.ButtonYes, 160, 64, 64, buttonGiveupOk,0,0,0,Game.UIFontMap,Game.msg[20,Game.Lang],GamePadButtons.Enter);
			Support.AddButton(this,(float)Game.ButtonNo, 160, 64, 64, buttonMessageOk,0,0,0,Game.UIFontMap,Game.msg[3,Game.Lang],GamePadButtons.Back);
		}
		public void buttonTitle(int dt)
		{
			Game.Instance.GoTitle(this);
		}
		/// <summary>
		/// The give-up confirmation from buttonGiveup ends here, setting the score to 1000 and
		/// resetting the game before returning to the title.
		/// </summary>
		public void buttonGiveupOk(int dt)
		{
			if(Game.SeFlag) {
				Support.SoundSystem.Instance.Play("noise_016.wav");
			}
			Game.data.score = 1000;
			Game.Reset();
			Game.Instance.GoTitle(this);
		}
		public void buttonShop(int dt)
		{
			if(Game.SeFlag)
				Support.SoundSystem.Instance.Play("koe/shopin.wav");
			Game.Instance.GoShop(this);
		}
		public void buttonMessageOk(int index)
		{
			SetButton();
		}
		public void buttonPhe(int dt) 
		{
			AppMain.pheMode = true;
		}
		/// <summary>
		/// Changes no buttons itself; each caller clears and adds its own. Making Message visible
		/// is what switches Tick into the message-only path.
		/// </summary>
		public void ShowMessage(string s) 
		{
			Message.Visible =true;
			NameLabel.Position = new Vector2(180,234);
			NameLabel.Text = s;
			NameLabel.Visible =true;
		}
		
		public void Tick(float dt) {

			// While a message is shown, stage animation and selection pause, and the score label
			// is still refreshed.
			if(Message.Visible) {
				Input2.TouchData touch = Input2.Touch00;

				WasTouch = IsTouch;
				IsTouch = touch.Down;
				GamePadData gamePadData = GamePad.GetData (0);
				Vector2 pos = touch.Pos;
				Vector2 pos_sys = Game.Instance.GameScene.Camera.NormalizedToWorld(pos);

				if(!Game.StopFlag) {
					Support.UpdateButton((int)pos_sys.X,(int)pos_sys.Y, IsTouch, gamePadData);
				}
				ScoreLabel.Text = Game.msg[1,Game.Lang]+":" + (Game.data.score-ScoreSabun).ToString();
				return;
			}

			// While the selected stage's ScoreSabun is negative, one white particle spawns near it
			// each frame, and the map's own ScoreSabun is not stepped.
			if(SelectStage!=null && SelectStage.ScoreSabun<0) {
				Vector2 start = SelectStage.Sprite.Position + RandomExtensions.NextVector2(Game.Instance.Random);
				Vector2 move = RandomExtensions.NextVector2(Game.Instance.Random) * RandomExtensions.NextFloat(Game.Instance.Random) * 10;
				ShotManager.AddParticleLight(start, move, Support.Color(255, 255, 255, 255),1.2f);

			} else {
				// Moves ScoreSabun toward zero, and the label shows score minus ScoreSabun, so the
				// shown score counts up or down toward Game.data.score. Above 10 it drops 11 per
				// frame: 25 becomes 15, then 14. Below -10 it rises 11: -25 becomes -15, then -14.
				// The coin sound plays when the value before the final step is a multiple of 18.
				if(ScoreSabun<-10) {
					ScoreSabun+=10;
				}
				if(ScoreSabun<0) {
					ScoreSabun+=1;
				}
				if(ScoreSabun>10) {
					ScoreSabun-=10;
				}
				if(ScoreSabun>0) {
					if(Game.SeFlag) {
						if(ScoreSabun % 18 == 0) {
							Support.SoundSystem.Instance.Play("coin03.wav");
						}
					}
					ScoreSabun-=1;
				}
			}

			int level = 0;
			foreach(Stage element in Stages) {
				element.Tick();
				if(element.Type==0) {
					level += element.Seisan;
				}
			}

			ScoreLabel.Text = Game.msg[1,Game.Lang]+":" + (Game.data.score-ScoreSabun).ToString();
			if(!Game.StopFlag) {
				UpdateInput(dt);
			}

		}
		/// <summary>
		/// Returns the nearest Type 1 stage strictly closer than 50 units, or null. With stages at
		/// distances 30 and 40 the 30 one wins, and on an exact tie the earlier stage in the list
		/// is kept.
		/// </summary>
		public Stage GetStageAtPosition(Vector2 position)
		{
			float dis = 50.0f;
			Stage ret = null;
			foreach(Stage element in Stages) {
				if(dis > (position - element.Sprite.Position).Length() && element.Type==1) {
					dis = (position - element.Sprite.Position).Length();
					ret = element;
				}
			}
			return ret;
		}
		public void UpdateInput (float dt) {

			Input2.TouchData touch = Input2.Touch00;
			GamePadData gamePadData = GamePad.GetData (0);

			WasTouch = IsTouch;
			IsTouch = touch.Down;
			Vector2 pos = touch.Pos;
			Vector2 pos_sys = Game.Instance.GameScene.Camera.NormalizedToWorld(pos);

			Stage tmp_stage = GetStageAtPosition(pos_sys);


			// Right, Down or the stick past 0.5 advances the cursor, wrapping from the last stage
			// to 0. Up to 25 steps skip stages that are not Type 1, so after Reset a cursor at 12
			// lands on 1, skipping Type 0 stage 0. The lockon then shrinks from 0.5 to 0.2 over
			// 0.7s.
			if ( ((int)gamePadData.Buttons & (int)GamePadButtons.Right) != 0 || ((int)gamePadData.Buttons & (int)GamePadButtons.Down) != 0 || gamePadData.AnalogLeftX>0.5f ) {
				if(ActiveRight==false) {
					for(int i=0;i<25;i++) {
						ActiveNo++;
						if(ActiveNo>=Stages.Count) {
							ActiveNo = 0;
						}
						ActiveStage = Stages[ActiveNo];
						if(ActiveStage.Type == 1) {
							break;
						}
					}
					CrystalLockon.Position = ActiveStage.Sprite.Position;
					CrystalLockon.Visible = true;
					CrystalLockon.Scale = new Vector2(0.5f,0.5f);
					Sequence sq = new Sequence();
					sq.Add(new ScaleBy(new Vector2(0.4f,0.4f),0.7f));
					CrystalLockon.RunAction(sq);
				}
				ActiveRight = true;
			} else {
				ActiveRight = false;
			}
			// Mirror of the forward case. From 0 the cursor wraps to the last stage and steps
			// backward past non-Type-1 stages.
			if ( ((int)gamePadData.Buttons & (int)GamePadButtons.Left) != 0 || ((int)gamePadData.Buttons & (int)GamePadButtons.Up) != 0 || gamePadData.AnalogLeftX<-0.5f ) {
				if(ActiveLeft==false) {
					for(int i=0;i<25;i++) {
						ActiveNo--;
						if(ActiveNo<0) {
							ActiveNo = Stages.Count-1;
						}
						ActiveStage = Stages[ActiveNo];
						if(ActiveStage.Type == 1) {
							break;
						}
					}
					CrystalLockon.Position = ActiveStage.Sprite.Position;
					CrystalLockon.Visible = true;
					CrystalLockon.Scale = new Vector2(0.5f,0.5f);
					Sequence sq = new Sequence();
					sq.Add(new ScaleBy(new Vector2(0.4f,0.4f),0.7f));
					CrystalLockon.RunAction(sq);
				}
				ActiveLeft = true;
			} else {
				ActiveLeft = false;
			}
			// A fresh Enter press acts like a fresh touch on the gamepad-highlighted stage, so the
			// same selection path below handles it.
			if ( ((int)gamePadData.ButtonsDown & (int)GamePadButtons.Enter) != 0 ) {
				if(ActiveStage!=null) {
					IsTouch = true;
					WasTouch = false;
					tmp_stage = ActiveStage;
				}
			}

			// Acts only on a fresh press, one that is down now but was not down last frame, over a
			// stage. A held touch does not select repeatedly.
			if (IsTouch && (!WasTouch) &&  tmp_stage!=null) {
				// The lock blocks entry only when fullVersion is off, and it offers buttonPhe or
				// back instead.
				if(!Game.data.fullVersion && tmp_stage.Lock) {
					ShowMessage(Game.msg[7,Game.Lang]);
					Support.ClearButton(this);
					Support.AddButton(this,(float)Game.ButtonYes, 160, 64, 64, buttonPhe,0,0,0,Game.UIFontMap,Game.msg[9,Game.Lang],GamePadButtons.Enter);	// Phe
					Support.AddButton(this,(float)Game.ButtonNo, 160, 64, 64, buttonMessageOk,0,0,0,Game.UIFontMap,Game.msg[3,Game.Lang],GamePadButtons.Back);
					return;
				} else {
					bool myShipFlag=false;
					// Entering a stage needs at least one non-null entry in Shop.MyShipList;
					// otherwise a message with an OK button is shown.
					foreach (MyShip ship in Shop.MyShipList) {
						if(ship!=null) {
							myShipFlag = true;
							break;
						}
					}
					if(myShipFlag) {

						SelectStage = tmp_stage;
						CrystalLockon.Position = SelectStage.Sprite.Position;
						CrystalLockon.Visible = true;
						// The lockon scales from 1.5 to 0.75 and hides itself through CallFunc
						// when done. GoBoard is called at once without waiting for the animation.
						CrystalLockon.Scale = new Vector2(1.5f,1.5f);
						Sequence sq = new Sequence();
						sq.Add(new ScaleBy(new Vector2(0.5f,0.5f),0.7f));
						sq.Add(new CallFunc( ()=>{
							CrystalLockon.Visible = false;
						}));
						CrystalLockon.RunAction(sq);

						Game.Instance.GoBoard(this);
							
					} else {
						ShowMessage(Game.msg[8,Game.Lang]);
						Support.ClearButton(this);
						Support.AddButton(this,(float)Game.ButtonNo, 160, 64, 64, buttonMessageOk,0,0,0,Game.UIFontMap,Game.msg[16,Game.Lang],GamePadButtons.Enter);
						// Like the locked stage, so the Enter that chose the stage does not also press OK.
						return;
					}
				}
			}
			// Reached only when no message was opened this frame. Buttons see the same touch state
			// used for stage selection.
			if(!Game.StopFlag) {
				Support.UpdateButton((int)pos_sys.X,(int)pos_sys.Y, IsTouch, gamePadData);
			}
		}
	}
}
