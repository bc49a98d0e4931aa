/*
 * Runs the shop screen, where the player arranges, sells, buys and unlocks ships. Owned ships sit
 * in a static slot list whose index maps to a two-column grid of Crystal sprites, so slot i is
 * drawn at tile (i % 2, i / 2). Refresh points the working list at that slot list and must run
 * before PositionReset, which walks it. Each frame Tick plays the purchase slide, or holds input
 * while a message is up, or finishes a pending drag or pad move, or scrolls the buy carousel, and
 * then passes touch and pad input to UpdateInput. Button callbacks change BuyMode and the slot
 * list, then call SetButton and PositionReset to rebuild buttons and layout from that state.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PuzzleGameDemo
{
	/// <summary>
	/// A scene node that creates every sprite and label of the shop in its constructor and adds
	/// them as its own children.
	/// </summary>
	public class Shop : Node
	{
		public Vector2 CrystalsOffset;
		public SpriteList SpriteList;

		public SpriteTile Background;
		public SpriteTile CrystalHighlight;
		public SpriteTile CrystalLockon;

		public bool WasTouch;
		public bool IsTouch;
		public Vector2 TouchStart;

		public int BoardLockCount;
		public int BoardLockTimerCountdown;
		public int ComboCount;
		public ScissorNode ScissorNode;

		public int WaterValue;
		public SpriteTile Mentamu;
		public SpriteTile Background2;
		public SpriteTile Message;
		public Vector2 WaterTileBaseScale;

		public Label StatusLabel;
		public SpriteTile[] Info = new SpriteTile[3];

		public SpriteTile SelectPanel;

		public SpriteTile RemoveItem;

		public Label ScoreLabel;
		public Label NameLabel;
		public Label BigNameLabel;
		public Crystal SwapCrystal;

		public Crystal SelectedCrystal;
		public Crystal oldSelectedCrystal;

		/// <summary>
		/// Item picked with the pad's direction buttons; it is tinted red and Square sends it
		/// toward the sell spot.
		/// </summary>
		private Crystal ActiveItem;
		public Crystal NewCrystal;

		/// <summary>
		/// Held-state flags so a held direction advances ActiveItem once per press, not once per
		/// frame.
		/// </summary>
		private bool ActiveRight;
		private bool ActiveLeft;
		private int ActiveNo;

		public float MentamuIn;
		public Crystal HintCrystal;
		public Sequence HintSequence;
		public int HintDelayCounter;
		public Vector2 HintRestorePosition;

		public Vector2 CrystalsOffsetLeft = new Vector2(160, 112);
		public Vector2i BoardSize;

		public List<Crystal> Crystals;
		public List<Crystal> BuyCrystals;

		public static List<MyShip> MyShipList;
		/// <summary>
		/// Working slot list edited by buy, sell and swap. Refresh assigns the same list object as
		/// MyShipList, so these edits reach MyShipList before buttonMap stores it.
		/// </summary>
		private static List<MyShip> LocalShipList;

		public Vector2i GridSize;

		public int WaterNoTouchCounter;
		public bool ShipSelectMode;

		public bool BuyMode;
		/// <summary>
		/// Horizontal offset of the buy carousel in world units; card n is centred at x = 480 when
		/// Scroll equals n * 256.
		/// </summary>
		public float Scroll;
		public float AddScroll;
		public float ScrollPoint;
		/// <summary>
		/// Slot index of the crystal being moved, or -1 when it was picked off the board.
		/// </summary>
		int SelectedTile;

		/// <summary>
		/// Frames left before Tick resolves a released drag (10) or a Square move (14); the check
		/// runs when it reaches zero.
		/// </summary>
		int autoMove;

		public bool WaterMode;

		FontMap map;

		public Shop(int size_x, int size_y) : base() 
		{
			BoardSize = new Vector2i(size_x, size_y);
			GridSize = new Vector2i(240 , 160 );

			// Rebuilds the static slot list, so each new Shop starts with the default three ships.
			Reset();

			var font = new Sce.PlayStation.Core.Imaging.Font("/Application/assets/b.ttf", 48, Sce.PlayStation.Core.Imaging.FontStyle.Regular);
			map = new FontMap(font, 512);

			Crystals = new List<Crystal>();
			// Two crystals per board row, one for each column; PositionReset and SetButton reach
			// them by slot index.
			for (int y = 0; y < size_y; y++)
			{
				for (int x = 0; x < 2; x++)
				{
					var c = new Crystal(map);
					c.Ship = Board.Ship[0];
					Crystals.Add(c);
				}
			}


			BuyCrystals = new List<Crystal>();

			// The carousel holds at most 11 cards even if Board.Ship has more entries.
			for (int y = 0; y < Board.Ship.Count() && y < 11; y++)
			{
				var c = new Crystal(map);
				c.Ship = Board.Ship[y];
				c.buy = true;
				BuyCrystals.Add(c);
			}
			NewCrystal = new Crystal(map);
			NewCrystal.Sprite.Visible = false;


			Message = Support.TiledSpriteFromFile("/Application/assets/boardMessage.png", 1, 1);
			Message.Position = new Vector2(480, 272);
			Message.CenterSprite();


			Background = Support.TiledSpriteFromFile("/Application/assets/boardShop.png", 1, 1);

			RemoveItem = Support.TiledSpriteFromFile("/Application/assets/remove.png", 1, 1);
			RemoveItem.Position = new Vector2(480 + 138, 72);

			ScoreLabel = new Label() { Text = "0" };
			ScoreLabel.FontMap = Game.UIFontMap;
			ScoreLabel.Position = new Vector2(600, 466);
			ScoreLabel.Color = Support.Color(216, 216, 216, 255);
			ScoreLabel.HeightScale = 1f;

			NameLabel = new Label() { Text = "0" };
			NameLabel.FontMap = Game.UIFontMap;
			NameLabel.Position = new Vector2(350, 498);

			BigNameLabel = new Label() { Text = "0" };
			BigNameLabel.FontMap = Game.UIFontMap;
			BigNameLabel.Position = new Vector2(350, 466);
			BigNameLabel.Color = Support.Color(216, 216, 216, 100);
			BigNameLabel.Scale = new Vector2(3, 3);

			StatusLabel = new Label() { Text = "" };
			font = new Sce.PlayStation.Core.Imaging.Font("/Application/assets/b.ttf", 24, Sce.PlayStation.Core.Imaging.FontStyle.Bold);
			map = new FontMap(font, 512);
			StatusLabel.FontMap = Game.UIFontMap;
			StatusLabel.Position = new Vector2(540, 260);
			StatusLabel.Color = Support.Color(216, 216, 216, 255);
			StatusLabel.HeightScale = 1f;

			for (int n = 0; n < Info.Count(); n++)
			{
				Info[n] = Support.TiledSpriteFromFile("/Application/assets/info1.png", 1, 1);
				Info[n].Position = new Vector2(480 + 128, 272);
				Info[n].CenterSprite();
				Info[n].Visible = false;
			}


			Background2 = Support.TiledSpriteFromFile("/Application/assets/boardShop2.png", 1, 1);

			Mentamu = Support.TiledSpriteFromFile("/Application/assets/Mentamu.png", 4, 2);
			Mentamu.Visible = false;

			SelectPanel = Support.TiledSpriteFromFile("/Application/assets/selectPanel.png", 1, 2);
			SelectPanel.CenterSprite();



			// Both backgrounds are added, and SetButton shows one and hides the other depending on
			// BuyMode.
			AddChild(Background2);
			AddChild(Background);
			AddChild(RemoveItem);

			foreach (var c in Crystals)
			{
				AddChild(c.Sprite);
			}
			foreach (var c in BuyCrystals)
			{
				AddChild(c.Sprite);
			}

			AddChild(Mentamu);
			AddChild(SelectPanel);

			AddChild(ScoreLabel);
			AddChild(StatusLabel);
			AddChild(Message);
			for (int n = 0; n < Info.Count(); n++)
			{
				AddChild(Info[n]);
			}
			AddChild(NameLabel);
			AddChild(BigNameLabel);
			AddChild(NewCrystal.Sprite);


		}

		/// <summary>
		/// Six slots, with ships 0, 1 and 2 in slots 1, 3 and 5, which is the right-hand column of
		/// rows 0 to 2.
		/// </summary>
		static public void Reset()
		{
			MyShipList = new List<MyShip>();

			var c = new MyShip(0);
			MyShipList.Add(null);
			MyShipList.Add(c);
			MyShipList.Add(null);

			c = new MyShip(1);
			MyShipList.Add(c);

			MyShipList.Add(null);

			c = new MyShip(2);
			MyShipList.Add(c);

		}

		/// <summary>
		/// Lays out one crystal per slot and sets its Sprite.Position directly, so a dragged
		/// crystal snaps back at once. Crystals[no] must stay paired with LocalShipList[no], which
		/// is why the swap in Tick swaps both lists. Empty slots get a hidden crystal.
		/// </summary>
		public void PositionReset()
		{
			int no = 0;
			foreach (var c2 in LocalShipList)
			{
				var c = Crystals[no];
				if (c2 != null)
				{
					c.Sprite.Visible = true;
					c.Ship = Board.Ship[c2.No];
					c.RandomizeType(0, c2.No);
				}
				else
				{
					c.RandomizeType(0, 0);
					c.Hidden();
				}
				// For slot 3 this gives tile (1, 1): (240, 160) + (160, 112) = (400, 272).
				c.goPos = GetPositionAtTile(no % 2, no / 2);
				c.Sprite.Position = c.goPos;
				c.ShipNo = no;
				no++;
			}

			ScoreLabel.Text = Game.msg[1,Game.Lang]+":" + Game.data.score.ToString();

		}

		/// <summary>
		/// Enters the shop. It clears the carousel and the purchase slide, goes back to arrangement
		/// mode, lays out the board and, on the first visit only, shows the help message with its
		/// info panel.
		/// </summary>
		public void Refresh(int level)
		{
			Scroll = 0;
			SlidCount = 0;
			oldSelectedCrystal = null;

			BuyMode = false;
			Mentamu.Visible = false;

			LocalShipList = MyShipList;
			SetButton();
			PositionReset();

			Game.StopFlag = false;

			// Info[0] in the saved data is set once the help is shown, so the message does not
			// come back.
			if (Game.data.Info[0] == false)
			{
				ShowMessage(Game.msg[11,Game.Lang]);
				Support.ClearButton(this);
				Support.AddButton(this, Game.ButtonNo, 160, 64, 64, buttonMessageOk, 0, 0, 0, Game.UIFontMap, Game.msg[16,Game.Lang], GamePadButtons.Enter);
				Game.data.Info[0] = true;
				Info[0].Visible = true;
			}


		}

		/// <summary>
		/// Maps tile (x, y) to the world position of its corner. Example: (0, 0) gives (160, 112)
		/// and (1, 2) gives (400, 432).
		/// </summary>
		public Vector2 GetPositionAtTile(int x, int y)
		{
			return new Vector2(GridSize.X * x, GridSize.Y * y) + CrystalsOffsetLeft;
		}

		/// <summary>
		/// Returns a fractional tile coordinate. Adding half a cell (120, 80) before dividing lets
		/// the later int cast round to the nearest tile. Example: (400, 112) becomes (240, 0), then
		/// (1.5, 0.5), which truncates to tile (1, 0).
		/// </summary>
		public Vector2 GetPositionAtTileNear(Vector2 position)
		{
			position -= CrystalsOffsetLeft;
			return new Vector2((position.X + 120) / GridSize.X, (position.Y + 80) / GridSize.Y);
		}

		/// <summary>
		/// Returns the living crystal closest to position within 100 units, or null. Only the board
		/// crystals are searched, not the carousel.
		/// </summary>
		public Crystal GetCrystalAtPosition(Vector2 position)
		{
			float max = 100;
			Crystal c = null;
			foreach (var crystal in Crystals)
			{
				if(crystal.Life>0)	
					if (max > (position - crystal.Sprite.Position).Length())
					{
						max = (position - crystal.Sprite.Position).Length();
						c = crystal;
					}
			}
			return c;
		}

		public void SetButton()
		{
			SetButton(true);
		}

		/// <summary>
		/// Rebuilds the on-screen buttons and visibility for the current mode. It hides every
		/// overlay first, so any message or info panel shown before it is closed. Pass false to
		/// update the buy-mode buttons without resetting the carousel cards.
		/// </summary>
		public void SetButton(bool flag)
		{
			int no = 0;

			Support.ClearButton(this);
			NameLabel.Visible = false;
			BigNameLabel.Visible = false;
			Message.Visible = false;
			RemoveItem.Visible = false;
			for (int n = 0; n < Info.Count(); n++)
			{
				Info[n].Visible = false;
			}
			if (BuyMode == false)
			{
				SelectPanel.Visible = false;
				Background2.Visible = false;
				Background.Visible = true;
				Support.AddButton(this, 736, 64, 64, 64, buttonBuy, 0, 0, 0, Game.UIFontMap, Game.msg[13,Game.Lang], GamePadButtons.Enter);
				Support.AddButton(this, 864, 64, 64, 64, buttonMap, 0, 0, 1, Game.UIFontMap, Game.msg[14,Game.Lang], GamePadButtons.Back);

				// Here only goPos is set, unlike PositionReset, which places the sprite directly;
				// empty slots keep their old goPos.
				foreach (var c2 in MyShipList)
				{
					var c = Crystals[no];
					if (c2 != null)
					{
						c.Sprite.Visible = true;
						c.Ship = Board.Ship[c2.No];
						c.RandomizeType(0, c2.No);
						c.goPos = GetPositionAtTile(no % 2, no / 2);
					}
					else
					{
						c.RandomizeType(0, 0);
						c.Hidden();
					}
					c.ShipNo = no;
					no++;
				}
				foreach (var c in BuyCrystals)
				{
					c.Hidden();
				}
			}
			else
			{
				SelectPanel.Visible = true;
				Background.Visible = false;
				Background2.Visible = true;
				if (SelectedCrystal != null)
				{
					// The confirm button depends on the card: trial-locked ships in a non-full
					// version open the purchase mode, locked ships offer development, and the rest
					// offer a plain buy.
					if (SelectedCrystal.Ship.TrialLock && (Game.data.fullVersion == false))
					Support.AddButton(this, Game.ButtonYes, 64, 64, 64, buttonPhe, 0, 0, 0, Game.UIFontMap, Game.msg[9,Game.Lang], GamePadButtons.Enter);
					else if (SelectedCrystal.Ship.Lock)
						Support.AddButton(this, Game.ButtonYes, 64, 64, 64, buttonOk, 0, 0, 0, Game.UIFontMap, Game.msg[12,Game.Lang], GamePadButtons.Enter);
					else
						Support.AddButton(this, Game.ButtonYes, 64, 64, 64, buttonOk, 0, 0, 0, Game.UIFontMap, Game.msg[17,Game.Lang], GamePadButtons.Enter);
				}
				else
					Support.AddButton(this, Game.ButtonYes, 64, 64, 64, buttonOk, 0, 0, 0, Game.UIFontMap, Game.msg[17,Game.Lang], GamePadButtons.Enter);
				Support.AddButton(this, Game.ButtonNo, 64, 64, 64, buttonCancel, 0, 0, 1, Game.UIFontMap, Game.msg[3,Game.Lang], GamePadButtons.Back);

				// Lays the carousel cards out on tile row 1 with ShipNo equal to their index; Tick
				// then resets each card's X from Scroll every frame.
				if (flag == true)
				{
					no = 0;
					foreach (var c in BuyCrystals)
					{
						c.Sprite.Visible = false;
						c.RandomizeType(0, no);
						c.Sprite.Position = GetPositionAtTile(no, 1);
						c.ShipNo = no;
						c.Ship = Board.Ship[no];
						no++;
					}
					foreach (var c in Crystals)
					{
						c.Hidden();
					}
				}
			}
		}
		public void buttonBuy(int index)
		{
			BuyMode = true;
			SetButton();
		}

		public void buttonMessageOk(int index)
		{
			SetButton();
		}

		public void ShowMessage(string s)
		{
			Message.Visible = true;
			NameLabel.Position = new Vector2(180, 234);
			NameLabel.Text = s;
			NameLabel.Visible = true;
		}

		/// <summary>
		/// Develops or buys the selected card. Developing a locked ship costs Kane * 5, so Kane 100
		/// needs a score of 500. Buying costs Kane and fills the first empty slot. Money is checked
		/// before free space, so a full board never charges.
		/// </summary>
		public void buttonOk(int index)
		{
			if (SelectedCrystal != null)
			{

				if (SelectedCrystal.Ship.Lock)
				{
					if (Game.data.score < SelectedCrystal.Ship.Kane * 5)
					{
						ShowMessage(Game.msg[4,Game.Lang]);
						Support.ClearButton(this);
						Support.AddButton(this, Game.ButtonNo, 160, 64, 64, buttonMessageOk, 0, 0, 0, Game.UIFontMap, Game.msg[16,Game.Lang], GamePadButtons.Enter);
						return;
					}

					if (Game.SeFlag)
					{
						Support.SoundSystem.Instance.Play("mecha18.wav");
					}
					SelectedCrystal.Ship.Lock = false;
					Game.data.score -= SelectedCrystal.Ship.Kane*5;
					Game.data.ShipList = Board.Ship;
					Game.Save();
					PositionReset();
					ShowMessage("UNLOCK");
					Support.ClearButton(this);
					Support.AddButton(this, Game.ButtonNo, 160, 64, 64, buttonMessageOk, 0, 0, 0, Game.UIFontMap, Game.msg[16,Game.Lang], GamePadButtons.Enter);
					return;
				}
				else
				{
					{
						if (Game.data.score < SelectedCrystal.Ship.Kane)
						{
							ShowMessage(Game.msg[4,Game.Lang]);
							Support.ClearButton(this);
							Support.AddButton(this, Game.ButtonNo, 160, 64, 64, buttonMessageOk, 0, 0, 0, Game.UIFontMap, Game.msg[16,Game.Lang], GamePadButtons.Enter);
							return;
						}
						else
						{
							int no = 0;
							var s = new MyShip(SelectedCrystal.ShipNo);
							// Stops at the first null slot and writes the new ship there. If every
							// slot is taken, no ends at the list length, which the check below
							// compares with 6.
							foreach (var c in LocalShipList)
							{
								if (c == null)
								{
									LocalShipList[no] = s;
									break;
								}
								no++;
							}
							if (no == 6)
							{
								ShowMessage(Game.msg[10,Game.Lang]);
								Support.ClearButton(this);
								Support.AddButton(this, Game.ButtonNo, 160, 64, 64, buttonMessageOk, 0, 0, 0, Game.UIFontMap, Game.msg[16,Game.Lang], GamePadButtons.Enter);
								return;
							}
							Game.data.score -= SelectedCrystal.Ship.Kane;
							Game.data.ShipList = Board.Ship;
							Game.Save();
							PositionReset();
							ShowMessage(Game.msg[48,Game.Lang]);
							NewCrystal.Sprite.Visible = true;
							NewCrystal.Ship = SelectedCrystal.Ship;
							NewCrystal.RandomizeType(0, s.No);
							NewCrystal.Sprite.Position = new Vector2(0, 255);
							// Starts the 100-frame slide in Tick, which leaves buy mode when it
							// ends.
							SlidCount = 100;
							if (Game.SeFlag)
							{
								// Ship.No of -1 plays a general sound in place of the per-ship
								// voice file.
								if (SelectedCrystal.Ship.No == -1)
								{
									Support.SoundSystem.Instance.Play("mecha20.wav");
								}
								else
								{
									Support.SoundSystem.Instance.Play("koe/newship" + SelectedCrystal.Ship.No + ".wav");
								}
							}
						}

					}
				}
			}
		}

		public void buttonPhe(int dt)
		{
			AppMain.pheMode = true;
			SetButton();
		}

		public void buttonCancel(int index)
		{
			SelectedCrystal = null;
			BuyMode = false;
			SetButton();
		}

		/// <summary>
		/// Copies the working slot list into the saved data and saves before leaving for the map.
		/// </summary>
		public void buttonMap(int index)
		{
			SelectedCrystal = null;
			MyShipList = LocalShipList;
			Game.data.MyShipList = MyShipList;
			Game.Save();

			Game.Instance.GoMap(this);
			Support.SoundSystem.Instance.Play("koe/shopout.wav");

		}

		/// <summary>
		/// SetButton runs first to put the arrangement buttons back. The refund is Kane / 2 in
		/// integer division, so Kane 75 returns 37.
		/// </summary>
		public void buttonSellOk(int index)
		{
			SetButton();
			if (SelectedTile != -1)
			{
				LocalShipList[SelectedTile] = null;
				SelectedCrystal.Hidden();
				Game.data.score += SelectedCrystal.Ship.Kane / 2;
				Game.Save();
			}
			PositionReset();
			SelectedCrystal = null;
		}

		public void buttonSellCancel(int index)
		{
			SetButton();
			PositionReset();
			SelectedCrystal = null;
		}


		/// <summary>
		/// Frames left in the purchase slide; while it is above zero Tick does nothing else.
		/// </summary>
		int SlidCount = 0;
		public void Tick(float dt)
		{
			if (SlidCount > 0)
			{
				// Each frame closes 1/20 of the gap to x = 520, so the new ship eases in from x =
				// 0 and slows as it nears.
				NewCrystal.Sprite.Position += new Vector2((520 - NewCrystal.Sprite.Position.X) / 20, 0);
				SlidCount--;
				if (SlidCount == 0)
				{
					SelectedCrystal = null;
					BuyMode = false;
					SetButton();
					NewCrystal.Sprite.Visible = false;
					NameLabel.Visible = false;
					Message.Visible = false;
				}
				return;
			}

			// While a message is up, only buttons react. Touch state is updated here because the
			// return skips UpdateInput, so it runs once per frame in either case.
			if (Message.Visible)
			{
				var touch = Input2.Touch00;

				WasTouch = IsTouch;
				IsTouch = touch.Down;
				Vector2 t = touch.Pos;
				Vector2 t2 = Game.Instance.GameScene.Camera.NormalizedToWorld(t);

				var c2 = GetCrystalAtPosition(t2);

				var d = GamePad.GetData(0);

				if (Game.StopFlag == false)
				{
					Support.UpdateButton((int)t2.X, (int)t2.Y, IsTouch, d);
				}
				return;
			}


			foreach (var c in Crystals)
			{
				c.AutoMove();
			}


			if (BuyMode == false)
			{
				Mentamu.Visible = false;
				// A released drag or Square press is resolved once autoMove counts down to zero.
				if (autoMove > 0 && SelectedCrystal != null)
				{
					autoMove--;
					if (autoMove == 0)
					{
						var no2 = GetPositionAtTileNear(SelectedCrystal.Sprite.Position);
						var no = GetTileNearAtTileNo(no2);
						// On the board: snap to the tile, and if a target crystal was recorded,
						// swap the two slots in both LocalShipList and Crystals so PositionReset
						// keeps them paired.
						if (no != -1)
						{
							SelectedCrystal.Sprite.Position = GetPositionAtTile((int)no2.X, (int)no2.Y);

							if (no >= 0 && LocalShipList.Count > no && SwapCrystal != null)
							{

								var temp = LocalShipList[no];
								LocalShipList[no] = LocalShipList[SelectedTile];
								LocalShipList[SelectedTile] = temp;

								var a = Crystals.IndexOf(SwapCrystal);
								var b = Crystals.IndexOf(SelectedCrystal);
								Crystals[a] = SelectedCrystal;
								Crystals[b] = SwapCrystal;

								PositionReset();
							}
							PositionReset();
							SelectedCrystal = null;
							return;
						}
						else
						{
							// Dropped off the board: ask whether to sell for half of Kane, and let
							// buttonSellOk or buttonSellCancel close the prompt.
							if (Game.Lang == 0)
								ShowMessage("DO YOU SELL THE " + SelectedCrystal.Ship.Name + "  " + (SelectedCrystal.Ship.Kane / 2).ToString());
							else
								ShowMessage(SelectedCrystal.Ship.Name + "を" + (SelectedCrystal.Ship.Kane / 2).ToString() + "で売りますか？");
							Support.ClearButton(this);
							Support.AddButton(this, Game.ButtonYes, 160, 64, 64, buttonSellOk, 0, 0, 0, Game.UIFontMap, Game.msg[2,Game.Lang], GamePadButtons.Enter);
							Support.AddButton(this, Game.ButtonNo, 160, 64, 64, buttonSellCancel, 0, 0, 1, Game.UIFontMap, Game.msg[3,Game.Lang], GamePadButtons.Back);
							return;
						}
					}
				}
			}
			else
			{
				int no = 0;
				foreach (var c in BuyCrystals)
				{
					// Cards are 256 units apart and shifted left by Scroll, so card 2 is centred
					// at 480 when Scroll is 512.
					c.Sprite.Position = new Vector2(-Scroll + no * 256 + 480, c.Sprite.Position.Y);
					no++;
				}
				if (Scroll / 256 >= 0 && (Scroll + 128) / 256 < BuyCrystals.Count)
				{
					// Adding half a card before dividing picks the nearest card: Scroll 300 gives
					// 428 / 256, which truncates to card 1.
					SelectedCrystal = BuyCrystals[(int)((Scroll + 128) / 256)];




					if (SelectedCrystal != null)
					{
						// A new card refreshes the confirm button without moving the cards, and
						// restarts the portrait slide from x = 700.
						if (SelectedCrystal != oldSelectedCrystal)
						{
							SetButton(false);
							MentamuIn = 700;
						}

						oldSelectedCrystal = SelectedCrystal;
						SelectPanel.Position = SelectedCrystal.Sprite.Position;
						if (SelectedCrystal.Ship.Lock)
						{
							SelectPanel.TileIndex2D = new Vector2i(0, 0);
							// SPEED below is shown as 60 - Trun, so a lower Trun reads as faster.
							StatusLabel.Text = "DEVELOP COST:" + SelectedCrystal.Ship.Kane * 5;
						}
						else
						{
							SelectPanel.TileIndex2D = new Vector2i(0, 1);
							StatusLabel.Text = "COST:" + SelectedCrystal.Ship.Kane;
						}
						StatusLabel.Text += Environment.NewLine + "LIFE:" + SelectedCrystal.Ship.Life + Environment.NewLine + "ARMOR:" + SelectedCrystal.Ship.Armor + Environment.NewLine + "SPEED:" + (60 - SelectedCrystal.Ship.Trun);
						StatusLabel.Text += Environment.NewLine + "WEAPON:";

						for (int n = 0; n < SelectedCrystal.Ship.WpnNo.Count; n++)
						{
							StatusLabel.Text += SelectedCrystal.Ship.WpnNo[n].ToString() + " ";
						}
						StatusLabel.Text += Environment.NewLine + SelectedCrystal.Ship.Comment;
						NameLabel.Text = SelectedCrystal.Ship.Name;
						NameLabel.Visible = true;
						NameLabel.Position = new Vector2(416, 376);
						BigNameLabel.Text = SelectedCrystal.Ship.Name;
						BigNameLabel.Visible = true;
						BigNameLabel.Position = new Vector2(416, 320);
						StatusLabel.Visible = true;
						StatusLabel.Position = new Vector2(256, 144);
					}


				}
				if (SelectedCrystal != null)
				{
					if (SelectedCrystal.Ship.No == -1)
					{
						Mentamu.Visible = false;
					}
					else
					{
						if (SelectedCrystal.Ship.Lock)
							Mentamu.Color = Support.Color(0, 0, 35, 155);
						else
							Mentamu.Color = Support.Color(255, 255, 255, 255);
						Mentamu.Visible = true;
						// The portrait sheet is 4 by 2 tiles. Ship No picks column No % 4 and row
						// 1 - No / 4, so ship 5 uses tile (1, 0) and ship 2 uses tile (2, 1).
						Mentamu.TileIndex2D = new Vector2i(SelectedCrystal.Ship.No % 4, 1 - SelectedCrystal.Ship.No / 4);
						Mentamu.Position = new Vector2(MentamuIn, 0);
						// Moves a tenth of the gap toward x = 520 each frame.
						MentamuIn += (520 - MentamuIn) / 10;
					}
				}
			}

			UpdateInput(dt);
		}

		/// <summary>
		/// Turns touch and pad input into selection, dragging and carousel scrolling. WasTouch and
		/// IsTouch compared across frames give press and release edges.
		/// </summary>
		public void UpdateInput(float dt)
		{
			var touch2 = Input2.Touch00;

			WasTouch = IsTouch;
			IsTouch = touch2.Down;
			Vector2 t2 = touch2.Pos;
			Vector2 t3 = Game.Instance.GameScene.Camera.NormalizedToWorld(t2);

			var c2 = GetCrystalAtPosition(t3);

			var d = GamePad.GetData(0);

			if (BuyMode == false)
			{

				// On a press, the crystal under the finger is selected if it sits on a board tile,
				// and SelectedTile remembers that source slot for the swap.
				if (IsTouch == true && WasTouch == false && c2 != null)
				{
					var no = GetPositionAtTileNear(c2.Sprite.Position);

					SelectedTile = GetTileNearAtTileNo(no);
					SwapCrystal = null;
					if (SelectedTile != -1)
					{
						SelectedCrystal = c2;
					}
					else if (c2.buy)
					{
						SelectedCrystal = c2;
					}

				}
				if ((d.Buttons & GamePadButtons.Right) != 0 || ((d.Buttons & GamePadButtons.Down) != 0) || (d.AnalogLeftX > 0.5))
				{
					if (ActiveRight == false)
					{
						// Steps forward through up to six indices, wrapping at the end, to the
						// next visible crystal; hidden empty slots are skipped.
						for (int n = 0; n < 6; n++)
						{
							ActiveNo++;
							if (ActiveNo >= Crystals.Count)
							{
								ActiveNo = 0;
							}
							if (Crystals[ActiveNo].Sprite.Visible == true)
							{
								ActiveItem = Crystals[ActiveNo];
								break;
							}
						}
						if (ActiveItem != null)
						{
							foreach (var c in Crystals)
							{
								c.Sprite.Color = Support.Color(255, 255, 255, 255);
							}
							ActiveItem.Sprite.Color = Support.Color(255, 55, 65, 255);
						}
					}
					ActiveRight = true;
				}
				else
				{
					ActiveRight = false;
				}
				if ((d.Buttons & GamePadButtons.Left) != 0 || ((d.Buttons & GamePadButtons.Up) != 0) || (d.AnalogLeftX < -0.5))
				{
					if (ActiveLeft == false)
					{
						for (int n = 0; n < 6; n++)
						{
							ActiveNo--;
							if (ActiveNo < 0)
							{
								ActiveNo = Crystals.Count - 1;
							}
							if (Crystals[ActiveNo].Sprite.Visible == true)
							{
								ActiveItem = Crystals[ActiveNo];
								break;
							}
						}
						if (ActiveItem != null)
						{
							foreach (var c in Crystals)
							{
								c.Sprite.Color = Support.Color(255, 255, 255, 255);
							}
							ActiveItem.Sprite.Color = Support.Color(255, 55, 65, 255);
						}
					}
					ActiveLeft = true;
				}
				else
				{
					ActiveLeft = false;
				}
				if ((d.Buttons & GamePadButtons.Square) != 0)
				{
					if (ActiveItem != null)
					{
						SelectedTile = GetTileNearAtTileNo(GetPositionAtTileNear(ActiveItem.Sprite.Position));
						SelectedCrystal = ActiveItem;
						// Sends the item toward (720, 200); when autoMove expires, Tick looks up
						// its tile and opens the sell prompt if the position is off the board.
						autoMove = 14;

						ActiveItem.goPos = new Vector2(720, 200);
						ActiveItem = null;
					}
				}

				RemoveItem.Visible = false;
				if (IsTouch)
				{
					if (SelectedCrystal != null)
					{
						RemoveItem.Visible = true;
						// The selected crystal follows the finger, and its name and stats are
						// drawn 96 units to the right.
						SelectedCrystal.Sprite.Position = t3;

						NameLabel.Text = SelectedCrystal.Ship.Name;
						NameLabel.Visible = true;
						NameLabel.Position = t3 + new Vector2(48 * 2, 0);
						StatusLabel.Text = "COST:" + SelectedCrystal.Ship.Kane + Environment.NewLine + "LIFE:" + SelectedCrystal.Ship.Life + Environment.NewLine + "ARMOR:" + SelectedCrystal.Ship.Armor + Environment.NewLine + "SPEED:" + (60 - SelectedCrystal.Ship.Trun);
						StatusLabel.Visible = true;
						StatusLabel.Position = t3 + new Vector2(48 * 2, -16 * 2);
					}
				}
				else
				{
					if (ActiveItem != null)
					{
						RemoveItem.Visible = true;
						NameLabel.Text = ActiveItem.Ship.Name;
						NameLabel.Visible = true;
						NameLabel.Position = ActiveItem.Sprite.Position + new Vector2(48 * 2, 0);
						StatusLabel.Text = "COST:" + ActiveItem.Ship.Kane + Environment.NewLine + "LIFE:" + ActiveItem.Ship.Life + Environment.NewLine + "ARMOR:" + ActiveItem.Ship.Armor + Environment.NewLine + "SPEED:" + (60 - ActiveItem.Ship.Trun);
						StatusLabel.Visible = true;
						StatusLabel.Position = ActiveItem.Sprite.Position + new Vector2(48 * 2, -16 * 2);
					}
					else
					{
						NameLabel.Visible = false;
						StatusLabel.Visible = false;
					}
				}

				// On release, the crystal nearest the finger becomes the swap target, and the
				// dragged crystal's goPos snaps to the nearest cell. Example: (450, 200) minus the
				// offset is (290, 88), which rounds to (240, 160), giving (400, 272).
				if (IsTouch == false && WasTouch == true && SelectedCrystal != null)
				{
					ActiveItem = null;
					foreach (var c in Crystals)
					{
						c.Sprite.Color = Support.Color(255, 255, 255, 255);
					}
					SwapCrystal = c2;
					autoMove = 10;
					var no2 = SelectedCrystal.Sprite.Position - CrystalsOffsetLeft;
					no2 = new Vector2((int)((no2.X + GridSize.X / 2) / GridSize.X) * GridSize.X, (int)((no2.Y + GridSize.Y / 2) / GridSize.Y) * GridSize.Y);
					no2 += CrystalsOffsetLeft;
					SelectedCrystal.goPos = no2;
				}
			}
			else
			{
				if (IsTouch == true && WasTouch == false)
				{
					// The press records the start X so each frame's drag delta is measured from
					// the previous touch point.
					ScrollPoint = t3.X;
					AddScroll = 0;
				}
				if (IsTouch == true)
				{
					AddScroll = (t3.X - ScrollPoint);
					ScrollPoint = t3.X;
				}
				else
				{
					// With no touch, AddScroll is Scroll minus the nearest card's offset, cut to
					// 1/30. Scroll 300 gives 44 / 30, about 1.47, so it eases back toward 256.
					AddScroll = -(int)((Scroll + 128) / 256) * 256 + Scroll;
					AddScroll /= 30;
				}
				if (d.AnalogLeftX < -0.3 || ((d.Buttons & GamePadButtons.Left) != 0))
				{
					// Pad input overrides touch and moves 15 units per frame; left lowers Scroll
					// because Scroll -= AddScroll.
					AddScroll = 15;
				}
				if (d.AnalogLeftX > 0.3 || ((d.Buttons & GamePadButtons.Right) != 0))
				{
					AddScroll = -15;
				}
				Scroll -= AddScroll;
				if (Scroll < 0)
				{
					Scroll = 0;
				}
				// The upper clamp stops where the last card sits centred: with 11 cards Scroll
				// stops at 2560.
				if (Scroll > (BuyCrystals.Count - 1) * 256)
				{
					Scroll = (BuyCrystals.Count - 1) * 256;
				}
				AddScroll *= 0.99f;
			}

			// Game.StopFlag blocks on-screen buttons while it is set.
			if (Game.StopFlag == false)
			{
				Support.UpdateButton((int)t3.X, (int)t3.Y, IsTouch, d);
			}
		}

		/// <summary>
		/// Turns a fractional tile coordinate into a slot index with two slots per row, so (1, 2)
		/// gives 5. The bounds are checked on the floats, so -0.5 is refused here even though an
		/// int cast would make it 0.
		/// </summary>
		public int GetTileNearAtTileNo(Vector2 position)
		{
			if (position.X < 0 || position.X >= BoardSize.X)
			{
				return -1;
			}
			if (position.Y < 0 || position.Y >= BoardSize.Y)
			{
				return -1;
			}
			return (int)position.X + (int)position.Y * 2;
		}



	}
}
