using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
	/// <summary>
	/// The +N that rises over a board slot when its enemy ship takes damage. Board adds
	/// ScoreLabel to itself and places it; Crystal.AddLife fills it in and shows it.
	/// </summary>
	public class PlusScoreLabel
	{
		public Label		ScoreLabel;
		
		
		public PlusScoreLabel()
		{
			ScoreLabel = new Label();
			ScoreLabel.Text = "";
			ScoreLabel.HeightScale = 1.0f;
			ScoreLabel.Visible = false;
		}
		
		public void SetFont(FontMap fm)
		{
			ScoreLabel.FontMap = fm;
		}
		
		public void Clear()
		{
			ScoreLabel.Visible = false;
		}
		
		/// <summary>
		/// One battle frame: a shown label rises 1 pixel and loses 1/60 of full alpha, so it
		/// is hidden a second after a full-alpha start.
		/// </summary>
		public void Move()
		{
			if(ScoreLabel.Visible)
			{
				ScoreLabel.Position += new Vector2(0, 1);
				ScoreLabel.Color -= new Vector4(0, 0, 0, 1.0f / 60);
				if(ScoreLabel.Color.W <= 0)
				{
					ScoreLabel.Visible = false;
				}
			}
		}
	}
}
