using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
	/// <summary>
	/// One ship slot of the battle board or the shipyard. Board and Shop add the parts (Sprite,
	/// SelectRing, LifeBar, LifeLabel) to their own scenes.
	/// </summary>
	public class Crystal : Node
	{
		public SpriteTile	Sprite;
		public SpriteTile	SelectRing;
		public SpriteTile	LifeBar;
		public Label		LifeLabel;
		
		public Ship			Ship;
		public int			Type;
		public int			SubType;
		public int			No;
		public int			ShipNo;
		public int			Life;
		public int			Trun;
		public int			WpnNo;
		public Crystal		TagetCrystal;
		
		public bool			Para;
		public bool			Shield;
		public bool			KaihiFlag;
		
		public Vector2		Pos;
		public Vector2		goPos;
		public bool			buy;
		public int			ShuffleSteps;
		
		
		public Crystal(FontMap fm)
		{
			Sprite = Support.TiledSpriteFromFile("/Application/assets/ships.png", 4, 6);
			Sprite.CenterSprite();
			
			SelectRing = Support.TiledSpriteFromFile("/Application/assets/select_ring.png", 1, 1);
			SelectRing.CenterSprite();
			SelectRing.Visible = false;
			
			// A 1x1 quad anchored at its left end, so Scale.X is the bar length in pixels.
			LifeBar = Support.UnicolorSprite("LifeBar", 64, 255, 64, 255);
			LifeBar.Quad.Centering(new Vector2(0, 0));
			
			LifeLabel = new Label();
			LifeLabel.Text = "0";
			LifeLabel.FontMap = fm;
			LifeLabel.HeightScale = 1.0f;
		}
		
		/// <summary>
		/// Becomes ship subtype on side type, at full life and ready for a new battle. The art
		/// tile is the subtype; callers set Ship first.
		/// </summary>
		public void RandomizeType(int type, int subtype)
		{
			Type = type;
			SubType = subtype;
			
			// 4x6 sheet with the row flipped as in Stage.SetTile, so subtype 20 selects (0, 0).
			Sprite.TileIndex2D = new Vector2i(subtype % 4, 5 - subtype / 4);
			// The enemy side faces the player's.
			Sprite.FlipU = (type == 1);
			Sprite.Color = Support.Color(255, 255, 255, 255);
			Sprite.Visible = true;
			LifeBar.Visible = true;
			LifeLabel.Visible = true;
			LifeLabel.Color = GetTypeColor();
			SelectRing.Visible = false;
			
			Life = Ship.Life;
			Trun = Ship.Trun;
			WpnNo = 0;
			TagetCrystal = null;
			Para = false;
			Shield = false;
			
			LifeBar.Scale = new Vector2(Board.CrystalSize * 0.8f * Life / Ship.Life, 6);
			LifeLabel.Text = Life.ToString();
		}
		
		/// <summary>
		/// An empty slot. With Life 0 it never gets a turn and is never a target, except for
		/// AIRCRAFT, which revives wrecked and empty ally slots through RandomizeType.
		/// </summary>
		public void Hidden()
		{
			Sprite.Visible = false;
			LifeBar.Visible = false;
			LifeLabel.Visible = false;
			Life = 0;
		}
		
		/// <summary>
		/// Turn reset. Paralysis costs one turn, and a shield lasts until the shielded ship's own
		/// next turn.
		/// </summary>
		public void Reset()
		{
			Ship.Init();
			Para = false;
			Shield = false;
		}
		
		/// <summary>
		/// One battle frame. Action ends an attack by clearing TagetCrystal; a wreck drops its
		/// target, so it neither acts nor stays where it rammed.
		/// </summary>
		public void AttackTick()
		{
			if(Life > 0)
			{
				Ship.Action(this, ref TagetCrystal, WpnNo);
			}
			else
			{
				TagetCrystal = null;
			}
			
			// Closes a tenth of the gap to the home position each frame.
			if(TagetCrystal == null)
			{
				Sprite.Position += (Pos - Sprite.Position) / 10;
			}
			
			// ShotManager raises the flag while a shot closes in.
			if(KaihiFlag)
			{
				Sprite.Position += Game.Instance.Random.NextVector2(3.0f);
				KaihiFlag = false;
			}
			
			LifeBar.Scale = new Vector2(Board.CrystalSize * 0.8f * Life / Ship.Life, 6);
			LifeLabel.Text = Life.ToString();
		}
		
		/// <summary>
		/// Adds a to life within 0..Ship.Life. Armor lessens damage and a shield blocks it.
		/// Damage done to an enemy ship is added to Board.PlusScore and shown as +N over the
		/// slot. Example: Armor 5 and a -60 hit on an enemy with 30 life left gives +30.
		/// </summary>
		public void AddLife(int a)
		{
			// A wreck or an empty slot stays at 0; only RandomizeType brings it back.
			if(Life <= 0)
			{
				return;
			}
			if(a < 0)
			{
				if(Shield)
				{
					return;
				}
				a += Ship.Armor;
				if(a > 0)
				{
					a = 0;
				}
			}
			
			int old = Life;
			Life += a;
			if(Life > Ship.Life)
			{
				Life = Ship.Life;
			}
			if(Life < 0)
			{
				Life = 0;
			}
			
			int damage = old - Life;
			if(Type == 1 && damage > 0)
			{
				Game.Instance.Board.PlusScore += damage;
				
				// Starts from where Board placed the slot's labels, then PlusScoreLabel.Move
				// lifts and fades it.
				Label l = Game.Instance.Board.PlusScoreLabels[No].ScoreLabel;
				l.Text = "+" + damage.ToString();
				l.Position = LifeLabel.Position;
				l.Color = Support.Color(255, 255, 128, 255);
				l.Visible = true;
			}
			
			// 撃沈
			if(Life == 0)
			{
				Game.Instance.Board.ParticleEffectsManager.AddParticlesBurst(24, Sprite.Position, Vector2.UnitY * 0.0f, GetTypeColor(), 12.0f, 3.0f);
				if(Game.SeFlag)
				{
					Support.SoundSystem.Instance.Play("bom35.wav");
				}
				SelectRing.Visible = false;
				Sprite.Color = Support.Color(80, 80, 80, 160);
			}
		}
		
		/// <summary>
		/// Shipyard: closes a quarter of the gap to goPos each frame.
		/// </summary>
		public void AutoMove()
		{
			Sprite.Position += (goPos - Sprite.Position) / 4;
		}
		
		/// <summary>
		/// Queues a fall of half a crystal. Each queued step waits ShuffleSteps steps, so a caller
		/// that raises ShuffleSteps after each call gets the steps one after another.
		/// </summary>
		public void QueueFallAction()
		{
			Sequence s = new Sequence();
			s.Add(new DelayTime { Duration = ShuffleSteps * 0.1f });
			s.Add(new MoveBy(new Vector2(0, -Board.CrystalSize * 0.5f), 0.1f));
			Sprite.RunAction(s);
		}
		
		/// <summary>
		/// The side's tint, as Stage.SetColor colours its label: blue for the player, red for the
		/// enemy.
		/// </summary>
		public Vector4 GetTypeColor()
		{
			if(Type == 0)
			{
				return Support.Color(200, 200, 255, 255);
			}
			return Support.Color(255, 200, 200, 255);
		}
	}
}
