/*
 * Runs the game's top level: it builds localized text and fonts, creates the title, battle, shop
 * and map scenes, loads saved progress and moves between scenes. TitleInitialize must run first,
 * because it fills msg, the font maps, TitleScene and ScoreLabel, which Initialize and the ticks
 * rely on. Initialize then builds the other three scenes, schedules one tick per scene, applies
 * saved data and shows the title. Scenes are never cleaned up, so all four ticks keep firing, and
 * each one returns early unless its scene is the Director's current one. The static Save and Load
 * store the Data object with BinaryFormatter.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace PuzzleGameDemo
{
/// <summary>
/// A scene that is not cleaned up when another scene replaces it, so its scheduled ticks and actions go on.
/// </summary>
public class NoCleanupScene : Sce.PlayStation.HighLevel.GameEngine2D.Scene
{
	/// <summary>
	/// Because this body is empty, the ticks scheduled in Initialize stay registered after a scene
	/// is replaced, so every tick method in Game must check that its scene is current.
	/// </summary>
	public override void Cleanup()
	{
	}
}

public class Game
{	
	/// <summary>
	/// Save writes the whole serialized Data object to this single path, and Load reads it back
	/// from the same path.
	/// </summary>
	private const string	SAVE_FILE	= "/Documents/data.dat";
	public const int		STAGE_COUNT	= 13;
	public const int		SHIP_COUNT	= 11;
	public Random			Random		= new Random();

	public const int		MAX_SHIP_COUNT	= 21;
	public const int		MAX_INFO_COUNT	= 10;
	
	/// <summary>
	/// TickTitle and the Go methods dereference this, so it must be assigned before they run.
	/// </summary>
	public static Game			Instance;
	
	// Scene
	public NoCleanupScene		TitleScene;
	public NoCleanupScene		GameScene;
	public NoCleanupScene		ShopScene;
	public NoCleanupScene		MapScene;

	// Board
	public Board				Board;
	public Shop					Shop;
	public Map					Map;

	public Sce.PlayStation.HighLevel.GameEngine2D.SpriteTile	Title;
	private float				xx;
	/// <summary>
	/// Three additive glow sprites on the title screen, animated by TickTitle.
	/// </summary>
	public SpriteTile[]			Light					= new SpriteTile[3];
	/// <summary>
	/// TickTitle copies IsTouch here before reading the new touch state, so the pair holds the
	/// previous and current frame.
	/// </summary>
	public bool					WasTouch				= false;
	public bool					IsTouch					= false;
	public static bool			MusicFlag				= true;
	public static bool			SeFlag					= true;

		
	public static FontMap		UIFontMap;
	public static FontMap		UIBigFontMap;
	/// <summary>
	/// While true, TickTitle stops updating buttons. The Go methods set it, and StartTitle is the
	/// only shown place that clears it.
	/// </summary>
	public static bool			StopFlag;
	
	/// <summary>
	/// Holds the save state. Load replaces it, Reset refills its ship and stage lists, and Save
	/// serializes it.
	/// </summary>
	public static Data			data;

	/// <summary>
	/// Holds 53 rows by 3 columns and is indexed as msg[row, Lang]. Column 0 is English, 1 is
	/// Japanese and 2 is French.
	/// </summary>
	public static string[,]		msg;
	public static int			Lang					= 0;

	public Sce.PlayStation.HighLevel.GameEngine2D.Label	ScoreLabel;

	/// <summary>
	/// These default values swap in TitleInitialize when the system layout puts Yes on the circle
	/// button.
	/// </summary>
	public static int			ButtonYes				= 96;
	public static int			ButtonNo				= 864;

public void TitleInitialize()
{
// Each row holds the same text in three languages. Code elsewhere refers to rows by number, such
// as 19 for the loading prefix or 15 for the start button, so new rows should go at the end.
msg = new string[53,3]{
{ "SHIPYARD",  "造船所",  "CHANTIER" },
{ "WAR FUND",  "軍資金",  "GUERRE DU FONDS" },
{ "SELL",  "売る",  "VENDRE" },
{ "CANCEL",  "戻る", "ANNULER" },
{ "NOT ENOUGH WAR FUND",  "軍資金が足りません！" , "PAS ASSEZ DE FONDS DE GUERRE"},
{ "ESCAPE",  "退却", "EVASION"  },
{ "RESUME",  "再開", "RESUME"  },
{ "PLEASE BUY THE FULL VERSION",  "フルバージョンを購入すると遊べます", "S'IL VOUS PLAIT ACHETER LA VERSION COMPLETE"  },
{ "PLEASE SET A SHIP",  "一隻は船が必要です", "S'IL VOUS PLAIT SET UN NAVIRE" },
{ "GO STORE",  "購入画面へ" , "GO MAGASIN" },
{ "SHIP IS FULL" + Environment.NewLine + "DRAG THE SHIP TO THE TRASH.THE SALE OF THE SHIP.",  "船が一杯です" + Environment.NewLine + "（ゴミ箱にドラッグして船を売却できます）" , "LE BATEAU EST PLEINE" + Environment.NewLine + "FAITES GLISSER LE BATEAU POUR LA VENTE TRASH.THE DU NAVIRE."},
{ "I CAN SWAP THE POSITION" + Environment.NewLine + " OF THE SHIP IN DRAG",  "ドラッグで船の位置を" + Environment.NewLine + "入れ替えできます" , "JE MODIFIER LA POSITION" + Environment.NewLine + " DU NAVIRE DANS DRAG"},
{ "DEVELOP",  "開発" , "DEVELOPPER" },
{ "SHIPBUILDING",  "建造", "CONSTRUCTION" },
{ "MAP",  "マップ", "MAP" },
{ "START",  "戦闘開始", "DEMARRAGE" },
{ "OK",  "了解", "OK" },
{ "BUILD",  "建造", "CONSTRUIRE" },
{ "PAUSE",  "一時停止", "PAUSE" },
{ "NOW LOADING:",  "起動処理中：" , "CHARGEMENT ENTREPRISE:" },
{ "GIVE UP",  "降伏", "GIVE UP" },
{ "DO YOU GIVE UP?(STATE OF THE SHIP WILL REMAIN)",  "降伏しますか？リセットされます（船の開発状態は残ります）", "RENONCEZ-VOUS? (ETAT DU NAVIRE RESTERA)" },
{ "GO TITLE",  "タイトルへ", "GO TITRE" },
{ "CONGRATULATIONS" + Environment.NewLine +  "I CONQUERED ALL STARS!" + Environment.NewLine + "REWARD 10000" , "おめでとうございます" + Environment.NewLine + "全ての星系を征服しました！" + Environment.NewLine + "クリアボーナス10000" , "FELICITATIONS" + Environment.NewLine +  "J'AI CONQUIS TOUS STARS!" + Environment.NewLine + "RECOMPENSE 10000" },
{ "FIGHTER OF ANTI-AIRCRAFT",  "標準的な対空戦闘機" , "COMBATTANT DE ANTIAERIEN"},
{ "KAMIKAZE FIGHTER",  "特攻可能な戦闘機" , "KAMIKAZE DE CHASSE"},
{ "LASER EQUIPPED BATTLESHIP",  "強力なレーザを搭載した戦艦" , "LASER EQUIPEE BATTLESHIP"},
{ "AEGIS SHIP",  "絶対防御可能な工作艦" , "AEGIS SHIP"},
{ "STRONG ARMOR BATTLESHIP",  "強靭な装甲の大型戦艦" , "FORTE ARMURE BATTLESHIP"},
{ "AIRCRAFT CARRIER",  "雷電を艦載した航空母艦" , "PORTE-AVIONS"},
{ "BATTLE SHIP BOMBER",  "対艦魚雷を装備した爆撃機" , "BATTLE SHIP BOMBARDIER"},
{ "KAMIKAZE FIGHTER",  "光子魚雷を装備した高性能な戦闘機" , "KAMIKAZE DE CHASSE"},
{ "PARALYZE WITH ECM",  "行動不能にするECMを搭載" , "PARALYSER PAR ECM"},
{ "LARGE AIRCRAFT CARRIER",  "強靭な大型航空母艦" , "PORTE-AVIONS LARGE"},
{ "BATTLESHIP THE STRONGEST",  "世界最強の戦艦" , "BATTLESHIP LE PLUS FORT"},
{ "HELLCAT",  "97式" , "SUPER ETENDARD"},
{ "CORSAIR",  "雷電" , "RAFALE"},
{ "IOWA",  "長門" , "DUPLEIX"},
{ "PHILADELPHIA",  "明石" , "LA GALISSONNIERE"},
{ "MISSISSIPPI",  "武蔵" , "DUQUESNE"},
{ "ENTERPRISE",  "赤城" , "STRASBOURG"},
{ "AVENGER",  "紫電" , "DASSAULT FALCON"},
{ "WILDCAT",  "零戦" , "CRUSADER"},
{ "DAUNTLESS",  "月光" , "BREGUET ATLANTIC"},
{ "INDEPENDENCE",  "蒼竜" , "BEARN"},
{ "MISSOURI",  "大和" , "BRETAGNE"},
{ "REVENUE",  "税収" , "RECETTES"},
{ "MILITARY GAINS",  "戦果" , "GAINS MILITAIRES"},
{ "NEW SHIP",  "建造完了" , "NOUVEAU BATEAU"},
{ "USS SABLEFISH",  "伊401" , "CROISEUR SOUS-MARIN SURCOUF"},
{ "AIRCRAFT MOUNTED SUBMARINE",  "攻撃機搭載潜水艦" , "AVIONS MONTE SOUS-MARIN" },
{ "MORE GAME",  "サイト" , "PLUS DE JEU" },
{ "","","" }
};
	
	// Lang stays 0 (English) unless the system language is ja-JP or fr-FR.
	Lang = 0;
 
	if (Sce.PlayStation.Core.Environment.SystemParameters.Language == "ja-JP")
		{
		Lang = 1;
	    // Japanese uses the system font, and the font map is built from an explicit character
	    // string, so only the characters listed here can be drawn.
	    Sce.PlayStation.Core.Imaging.Font f = new Sce.PlayStation.Core.Imaging.Font(Sce.PlayStation.Core.Imaging.FontAlias.System, 24, Sce.PlayStation.Core.Imaging.FontStyle.Regular );

	    // This seed covers digits, Latin capitals and a few symbols that may not appear in msg.
	    // The loop below then appends every msg entry, so each character used in the table gets
	    // into the atlas.
	    string s = ":+ -0123456789をで売りますか？" + "ABCDEFGHIJKLMNOPQRSTUVWXYZ" + "○×□" + Environment.NewLine;
	    
	    // msg配列から使われている文字を得る
        foreach (string elem in msg) {
        s = s + elem;
        }
		
        UIFontMap = new FontMap(f, s, 512);
 		}
 	else
 		{
 		// Languages other than Japanese load a bundled font at 24 point for the UI map and at 64
 		// point bold for the big map. This is the only branch that sets UIBigFontMap.
 		Sce.PlayStation.Core.Imaging.Font	f = new Sce.PlayStation.Core.Imaging.Font("/Application/assets/b.ttf", 24, Sce.PlayStation.Core.Imaging.FontStyle.Regular );
	    UIFontMap = new FontMap(f, 512);
	    f = new Sce.PlayStation.Core.Imaging.Font("/Application/assets/b.ttf", 64, Sce.PlayStation.Core.Imaging.FontStyle.Bold );
	    UIBigFontMap = new FontMap(f, 512);

 		}

	// French still takes the non-Japanese font branch above; this check only picks the text
	// column.
	if (Sce.PlayStation.Core.Environment.SystemParameters.Language == "fr-FR")
		{
	    Lang = 2;
   		}

   	if (Sce.PlayStation.Core.Environment.SystemParameters.YesNoLayout == Sce.PlayStation.Core.Environment.YesNoLayout.CIRCLE__YES )
   		{
   		ButtonYes = 864;
   		ButtonNo = 96;
   		}


   	// The title image and the loading label go on the title scene before any other scene exists,
   	// so the countdown in Initialize has something on screen.
   	TitleScene				= new NoCleanupScene();
	Title					= Support.TiledSpriteFromFile("/Application/assets/veggie_royale_title.png", 1, 1);
	TitleScene.AddChild(Title);
    
    ScoreLabel				= new Sce.PlayStation.HighLevel.GameEngine2D.Label();
    ScoreLabel.Text			= "0";
    ScoreLabel.FontMap		= UIFontMap;
    ScoreLabel.Position		= new Sce.PlayStation.Core.Vector2(600,64);
    ScoreLabel.Color		= Support.Color(0xD8,0xD8,0xD8,255);
    ScoreLabel.HeightScale	= 1.0f;
    // This is the first step of the loading countdown. Initialize goes on to show 3, 2 and 1, then
    // clears the label.
    ScoreLabel.Text			= msg[19,Lang]+ "4";
    TitleScene.AddChild(ScoreLabel );


	// 文字一回送る
	Sce.PlayStation.HighLevel.GameEngine2D.Director.Instance.RunWithScene(new Sce.PlayStation.HighLevel.GameEngine2D.Scene(), true);
	// The Director starts on a throwaway scene and gets one update before ReplaceScene, so that a
	// running scene exists to be replaced.
	Sce.PlayStation.HighLevel.GameEngine2D.Director.Instance.Update();

	Sce.PlayStation.HighLevel.GameEngine2D.Director.Instance.ReplaceScene(TitleScene);
 
}


public void Dsp()
{
// Frees the title image. StartMap calls this, and StartTitle reloads the image before showing the
// title again.
Support.SpriteUnload("/Application/assets/veggie_royale_title.png");

}

public void Initialize()
{
	GameScene			= new NoCleanupScene();
   	// Each of the three scenes is built in turn, with a label update and AppMain.RenderSub after
   	// each step, so the countdown moves forward between the slow constructions.
   	Board				= new Board(4, 3);
	GameScene.AddChild(Board);
	
    ScoreLabel.Text			= msg[19,Lang] + "3";
	AppMain.RenderSub();

   	ShopScene			= new NoCleanupScene();
	Shop				= new Shop(2, 3);
	ShopScene.AddChild(Shop);

    ScoreLabel.Text			= msg[19,Lang] + "2";
	AppMain.RenderSub();

   	MapScene			= new NoCleanupScene();
	Map					= new Map(4, 3);
	MapScene.AddChild(Map);

    ScoreLabel.Text			= msg[19,Lang] + "1";
	AppMain.RenderSub();

	for(int i = 0;i<Light.Length;i++) 
		{
		// Each sprite uses a 1-by-3 tile sheet. TickTitle picks row i for sprite i, and the color
		// starts fully transparent until the first tick sets its brightness.
		Light[i]			= Support.TiledSpriteFromFile("/Application/assets/light.png", 1, 3);
		Light[i].BlendMode	= Sce.PlayStation.HighLevel.GameEngine2D.Base.BlendMode.Additive;
		Light[i].Scale			= new Sce.PlayStation.Core.Vector2(5,2);
		Light[i].Color		= Support.Color(0,0,0,0);
		TitleScene.AddChild(Light[i]);
		}

	// Each tick runs every frame, because the interval is 0. The scenes are never cleaned up, so
	// these schedules last for the life of the game.
	Sce.PlayStation.HighLevel.GameEngine2D.Scheduler.Instance.Schedule(TitleScene, this.TickTitle, 0.0f, false, 0);
	Sce.PlayStation.HighLevel.GameEngine2D.Scheduler.Instance.Schedule(GameScene, this.TickGame, 0.0f, false, 0);
	Sce.PlayStation.HighLevel.GameEngine2D.Scheduler.Instance.Schedule(ShopScene, this.TickShop, 0.0f, false, 0);
	
	
	Sce.PlayStation.HighLevel.GameEngine2D.Scheduler.Instance.Schedule(MapScene, this.TickMap, 0.0f, false, 0);
	
	// Load always leaves a usable data object. An exception here, for example when saved lists are
	// shorter than STAGE_COUNT or SHIP_COUNT, is swallowed; entries already copied keep their
	// saved values and the rest keep their defaults.
	try {
		Load();

		Shop.MyShipList	= data.MyShipList;

		List<Stage>			MyStageList	= data.MyStageList;
		for(int i=0;i<STAGE_COUNT;i++)
			{
			Map.Stages[i].Seisan = MyStageList[i].Seisan;
			// The score difference is reset to zero on load instead of being restored.
			Map.Stages[i].ScoreSabun = 0;
			Map.Stages[i].Type = MyStageList[i].Type;
			Map.Stages[i].SetColor();
			}

		for(int i=0;i<SHIP_COUNT;i++)
			{
			Board.Ship[i].Lock	= data.Lock[i] ;
			}
		}
	catch (System.Exception e)
		{

		}
	// Clears the loading countdown before the title transition starts.
	ScoreLabel.Text		= "";
	
	StartTitle();
}



public void		TickTitle(float dt)
{

	if (Sce.PlayStation.HighLevel.GameEngine2D.Director.Instance.CurrentScene != TitleScene)
		return;

	if (MusicFlag)
		Support.MusicSystem.Instance.PlayNoClobber("title.mp3");

	// Brightness follows a sine wave with a period of 600 units of xx. When xx is 0, a is 128; at
	// 150 it is about 255; at 450 it is about 0.
	byte a=(byte)(Sce.PlayStation.Core.FMath.Sin(xx/600.0f*3.14f*2.0f)*128.0f +128);
	
	for(int i =0;i<Light.Length;i++)
		{
		Light[i].TileIndex2D=new Sce.PlayStation.HighLevel.GameEngine2D.Base.Vector2i(0,i);
		// X sweeps from (xx%600−300)·6·(i+1), so sprite 0 starts at −1800 and sprite 1 at −3600.
		// Each sprite moves faster by its index. Y puts the sprites at 156, 28 and −100.
		Light[i].Position=new Sce.PlayStation.Core.Vector2((xx%600-300)*6*(i+1),(1-i)*128+28);
		Light[i].Color =Support.Color(a,a,a,255);
		}
		
	// xx grows by a fixed 2 per tick, independent of dt, so the animation speed depends on the
	// frame rate.
	xx+=2;


	var	Touch00 = Input2.Touch00;	
	
	Sce.PlayStation.Core.Input.GamePadData	Gamepad = Sce.PlayStation.Core.Input.GamePad.GetData(0);
	WasTouch				= IsTouch;
	IsTouch					= Touch00.Down;
	Sce.PlayStation.Core.Vector2 pos	= Touch00.Pos;
	// The touch position is mapped through GameScene's camera, not TitleScene's.
	Sce.PlayStation.Core.Vector2 world	= Game.Instance.GameScene.Camera.NormalizedToWorld(pos); 
	bool		raw					= Touch00.Down;

	if (!StopFlag)
		{
		Support.UpdateButton((int)world.X,(int)world.Y,IsTouch, Gamepad);
		}

}

public void StartTitle()
{
Support.SpriteReload("/Application/assets/veggie_royale_title.png");

		// The fade-in uses a cubic ease-out over 2 seconds, slower than the 1-second quadratic
		// fades used for the other scenes.
		Sce.PlayStation.HighLevel.GameEngine2D.Director.Instance.ReplaceScene(new Sce.PlayStation.HighLevel.GameEngine2D.TransitionDirectionalFade(TitleScene)
		    {
		        Duration = 2.0f,
		        Tween = new DTween((float x) => {
		            return Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.PowEaseOut(x, 3);
		        })
		    });

	// Earlier buttons are cleared before these three are added, so a title shown again does not
	// stack duplicate buttons.
	Support.ClearButton(TitleScene);
	Support.AddButton(TitleScene,	640,176,64,64,new delegateButton(buttonMap)	,0,0,0,UIFontMap,msg[15,Lang]);	// 戦闘開始
	Support.AddButton(TitleScene,	736,144,64,64,new delegateButton(buttonPhe)	,0,0,0,UIFontMap,msg[ 9,Lang]);	// 購入画面へ
	Support.AddButton(TitleScene,	832,112,64,64,new delegateButton(buttonMoreGame)			,0,0,0,UIFontMap,msg[51,Lang]);	// WEBサイトへ

	// Clearing this lets TickTitle handle button input again after a Go method has set it.
	StopFlag=false;
}

public void buttonMoreGame(int dt)
{
	// Asks the system shell to open a web page in the browser.
	var os=Sce.PlayStation.Core.Environment.Shell.Action.BrowserAction("http://www.games.example/psp.html");
	Sce.PlayStation.Core.Environment.Shell.Execute( ref os );
}

public void buttonMap(int dt)
{
		StartMap();
}

public void buttonPhe(int dt)
{
	// Sets two flags on AppMain and does not change the scene itself.
	AppMain.pheMode					= true;

	AppMain.app.view 	= true;

}

public void StartGame()
{
	// シーン切り替え。下が徐々に上に表示されていく
	Sce.PlayStation.HighLevel.GameEngine2D.Director.Instance.ReplaceScene(new Sce.PlayStation.HighLevel.GameEngine2D.TransitionDirectionalFade(GameScene)
	    {
	        Duration = 1.0f,
	        Tween = new DTween((float x) => {
	            return Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.PowEaseOut(x, 2);
	        })
	    });

	// bord初期化
	Board.Refresh(0);

	if (SeFlag)
		Support.SoundSystem.Instance.Play("space2_006.wav");

}



public void StartShop()
{
	// シーン切り替え。下が徐々に上に表示されていく
	Sce.PlayStation.HighLevel.GameEngine2D.Director.Instance.ReplaceScene(new Sce.PlayStation.HighLevel.GameEngine2D.TransitionDirectionalFade(ShopScene)
	    {
	        Duration = 1.0f,
	        Tween = new DTween((float x) => {
	            return Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.PowEaseOut(x, 2);
	        })
	    });

	// 初期化
	Shop.Refresh(0);

	if (SeFlag)
		Support.SoundSystem.Instance.Play("space2_006.wav");
}


public void StartMap()
{
	// シーン切り替え。下が徐々に上に表示されていく
	Sce.PlayStation.HighLevel.GameEngine2D.Director.Instance.ReplaceScene(new Sce.PlayStation.HighLevel.GameEngine2D.TransitionDirectionalFade(MapScene)
	    {
	        Duration = 1.0f,
	        Tween = new DTween((float x) => {
	            return Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.PowEaseOut(x, 2);
	        })
	    });

	// Entering the map releases the board's and the title's resources, and StartTitle reloads the
	// title image.
	Board.Dsp();
	Dsp();
	
	// mapシーン初期化
Map.Refresh(0);

	if (SeFlag)
		Support.SoundSystem.Instance.Play("space2_006.wav");
}





public void		TickGame(float dt)
{
	if (Sce.PlayStation.HighLevel.GameEngine2D.Director.Instance.CurrentScene != GameScene)
		return;

	if (MusicFlag)
	Support.MusicSystem.Instance.PlayNoClobber("the_awaking.mp3");

	// Forwards the frame time only while the battle scene is current.
	Board.Tick(dt);
}

public void		TickShop(float dt)
{
	if (Sce.PlayStation.HighLevel.GameEngine2D.Director.Instance.CurrentScene != ShopScene)
		return;

	if (MusicFlag)
	Support.MusicSystem.Instance.PlayNoClobber("music_ingame.mp3");
	Shop.Tick(dt);

}

public void		TickMap(float dt)
{
	if (Sce.PlayStation.HighLevel.GameEngine2D.Director.Instance.CurrentScene != MapScene)
		return;

	if (MusicFlag)
	Support.MusicSystem.Instance.PlayNoClobber("music_ingame.mp3");
	Map.Tick(dt);

}


public void GoBoard(Sce.PlayStation.HighLevel.GameEngine2D.Node node)
{
	// Input stops at once, but the scene change waits 0.2 seconds. The buttons on node are cleared
	// just before the next scene starts.
	StopFlag		= true;
	var seq = new Sce.PlayStation.HighLevel.GameEngine2D.Sequence();
	seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.DelayTime { Duration = 0.2f });
	seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.CallFunc(()=>{
    	Support.ClearButton(node);
	}
	));
	seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.CallFunc(()=>{
		Game.Instance.StartGame();
	}
	));
    node.RunAction(seq);
}

public void GoShop(Sce.PlayStation.HighLevel.GameEngine2D.Node node)
{
	StopFlag							= true;
	Sce.PlayStation.HighLevel.GameEngine2D.Sequence seq = new Sce.PlayStation.HighLevel.GameEngine2D.Sequence();
	seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.DelayTime { Duration = 0.2f });
	seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.CallFunc(()=>{Support.ClearButton(node);}));
	seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.CallFunc(()=>{Game.Instance.StartShop();}));
    node.RunAction(seq);
}


public void GoMap(Sce.PlayStation.HighLevel.GameEngine2D.Node node)
{
	StopFlag							= true;
	Sce.PlayStation.HighLevel.GameEngine2D.Sequence seq = new Sce.PlayStation.HighLevel.GameEngine2D.Sequence();
	seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.DelayTime { Duration = 0.2f });
	seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.CallFunc(()=>{Support.ClearButton(node);}));
	seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.CallFunc(()=>{Game.Instance.StartMap();}));
    node.RunAction(seq);
}

public void GoTitle(Sce.PlayStation.HighLevel.GameEngine2D.Node node)
{
	StopFlag							= true;
	Sce.PlayStation.HighLevel.GameEngine2D.Sequence seq = new Sce.PlayStation.HighLevel.GameEngine2D.Sequence();
	seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.DelayTime { Duration = 0.2f });
	seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.CallFunc(()=>{Support.ClearButton(node);}));
	seq.Add(new Sce.PlayStation.HighLevel.GameEngine2D.CallFunc(()=>{Game.Instance.StartTitle();}));


    node.RunAction(seq);
}

public static void WriteBinaryData(object ClassData, out byte[] ByteArray)
{
	System.Runtime.Serialization.Formatters.Binary.BinaryFormatter			Bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
	System.IO.MemoryStream MemoryStream = new System.IO.MemoryStream();
	// Serializes the whole object graph into memory, and the resulting bytes are returned through
	// ByteArray.
	Bf.Serialize(MemoryStream, ClassData);
	ByteArray	= MemoryStream.ToArray();
	
	MemoryStream.Close();
}

public static void ReadBinaryData(byte[] ByteArray, out object ClassData)
{
	System.Runtime.Serialization.Formatters.Binary.BinaryFormatter			Bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
	System.IO.MemoryStream MemoryStream = new System.IO.MemoryStream(ByteArray);
	// The result is cast to Data, so bytes holding any other type throw here; Load catches that.
	ClassData= (Data)Bf.Deserialize(MemoryStream);
	
	MemoryStream.Close();
}


public static void Reset()
{
// Rebuilds the shop's ship list and the map's stages, then points data at them, so that Load
// starts from defaults.
Shop.Reset();
data.MyShipList = Shop.MyShipList;

Map.Reset();
data.MyStageList = Map.Stages;
}

public static void Save()
{
// FileMode.Create truncates an existing save, so a failure partway through can leave a short or
// empty file, which Load then treats as having no save.
using (System.IO.FileStream		s = System.IO.File.Open(SAVE_FILE, System.IO.FileMode.Create) )
	{
	byte[] writeBytes;
	WriteBinaryData(data, out writeBytes);

	s.SetLength( writeBytes.Length);
	s.Write( writeBytes, 0, writeBytes.Length );
	s.Close();
	}

}

public static void Load()
{
// Starts from default values with a score of 1000. If the save file is missing, empty or
// unreadable, these defaults remain in data.
data = new Data();
data.score=1000;
Reset();
data.ShipList = Board.Ship;

if ( System.IO.File.Exists(SAVE_FILE) ) {
	using (System.IO.FileStream		s = System.IO.File.Open(SAVE_FILE, System.IO.FileMode.Open) )
		{
		if ( s != null)
			{
			long l = s.Length;
			if (l > 0)
				{			
				byte[]		readBytes = new byte[l];
				// The read assumes the file is smaller than 2 GB, since the length is cast to int.
				s.Read(readBytes, 0, (int)l);
	
				object		t = null;
				try {
							ReadBinaryData(readBytes, out t);
					}

				catch (System.Exception e)
					{

					}
				try {
				// data is replaced only when deserialization succeeded; otherwise the defaults
				// built above remain.
				if (t != null)
					data = (Data)t;
					}
								catch (System.Exception e)
					{

					}
				}
			s.Close();
			}
		}
	}
}

}

}
