using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
	/// <summary>
	/// The end-of-battle banners. Board adds this node to itself, and the banners are its
	/// children, centred on the screen.
	/// </summary>
	public class King : Node
	{
		public SpriteTile	SpriteVictory;
		public SpriteTile	SpriteDefeat;
		public SpriteTile	SpriteGameOver;
		
		
		public King()
		{
			SpriteVictory = Support.TiledSpriteFromFile("/Application/assets/victory.png", 1, 1);
			SpriteVictory.CenterSprite();
			SpriteVictory.Position = new Vector2(480, 272);
			
			SpriteDefeat = Support.TiledSpriteFromFile("/Application/assets/defeat.png", 1, 1);
			SpriteDefeat.CenterSprite();
			SpriteDefeat.Position = new Vector2(480, 272);
			
			SpriteGameOver = Support.TiledSpriteFromFile("/Application/assets/gameover.png", 1, 1);
			SpriteGameOver.CenterSprite();
			SpriteGameOver.Position = new Vector2(480, 272);
			
			AddChild(SpriteVictory);
			AddChild(SpriteDefeat);
			AddChild(SpriteGameOver);
			
			ShowSprite(null);
		}
		
		/// <summary>
		/// Shows only the given banner; null hides them all.
		/// </summary>
		public void ShowSprite(SpriteTile sprite)
		{
			SpriteVictory.Visible = (sprite == SpriteVictory);
			SpriteDefeat.Visible = (sprite == SpriteDefeat);
			SpriteGameOver.Visible = (sprite == SpriteGameOver);
		}
		
		/// <summary>
		/// Shows the banner, shrinking in from twice its size over 0.3 seconds.
		/// </summary>
		public void DoMessage(SpriteTile sprite)
		{
			ShowSprite(sprite);
			sprite.Scale = new Vector2(2.0f, 2.0f);
			sprite.RunAction(new ScaleTo(new Vector2(1.0f, 1.0f), 0.3f));
		}
	}
}
