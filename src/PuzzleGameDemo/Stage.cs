/*
 * Holds one stage's tile sprite, language flag, value label and six enemy-ship slots. AddLife
 * changes Seisan, caps it at MaxSeisan and adds the change to ScoreSabun. Tick, called repeatedly,
 * moves ScoreSabun back toward zero so the label drifts to the new value. When Seisan falls to
 * zero or below, AddLife stores the new Type and sets ExplCount, and Tick later recolours the
 * stage through SetColor with a sound and a particle burst.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
	public class Stage : Node
	{
		public SpriteTile	Sprite;
		public SpriteTile	Flag;
		public Label		ScoreLabel;
		
		public int			Type;
		public int			Seisan;
		public int			MaxSeisan;
		
		/// <summary>
		/// Gap between the real Seisan and the number on ScoreLabel. It can be positive or negative
		/// and moves one step toward zero every fourth Tick.
		/// </summary>
		public int			ScoreSabun;
		public int			PSize;
		public int			PSizeCount;
		
		/// <summary>
		/// Ticks left until the recolour effect. It keeps falling below zero, so the effect runs
		/// only after AddLife sets it.
		/// </summary>
		public int			ExplCount;
		
		public List<MyShip> EnemyShipList = new List<MyShip>();
		
		public bool 	Lock;
		
		
		public Stage ()
		{
			// Six slots exist from the start, and null marks an empty slot.
			EnemyShipList.Add(new MyShip(0));
			EnemyShipList.Add(null);
			EnemyShipList.Add(new MyShip(2));
			EnemyShipList.Add(null);
			EnemyShipList.Add(null);
			EnemyShipList.Add(null);
			
			Sprite = Support.TiledSpriteFromFile("/Application/assets/stages.png", 4, 4);
			Sprite.CenterSprite();
			
			Flag = Support.TiledSpriteFromFile("/Application/assets/flag.png", 2, 2);
			Flag.CenterSprite();
			
			int l = Game.Lang;
			// Picks one tile of the 2x2 flag sheet: Lang 0 gives (0,1), 1 gives (1,1), 2 gives
			// (0,0) and 3 gives (1,0).
			Flag.TileIndex2D = new Vector2i(l % 2, 1 - l / 2);
			
			ScoreLabel = new Label();
			ScoreLabel.Text = "0";	
			Sce.PlayStation.Core.Imaging.Font	fontMap = new Sce.PlayStation.Core.Imaging.Font( "/Application/assets/b.ttf", 32, FontStyle.Regular );
    		FontMap	fm = new FontMap( fontMap, 512 );
    		ScoreLabel.FontMap = fm;
    		ScoreLabel.Position		= new Vector2(100, 100);
			ScoreLabel.HeightScale = 1.0f;
			
			Type = 1;
			
			PSize = 50;
			
			Seisan = 100;
			MaxSeisan = 100;
			
			SetColor();
		}
		
		/// <summary>
		/// Rebuilds the six slots in the order a1, a4, a2, a5, a3, a6. An argument of -1 leaves
		/// that slot null.
		/// </summary>
		public void SetEnemyShip(int a1, int a2, int a3, int a4, int a5, int a6)
		{
			EnemyShipList.Clear();
			if(a1 == -1)
			{
				EnemyShipList.Add(null);			
			}
			else
			{
				EnemyShipList.Add(new MyShip(a1));
			}
			if(a4 == -1)
			{
				EnemyShipList.Add(null);			
			}
			else
			{
				EnemyShipList.Add(new MyShip(a4));
			}
			if(a2 == -1)
			{
				EnemyShipList.Add(null);			
			}
			else
			{
				EnemyShipList.Add(new MyShip(a2));
			}
			if(a5 == -1)
			{
				EnemyShipList.Add(null);
			}
			else
			{
				EnemyShipList.Add(new MyShip(a5));
			}
			if(a3 == -1)
			{
				EnemyShipList.Add(null);			
			}
			else
			{
				EnemyShipList.Add(new MyShip(a3));
			}			
			if(a6 == -1)
			{
				EnemyShipList.Add(null);			
			}
			else
			{
				EnemyShipList.Add(new MyShip(a6));
			}
		}
		
		public void Tick()
		{
			// The test is made before the increment, so after the first pass ScoreSabun moves by
			// one on every fourth call.
			if(PSizeCount > 3)
            {
                if(ScoreSabun < 0)
                {
                    ScoreSabun += 1;
                }
                if(ScoreSabun > 0)
                {
                    ScoreSabun -= 1;
                }
                PSizeCount = 0;
            }
			
			// AddLife sets ExplCount to 50 and it is tested before the decrement, so this runs on
			// the 50th Tick after that.
			if(ExplCount == 1)
			{
				SetColor();
				if(Game.SeFlag)
					Support.SoundSystem.Instance.Play("se_bal.wav");
				Game.Instance.Map.ShotManager.AddParticleStageEf(this.Sprite.Position, Vector2.UnitY * 0.0f, Support.Color(255, 255, 255, 255), 7.0f);
			}
			ExplCount -= 1;
			
            PSizeCount += 1;
            // After AddLife(-30) from 100, Seisan is 70 and ScoreSabun is -30, so the label starts
            // at 100 and counts down to 70.
            ScoreLabel.Text = (Seisan - ScoreSabun).ToString();
		}
		

		/// <summary>
		/// A result of zero or below flips its sign: from 20, a = -30 gives -10, which is stored as
		/// 10, with Type set to type and ExplCount set to 50. Type changes at once, but the colours
		/// change only when Tick reaches the effect.
		/// </summary>
		public void AddLife(int a, int type)
		{
			int before = Seisan;
			Seisan += a;
			if(Seisan <= 0)
			{
				ExplCount = 50;
				
				Type = type;
				Seisan = -Seisan;
			}
			if(Seisan > MaxSeisan)
			{
				Seisan = MaxSeisan;
			}
			// Uses the change actually made, so the label eases from the previous shown value.
			ScoreSabun += Seisan - before;
		}
		
		/// <summary>
		/// Restarts the sprite's repeating tint loop for the current Type: two short steps through
		/// Support.TinTimeMe, then a 0.5-second TintTo whose sin(t·π/2) tween starts fast and eases
		/// into its end colour. Type 0 shows the flag and settles on white, and any other Type
		/// hides the flag and settles on red.
		/// </summary>
		public void SetColor()
		{	
			// The tint loop of the previous colour scheme ends here.
			Sprite.StopAllActions();
			if(Type == 0)
			{
				Flag.Visible = true;
				TintTo		act2 = new TintTo(Support.Color(255, 255, 255, 255), 0.5f);
				act2.Tween = t => FMath.Sin(t * Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Pi * 0.5f);
				var		act3 = act2;	
				
				this.ScoreLabel.Color = Support.Color(200, 200, 255, 255);
			
				Sequence	s = new Sequence();
				s.Add( Support.TinTimeMe(this.Sprite, Support.Color(255, 200, 200, 255), 0.1f));
				s.Add( Support.TinTimeMe(this.Sprite, Support.Color(255, 255, 255, 255), 0.1f));
				s.Add(act3);
				RepeatForever repeat = new RepeatForever { InnerAction = s };
				Sprite.RunAction(repeat);
			}
			else
			{
				Flag.Visible = false;
				TintTo		act2 = new TintTo(Support.Color(255, 150, 150, 255), 0.5f);
				act2.Tween = t => FMath.Sin(t * Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Pi * 0.5f);
				var		act3 = act2;	
				
				this.ScoreLabel.Color = Support.Color(255, 200, 200, 255);
			
				Sequence	s = new Sequence();
				s.Add( Support.TinTimeMe(this.Sprite, Support.Color(150, 150, 255, 255), 0.1f));
				s.Add( Support.TinTimeMe(this.Sprite, Support.Color(255, 255, 255, 255), 0.1f));	
				s.Add(act3);
				RepeatForever repeat = new RepeatForever { InnerAction = s };
				Sprite.RunAction(repeat);
			}
			
		}
		
		public void Hidden()
		{
			
		}
		public void RandomizeType(int type, int subtype)
		{	
			Sprite.Visible = true;
		}
		
		/// <summary>
		/// a / 4 is subtracted from 3, so on the 4x4 sheet a = 0 lands in row 3 and a = 5 in column
		/// 1, row 2.
		/// </summary>
		public void SetTile(int a)
		{
			Sprite.TileIndex2D = new Vector2i(a % 4, 3 - a / 4);
		}
	
   	}
}
