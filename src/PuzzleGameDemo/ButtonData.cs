using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core.Input;

namespace PuzzleGameDemo {
	/// <summary>
	/// A button's callback; it gets the button's index.
	/// </summary>
	public delegate void delegateButton(int index);

	public enum ButtonType {
		NORMAL,
	}

	/// <summary>
	/// Holds one on-screen button: its sprite, position, size, labels, pad binding and state flags.
	/// </summary>
	public class ButtonData {
		public SpriteTile SpriteButton;		// 画像
		public int index=0;				// ボタンのID
		public float x,y;				// ボタン位置
		public float width,height;		// ボタンのサイズ
		public int tx,ty;				// 擬似ボタン画像ナンバー
		public string key;				// ボタンのラベル名
		public bool push;				// ボタンを押状態にする
		private bool enable;			// 動作禁止
		public ButtonType type=ButtonType.NORMAL;	// ボタンの種類
		public bool visible=false;		// ボタンの表示
		public int status=0;			// 汎用フラグ
		public float power=0;			// 汎用変数
		public Vector2 startPos;		// 補充位置用
		public Vector2 endPos;			// 移動終了位置
		public int group=0;				// ラジオボタンのグループ
		/// <summary>
		/// Callback run when the button is activated.
		/// </summary>
		public delegateButton button;			// テーブルを持っている。
		public Label NameLabel;			// 名称
		public Label ButtonLabel;		// 英字とか文字を書く！
		public SpriteTile SelectRing;		// リング状の画像
		/// <summary>
		/// Gamepad button that triggers this entry as well as touch.
		/// </summary>
		public GamePadButtons padButton;
		/// <summary>
		/// The setter only stores the value; changing it has no immediate visual effect.
		/// </summary>
		public bool Enable {	
			get{return enable;}
			set{
				enable = value;
			}
		}
	}
}
