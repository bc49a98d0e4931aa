/*
 * Runs the program's endless frame loop and switches each frame between two exclusive modes using
 * the static pheMode flag. When it is false, the GameEngine2D Director updates and draws the game
 * scenes. When it is true, the UI system takes touch and gamepad input and does the drawing. Setup
 * creates the graphics context and UI scene first, because the Director is initialized on that
 * same context.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
//CG2D
using Sce.PlayStation.HighLevel;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
//UI
using Sce.PlayStation.HighLevel.UI;

namespace PuzzleGameDemo
{
    public class AppMain
    {
        public static Camera2D title_camera;
		public static Camera2D game_camera;
		public static Camera2D shop_camera;
		public static Camera2D map_camera;
		private static GraphicsContext graphics;
		
		public static Sample.MyApp app;

		//Updateループのフラグ
		public static Boolean pheMode = false;
		private static Boolean oldPheMode = false;
		public static void Main (string[] args)
		{
			InitializeG();	//PhEの初期化
			InitializeTitle();	//CG2Dの初期化

			// One event check, one Director update and two rendered frames put the title scene on
			// screen before Initialize builds the game, shop and map scenes.
			SystemEvents.CheckEvents ();
			Director.Instance.Update();
			RenderSub();
			RenderSub();
			
			Initialize();
			
			// The loop has no exit; each pass polls system events, then updates, then renders.
			while (true){
				SystemEvents.CheckEvents ();
				
				Update ();
				//CG2D側で定義されたRender（すなわち，Director.Render）はRender内で呼ばれる
				Render (); 
				
				
			}
		}
		public static void InitializeG()
		{
			//graphics の中に今回の画面描画が背負わすメモリの断片があって，それを渡して専有してもらう
			graphics=new GraphicsContext();
			UISystem.Initialize(graphics);
			app=new Sample.MyApp();
			UISystem.SetScene(app, null);
		}
		public static void InitializeTitle()
		{
			
			Director.Initialize( 500, 400, graphics);  // 解像度はデフォルトの960x544が良い
			
			
			Game.Instance = new Game();
			Game.Instance.TitleInitialize();
			Vector2 screenSize = new Vector2(960, 544);
			title_camera = Game.Instance.TitleScene.Camera as Camera2D;
			// A view height of 544 centred at (480, 272) maps one world unit to one pixel, with
			// the origin at the bottom-left of the 960x544 screen.
			title_camera.SetViewFromHeightAndCenter(screenSize.Y, screenSize / 2.0f);
		}
		public static void Initialize()
		{
			Game.Instance.Initialize();
			Vector2 screenSize = new Vector2(960, 544);
			game_camera = Game.Instance.GameScene.Camera as Camera2D;
			game_camera.SetViewFromHeightAndCenter(screenSize.Y, screenSize / 2.0f);
			shop_camera = Game.Instance.ShopScene.Camera as Camera2D;
			shop_camera.SetViewFromHeightAndCenter(screenSize.Y, screenSize / 2.0f);
			map_camera = Game.Instance.MapScene.Camera as Camera2D;
			map_camera.SetViewFromHeightAndCenter(screenSize.Y, screenSize / 2.0f);
			
		}
		
		//全体ループなので，描画ルーチンは呼び出してはいけない．
		public static void Update ()
		{
			// Returning here means touch and gamepad input never reach the UI while in game mode.
			if(!pheMode){  //pheModeがfalseなら
				Director.Instance.Update(); //ゲームモードで更新
				return; //帰る
			}
		
		//タッチパネルを取得
		List<TouchData> data = Touch.GetData (0);
		UISystem.Update (data);
		

			// The button checks below test a fresh press, so holding Enter or Back calls no handler
			// again.
			GamePadData gamePadData = GamePad.GetData(0);
			//決定ボタンが押されていたら
			if ((gamePadData.ButtonsDown & GamePadButtons.Enter) != 0)
			{
				if (app != null && app.view == true){
					app.OnStart(null,null);
				}
			}
		
		// This checks the same Enter press again, so starting the app and buying in the store can
		// both happen in one frame.
		if((gamePadData.ButtonsDown & GamePadButtons.Enter) != 0)
		{
			// A purchase is made only when the buy button is enabled and no dialog is in progress.
			if (app != null && app.store!=null && app.store.view == true && app.store.Button_1.Enabled == true && app.store.dialogIsBusy == false)
			{
				app.store.OnPurchase(null,null);
			}
		}
		
		// Back closes the message if one is open, else the store.
		if((gamePadData.ButtonsDown & GamePadButtons.Back) != 0)
		{
			if (app != null && app.store!=null && app.store.msg != null && app.store.msg.view == true)
			{
				app.store.msg.OnClose(null,null);
				// Returning here stops the same Back press from also closing the store.
				return;
			}
		}
		
		
		if((gamePadData.ButtonsDown & GamePadButtons.Back) != 0)
		{
			if (app != null && app.store!=null&& app.store.view == true )
			{
				app.store.OnClose(null,null);
			
			}
		}
		

	}
		public static void RenderSub(){
			//仮想のプレイヤー画面が作られているのだと？
			Director.Instance.Render();//VSyncが起こるのだと．

			// PostSwap must follow SwapBuffers to finish the Director's frame.
			Director.Instance.GL.Context.SwapBuffers(); // VRAMの情報を転送しているっぽい．
			//仮想のプレイヤー画面を表示するためには，当然ながら実際に届けなきゃだめだもんね・・・？
			Director.Instance.PostSwap();
		}
		public static void Render ()
		{	
			oldPheMode = pheMode;
			if(!pheMode){
				RenderSub();
			}
			else{
				// A light blue background is cleared behind the UI every frame.
				graphics.SetClearColor(0.3f,0.5f,1f,0.0f);
				graphics.Clear();
				UISystem.Render();
				graphics.SwapBuffers();
				
			}

		
		}
	}
}
