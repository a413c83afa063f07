/*
 * Runs one stage of a grid puzzle in which the player walks and kicks coloured blocks. Initialize
 * unpacks the stage data, pads the level with a ring of walls, and loads textures and sounds
 * chosen by the stage's motif. Each frame, OnMove dispatches on gameState. In the normal state,
 * live keys or replayed moveString characters feed movePlayer, then moveBlock advances every
 * tile's counter and resolves slides, falls and fades, then the clear condition is tested. OnDraw
 * recomputes the scroll from the player's pixel position and draws the ground, raised tiles and
 * player, effects, frame, side panel and overlays, in that order. mapData, player, the per-frame
 * counters, the undo stack and the start snapshot are shared by all of these, so Initialize must
 * succeed before OnMove or OnDraw runs.
 */
using System.Windows.Forms;
using System.Drawing;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Security.Cryptography;

using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectSound;
using scn_tst;
using scn_tst.scene;

using MyUtil;

namespace TelroRel {
	// ゲームシーンの処理に関するクラスです。
	internal class MainScene : SceneBase, IDisposable {
		// 各定数宣言

		// ブロック移動加算カウンタ
		private const int DashIncCount   = 4;
		/// <summary>
		/// These are added each frame to player.Count, every tile Count and each kick-effect Count,
		/// so dashing speeds up every animation at once. Counting up from 0, a walking step gains 1
		/// + 2 = 3 per frame and reaches 16 on the sixth frame, while a dashing step gains 4 and
		/// reaches 16 on the fourth.
		/// </summary>
		private const int NormalIncCount = 1;

		// 必要最小限のブロック数
		private const int MinBlockNumX = 14;
		/// <summary>
		/// The map is padded to at least this many tiles per axis. 14 × 32 = 448 pixels, which is
		/// the viewport size that the scroll clamps subtract (sizeX * 32 - 448), so a padded map
		/// never leaves a negative scroll range.
		/// </summary>
		private const int MinBlockNumY = 14;

		// スクロール時移動量
		private const int ScrollAmount = 8;

		// UNDO保持数
		private const int UndoNum = 10;

		// 利用キー
		private const Key ScrollKey = Key.C;
		/// <summary>
		/// Action keys are compared with IsPush, the hold keys (dash and the arrows) with IsPress;
		/// EditKey only acts when stageLevel is -1.
		/// </summary>
		private const Key DashKey   = Key.Space;
		private const Key MenuKey   = Key.X;
		private const Key HelpKey   = Key.H;
		private const Key DecideKey = Key.Return;
		private const Key UndoKey   = Key.B;
		private const Key EditKey   = Key.F2;

		private const Key RightKey = Key.RightArrow;
		private const Key LeftKey  = Key.LeftArrow;
		private const Key UpKey    = Key.UpArrow;
		private const Key DownKey  = Key.DownArrow;

		/// <summary>
		/// These folder prefixes are relative to the working directory and are prepended to every
		/// asset name.
		/// </summary>
		private const string SoundPath = @"sound/";
		private const string ImagePath = @"image/";
		private const string DataPath = @"dat/";
		private const string ReplayPath = @"replay/";

		// デバイス
		private MyUtil.DGDevice dgDevice;

		// テクスチャ
		private MyUtil.DGTexture objectTexture;
		private MyUtil.DGTexture charaTexture;
		private MyUtil.DGTexture charaTexture2;
		private MyUtil.DGTexture[] kickTexture;
		private MyUtil.DGTexture blockEffectTexture;
		private MyUtil.DGTexture rightBackGround;
		private MyUtil.DGTexture rightObject;
		private MyUtil.DGTexture frameTexture;
		private MyUtil.DGTexture helpTexture;

		// フォント
		private MyUtil.DGFont font;

		// サウンド関連
		private Microsoft.DirectX.DirectSound.Device soundDevice;
		/// <summary>
		/// Indexed by (int)SE. StopSound skips null slots, so it also works when initSound failed
		/// partway through.
		/// </summary>
		private Microsoft.DirectX.DirectSound.SecondaryBuffer[] soundBuffer = new Microsoft.DirectX.DirectSound.SecondaryBuffer[(int)SE.SENum];

		// 入力機構
		private MyUtil.InputDevice inputDevice;

		// ゲーム状態
		private GameState gameState;

		// ゲーム内部使用カウンタ
		private int gameCount;

		// 変数関連
		private int stageLevel;	// ステージ難易度
		private int stageNum;	// ステージ番号
		private Player player;	// 自キャラ
		private bool inDash;	// ダッシュ中か
		/// <summary>
		/// Full map size in tiles, wall padding included; all of the loops over mapData use these
		/// bounds.
		/// </summary>
		private int sizeX;
		private int sizeY;
		/// <summary>
		/// These are map pixel coordinates (tile × 32 plus the in-step offset), not screen
		/// coordinates; subtracting scrollX or scrollY gives the screen position.
		/// </summary>
		private int drawPlayerX;	// 自キャラの表示X座標
		private int drawPlayerY;	// 自キャラの表示Y座標
		/// <summary>
		/// This is the pixel offset of the view inside the map, kept between 0 and size × 32 - 448
		/// by calcDrawPoint and onMove_StateScroll.
		/// </summary>
		private int scrollX;		// スクロール量X
		private int scrollY;		// スクロール量Y
		/// <summary>
		/// Saved when scroll mode starts and written back when it ends, so free scrolling does not
		/// move the play view.
		/// </summary>
		private int scrollXBackup;	// スクロール量Xのバックアップ
		private int scrollYBackup;	// スクロール量Yのバックアップ
		/// <summary>
		/// Ranges from 0 to 2 and indexes the three entries drawn by drawMenu.
		/// </summary>
		private int menuSelect;		// メニュー選択状態
		/// <summary>
		/// Indexed [y, x]. The outer ring is always a wall, which is what lets neighbour lookups at
		/// ±1 and ±2 skip bounds checks.
		/// </summary>
		private MapTip[,] mapData;	// マップデータ
		/// <summary>
		/// Cleared when the kicked block is launched and set again when the kick ends, on undo and
		/// on restart, so each kick launches exactly one block.
		/// </summary>
		private bool beforeKick = true;	// キック演出中に判定処理が行われたか

		/// <summary>
		/// Holds UndoData snapshots with the newest on top. SetUndo trims it to UndoNum entries and
		/// reStart empties it.
		/// </summary>
		private Stack undoStack;	// アンドゥ情報
		/// <summary>
		/// Taken after motif post-processing, so a restart restores the rewritten tile types rather
		/// than the raw file characters.
		/// </summary>
		private StartData startData;// ゲーム開始時の状態保持
		private ClearCondition clearCondition;	// ステージクリア条件
		private MapTipType clearConditionBlockType;// ステージクリア条件で使うブロックの種類。ClearConditionがClearConditionBlockのときのみ設定

		/// <summary>
		/// Parsed from the fourth header field. It selects the textures, the BGM, the fanfare, the
		/// tile post-processing and the idle animation speed.
		/// </summary>
		private Motif motif;	// ステージモチーフ

		// サウンドID
		private int bgmID;
		/// <summary>
		/// These are handles returned by Vox.Load. They are released in StopSound.
		/// </summary>
		private int fanfareID;

		// 音量
		private int bgmVolume;		// BGM音量
		/// <summary>
		/// Both are copied from MainForm and polled every frame by checkVolume. setVolume maps
		/// level 5 to full volume and SE level 0 to silence.
		/// </summary>
		private int seVolume;		// SE音量

		// リプレイ用データ
		private string stageFilename;
		/// <summary>
		/// getInput appends one character per frame in which the player is idle and no control key
		/// was pressed: R/L/D/U/N for walking and r/l/d/u/n for dashing. moveStringCount is the
		/// read cursor used during replay.
		/// </summary>
		private string moveString;
		private int moveStringCount;
		private bool inReplay;

		// 以下プロパティ関連

		public MyUtil.DGDevice GraphicsDevice{
			// These setters only store the device; Initialize overwrites all three with the
			// devices from the SceneContext anyway.
			set{
				dgDevice = value;
			}
		}

		public Microsoft.DirectX.DirectSound.Device SoundDevice{
			set{
				soundDevice = value;
			}
		}

		public MyUtil.InputDevice InputDevice{
			set{
				inputDevice = value;
			}
		}

		// 以下メソッド

		// コンストラクタ
		public MainScene(){
		}

		// デストラクタ
		public void Dispose(){
			
			// サウンドを停止
			StopSound();

			// 各テクスチャを解放
			objectTexture.Dispose();
			charaTexture.Dispose();
			charaTexture2.Dispose();
			blockEffectTexture.Dispose();
			rightBackGround.Dispose();
			charaTexture.Dispose();
			// Every texture field is dereferenced without a null check, so Dispose relies on
			// initTexture having completed.
			for(int i = 0; i < kickTexture.Length; i++){
				kickTexture[i].Dispose();
			}
			rightBackGround.Dispose();
			rightObject.Dispose();
			frameTexture.Dispose();
			helpTexture.Dispose();
			
			// フォントを解放
			font.Dispose();
		}

		// PreInitialize
		// SceneContextからデバイスを取り出して、初期化処理を行う
		// 各テクスチャの読み込み処理など
		
		public override void Initialize(object context) {
			// Any exception from decryption, stage parsing, texture loading or sound loading lands
			// in the catch block, which reports it and terminates the scene controller instead of
			// letting the scene run half-built.
			try {
                // This writes naru.dat, which loadStageData unpacks. The file is deleted at the
                // end of the try block, so it only exists while the scene loads.
                decryptFile(DataPath + @"kawa.dat", DataPath + @"naru.dat", "KEY_HERE");

				// The SceneContext supplies the devices, the stage file name, the stage number and
				// the difficulty.
				dgDevice = ((SceneContext)context).dgDevice;
				soundDevice = ((SceneContext)context).SoundDevice;
				inputDevice = ((SceneContext)context).InputDevice;

				// This must run before initTexture and initSound, because both switch on motif,
				// which is set from the stage header here.
				loadStageData(((SceneContext)context).StageFile);
				this.stageNum = ((SceneContext)context).StageNum;
				// A stageLevel of -1 marks a stage launched from the editor. OnMove then accepts
				// EditKey, a clear returns to the Edit scene, and the side panel prints "Debug".
				this.stageLevel = ((SceneContext)context).Difficulty;

				initTexture();
				initSound();

				// 暗号化していないデータを削除
                File.Delete(DataPath + "naru.dat");
			} catch(Exception ex) {
				MessageBox.Show(ex.ToString());
				MessageBox.Show("MainScene:Initializeで失敗しました");
				((SceneContext)context).SceneController.Terminate();
			}
		}

        // データを復号化してファイルに出力するメソッド
        // inputFilename:復号化するファイル名
        // outputFilename:復号化した結果を出力するファイル名
        // key:復号化に使用する秘密鍵
        private void decryptFile(string inputFilename, string outputFilename, string key) {
            // 復号に使用するDESCryptoServiceProviderクラスのインスタンスを作成
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            // 共有鍵と初期化ベクトルを指定して復号化オブジェクトを作成する
            des.Key = Encoding.ASCII.GetBytes(key);
            // The same key string supplies both the DES key and the IV. DES needs exactly 8 bytes
            // for each, so the key must be 8 ASCII characters, or setting the Key property throws.
            des.IV = Encoding.ASCII.GetBytes(key);

            // 暗号化されたファイルの読み込みストリーム取得
            FileStream inFileStream
                = new FileStream(inputFilename, FileMode.Open,
                    FileAccess.Read);

            // 対称復号化オブジェクト取得 
            ICryptoTransform decryptor = des.CreateDecryptor();
            // 復号化ストリーム取得 
            CryptoStream decryptStrm
                = new CryptoStream(inFileStream,
                    decryptor, CryptoStreamMode.Read);

            // 復号化ストリームから全データ読み取る
            StreamReader decryptReader = new StreamReader(decryptStrm);
            // The whole decrypted stream is read into one string before anything is written, so
            // the output file is only created after decryption has fully succeeded.
            string writeString = decryptReader.ReadToEnd();
            // 読み込みを閉じる（復号化ストリームとファイルも閉じられる）
            decryptReader.Close();

            // 出力先ファイルのストリーム取得
            StreamWriter outFileStreamWriter = new StreamWriter(outputFilename);

            // ファイル出力
            outFileStreamWriter.Write(writeString);
            // StreamWriter(path) creates the output file or overwrites an existing one, and
            // closing the writer releases it so that UnPack can open it.
            outFileStreamWriter.Flush();
            outFileStreamWriter.Close();
        }

		// initTextureメソッド
		// 各テクスチャの読み込みを行います
		// 各テクスチャに、必要な矩形を登録しておきます
		private void initTexture() {
			// Each motif chooses its tile sheet, block-vanish effect sheet and side-panel
			// background. The bmp sheets treat magenta (255, 0, 255) as transparent. On every
			// texture built here, the numeric constructor argument is larger than the highest area
			// id later registered on it, so a new area id must stay below that value.
			switch(motif) {
			case Motif.Japan: 
				objectTexture = new DGTexture(ImagePath + @"object_japan.bmp", Color.FromArgb(255,0,255), 40);
				blockEffectTexture = new DGTexture(ImagePath + @"block_jap_jazz.png", 32);
				rightBackGround = new DGTexture(ImagePath + @"right_japan.png");
				break;
			case Motif.Europe:
				objectTexture = new DGTexture(ImagePath + @"object_europe.bmp", Color.FromArgb(255,0,255), 40);
				blockEffectTexture = new DGTexture(ImagePath + @"block_fut_med.png", 32);
				rightBackGround = new DGTexture(ImagePath + @"right_europe.png");
				break;
			case Motif.Jazz:
				objectTexture = new DGTexture(ImagePath + @"object_jazz.bmp", Color.FromArgb(255,0,255), 40);
				blockEffectTexture = new DGTexture(ImagePath + @"block_jap_jazz.png", 32);
				rightBackGround = new DGTexture(ImagePath + @"right_jazz.png");
				break;
			case Motif.Future: 
				objectTexture = new DGTexture(ImagePath + @"object_future.bmp", Color.FromArgb(255,0,255), 40);
				blockEffectTexture = new DGTexture( ImagePath + @"block_fut_med.png", 32);
				rightBackGround = new DGTexture(ImagePath + @"right_future.png");
				break;
			// An unknown motif number from the stage file stops Initialize here, before initSound
			// could index anything with it.
			default:
				throw new Exception();
			}
			charaTexture = new DGTexture(ImagePath + @"chara.png", 50);
			charaTexture2 = new DGTexture(ImagePath + @"chara2.png", 16);
			// The twelve kick textures run left, right, up and down, each in small, normal and big
			// sizes. drawBlockThird picks one with a direction base of 0, 3, 6 or 9 plus a size
			// offset of 0, 1 or 2.
			kickTexture = new DGTexture[12];
			kickTexture[0] = new DGTexture(ImagePath + @"kick_left_01.png", 16);
			kickTexture[1] = new DGTexture(ImagePath + @"kick_left_02.png", 16);
			kickTexture[2] = new DGTexture(ImagePath + @"kick_left_03.png", 16);
			kickTexture[3] = new DGTexture(ImagePath + @"kick_right_01.png", 16);
			kickTexture[4] = new DGTexture(ImagePath + @"kick_right_02.png", 16);
			kickTexture[5] = new DGTexture(ImagePath + @"kick_right_03.png", 16);
			kickTexture[6] = new DGTexture(ImagePath + @"kick_up_01.png", 16);
			kickTexture[7] = new DGTexture(ImagePath + @"kick_up_02.png", 16);
			kickTexture[8] = new DGTexture(ImagePath + @"kick_up_03.png", 16);
			kickTexture[9] = new DGTexture(ImagePath + @"kick_down_01.png", 16);
			kickTexture[10] = new DGTexture(ImagePath + @"kick_down_02.png", 16);
			kickTexture[11] = new DGTexture(ImagePath + @"kick_down_03.png", 16);

			rightObject = new DGTexture(ImagePath + @"right.png", 16);

			frameTexture = new DGTexture(ImagePath + @"game_frame.png", 8);

			helpTexture = new DGTexture(ImagePath + @"help.png", 1);

			font = new DGFont();

			// 以下各種矩形登録

			// オブジェクトテクスチャ
			objectTexture.SetArea(9, 64, 39, 32, 32);		// ゴール
			objectTexture.SetArea(10, 0, 0, 32, 32);		// 画面外黒
			objectTexture.SetArea(8, 32, 0, 32, 32);		// 床2
			objectTexture.SetArea(11, 32, 39, 32, 39);	// 壁
			objectTexture.SetArea(7, 64, 0, 32, 39);		// 壁2
			objectTexture.SetArea(12, 0, 39, 32, 32);	// 穴
			objectTexture.SetArea(13, 0, 78, 32, 39);	// 赤ブロック小
			objectTexture.SetArea(14, 32, 78, 32, 39);	// 青ブロック小
			objectTexture.SetArea(15, 64, 78, 32, 39);	// 黄ブロック小
			objectTexture.SetArea(16, 96, 78, 32, 39);	// 緑ブロック小
			objectTexture.SetArea(17, 0, 117, 32, 39);	// 赤ブロック中
			objectTexture.SetArea(18, 32, 117, 32, 39);	// 青ブロック中
			objectTexture.SetArea(19, 64, 117, 32, 39);	// 黄ブロック中
			objectTexture.SetArea(20, 96, 117, 32, 39);	// 緑ブロック中
			objectTexture.SetArea(21, 0, 156, 32, 39);	// 赤ブロック大
			objectTexture.SetArea(22, 32, 156, 32, 39);	// 青ブロック大
			objectTexture.SetArea(23, 64, 156, 32, 39);	// 黄ブロック大
			objectTexture.SetArea(24, 96, 156, 32, 39);	// 緑ブロック大
			// This is called for every motif, not only Jazz, so ids 30–37 always exist for the
			// wall variants that getRectangleNo maps.
			initTexture_Jazz();

			// キャラテクスチャ
			charaTexture.SetArea(0, 128, 0, 32, 39);	// 左移動1
			charaTexture.SetArea(1, 128, 39, 32, 39);	// 左移動2
			charaTexture.SetArea(2, 128, 78, 32, 39);	// 左移動3
			charaTexture.SetArea(3, 0, 0, 32, 39);		// 下1
			charaTexture.SetArea(4, 0, 39, 32, 39);		// 下2
			charaTexture.SetArea(5, 0, 78, 32, 39);		// 下3
			charaTexture.SetArea(6, 0, 117, 32, 39);	// 下4
			charaTexture.SetArea(7, 0, 156, 32, 39);	// 下5
			charaTexture.SetArea(8, 0, 195, 32, 39);	// 下6
			charaTexture.SetArea(9, 160, 0, 32, 39);	// 右移動1
			charaTexture.SetArea(10, 160, 39, 32, 39);	// 右移動2
			charaTexture.SetArea(11, 160, 78, 32, 39);	// 右移動3
			charaTexture.SetArea(12, 32, 0, 32, 39);	// 上1
			charaTexture.SetArea(13, 32, 39, 32, 39);	// 上2
			charaTexture.SetArea(14, 32, 78, 32, 39);	// 上3
			charaTexture.SetArea(15, 32, 117, 32, 39);	// 上4
			charaTexture.SetArea(16, 32, 156, 32, 39);	// 上5
			charaTexture.SetArea(17, 32, 195, 32, 39);	// 上6
			charaTexture.SetArea(18, 192, 0, 32, 39);	// 右1
			charaTexture.SetArea(19, 192, 39, 32, 39);	// 右2
			charaTexture.SetArea(20, 192, 78, 32, 39);	// 右3
			charaTexture.SetArea(21, 64, 0, 32, 39);	// 左1
			charaTexture.SetArea(22, 64, 39, 32, 39);	// 左2
			charaTexture.SetArea(23, 64, 78, 32, 39);	// 左3
			charaTexture.SetArea(24, 64, 117, 32, 39);	// 左4
			charaTexture.SetArea(25, 64, 156, 32, 39);	// 左5
			charaTexture.SetArea(26, 64, 195, 32, 39);	// 左6
			charaTexture.SetArea(27, 224, 0, 32, 39);	// 右待機1
			charaTexture.SetArea(28, 224, 39, 32, 39);	// 右待機2
			charaTexture.SetArea(29, 224, 78, 32, 39);	// 右待機3
			charaTexture.SetArea(30, 96, 0, 32, 39);	// 左上1
			charaTexture.SetArea(31, 96, 39, 32, 39);	// 左上2
			charaTexture.SetArea(32, 96, 78, 32, 39);	// 左上3
			charaTexture.SetArea(33, 96, 117, 32, 39);	// 左上4
			charaTexture.SetArea(34, 96, 156, 32, 39);	// 左上5
			charaTexture.SetArea(35, 96, 195, 32, 39);	// 左上6

			// キャラテクスチャ2
			for(int i = 0; i < 13; i++) {
				charaTexture2.SetArea(i, i * 32, 0, 32, 45);
			}

			// キック矩形
			for(int x = 0; x < 4; x++){
				for(int y = 0; y < 4; y++){
					for(int i = 0; i < kickTexture.Length; i++){
						kickTexture[i].SetArea(x*4+y, y*32, x*32, 32, 32);
					}
				}
			}

			// ブロックエフェクト矩形
			int yAmount = 0;
			if((motif == Motif.Europe) || (motif == Motif.Jazz)){
				yAmount = 256;
			}
			for(int x = 0; x < 4; x++){
				for(int y = 0; y < 8; y++){
					blockEffectTexture.SetArea(x * 8 + y, y * 64, x * 64 + yAmount, 64, 64);
				}
			}

			// 右テクスチャ矩形
			rightObject.SetArea(0, 0, 200, 256, 100);	// クリア条件表示：ゴール
			rightObject.SetArea(1, 0, 300, 256, 100);	// クリア条件表示：掃除
			rightObject.SetArea(2, 0, 400, 256, 100);	// クリア条件表示：マッチ
			rightObject.SetArea(10, 0, 0, 256, 35);		// ステージ文字
			rightObject.SetArea(11, 0, 35, 256, 35);	// ステージレベル文字
			rightObject.SetArea(12, 0, 70, 256, 35);	// クリア条件文字
			rightObject.SetArea(13, 0, 105, 256, 35);	// モチーフ文字
			rightObject.SetArea(14, 0, 150,160,30);	// アンドゥ文字

			// フレーム矩形
			frameTexture.SetArea(0, 0, 0, 480, 16);		// 通常上下
			frameTexture.SetArea(1, 0, 16, 16, 448);	// 通常左
			frameTexture.SetArea(2, 0, 464, 480, 16);	// 通常下
			frameTexture.SetArea(3, 464, 16, 16, 448);	// 通常右
			frameTexture.SetArea(4, 0, 0, 320, 16);		// メニュー上下
			frameTexture.SetArea(5, 0, 16, 16, 184);	// メニュー左
			frameTexture.SetArea(6, 16, 16, 160, 180);	// メニュー右上

			// ヘルプ矩形
			helpTexture.SetArea(0, 0, 0, 400, 400);		// ヘルプ

			// フォント数字矩形
			font.LoadTexture(ImagePath + @"font.png");
			for(int i = 0; i < 10; i++) {
				font.SetArea(48 + i, i * 25, 0, 25, 37);
			}

			// フォントアルファベット矩形
			for(int i = 0; i < 13; i++){
				font.SetArea(65 + i, i * 25, 37, 25, 37);
				font.SetArea(78 + i, i * 25, 74, 25, 37);
				font.SetArea(97 + i, i * 25, 111, 25, 37);
				font.SetArea(110 + i, i * 25, 148, 25, 37);
			}
		}

		/// <summary>
		/// These register the eight extra wall sprites used by Wall2 to Wall9. getRectangleNo
		/// returns ids 30–37 for them in the same order.
		/// </summary>
		private void initTexture_Jazz(){
			objectTexture.SetArea(30, 128, 0, 32, 39);	// 青ブロック左
			objectTexture.SetArea(31, 160, 0, 32, 39);	// 青ブロック右
			objectTexture.SetArea(32, 192, 0, 32, 39);	// 黄ブロック左
			objectTexture.SetArea(33, 224, 0, 32, 39);	// 黄ブロック右
			objectTexture.SetArea(34, 128, 39, 32, 39);	// 緑ブロック左
			objectTexture.SetArea(35, 160, 39, 32, 39);	// 緑ブロック右
			objectTexture.SetArea(36, 192, 39, 32, 39);	// 赤ブロック左
			objectTexture.SetArea(37, 224, 39, 32, 39);	// 赤ブロック右
		}

		// ステージ情報をstageFilenameから読み込む
		// ステージ情報をゲーム用に再加工する
		private void loadStageData(string stageFilename_) {
			// 各データ
			this.stageFilename = stageFilename_;
			
			// ファイル読み込み
			MyUtil.UnPackFile unPackFile = new MyUtil.UnPackFile();
			// UnPack reads the archive that Initialize has just decrypted. A loose file with the
			// stage's name in the data folder takes priority over the packed copy.
			unPackFile.UnPack(DataPath + @"naru.dat");
			
			System.IO.StreamReader sr;
			if(File.Exists(DataPath + stageFilename_)){
				sr = new StreamReader(DataPath + stageFilename_);
			}else{
				sr = unPackFile.GetStream(@".\" + stageFilename_);
			}

			// 一旦ステージ情報を保持する配列
			string s = sr.ReadLine();
			int leftEdge, rightEdge, upEdge, downEdge, sizeX_, sizeY_;
			string[] infRead = new string[4];

			// The header line is width,height,clear condition,motif. The width and height are the
			// playable size, before padding.
			infRead = s.Split(',');
			sizeX_ = int.Parse(infRead[0]);
			sizeY_ = int.Parse(infRead[1]);
			// The padding centres the level in at least 14 tiles, with at least one wall on each
			// side. Width 10 gives left 2 and right 2, total 14. Width 11 gives left 1 and right
			// 2, total 14. Width 20 gives left 1 and right 1, total 22.
			leftEdge = System.Math.Max((MinBlockNumX - sizeX_)/2, 1);
			rightEdge = System.Math.Max(MinBlockNumX - sizeX_ - leftEdge, 1);
			upEdge = System.Math.Max((MinBlockNumY - sizeY_)/2, 1);
			downEdge = System.Math.Max(MinBlockNumY - sizeY_ - upEdge, 1);
			
			this.sizeX = leftEdge + sizeX_ + rightEdge;
			this.sizeY = upEdge + sizeY_ + downEdge;
			mapData = new MapTip[sizeY,sizeX];
			scrollX = scrollY = 0;

			// Only the first character of the third field counts; an empty field throws.
			setClearCondition(infRead[2]);

			motif = (Motif)int.Parse(infRead[3]);

			// The whole grid starts as walls, so both the padding and every '1' in the file stay
			// walls.
			for(int y = 0; y < sizeY; y++){
				for(int x = 0; x < sizeX; x++) {
					mapData[y,x] = new MapTip(MapTipType.Wall);
				}
			}

			// One line is read per playable row, and each line needs at least width characters, or
			// the indexer throws and Initialize aborts.
			for(int y = upEdge; y < sizeY_ + upEdge; y++){
				s = sr.ReadLine();
				for(int x = leftEdge; x < sizeX_ + leftEdge; x++){
					switch (s[x - leftEdge]) {
						case '0':
							mapData[y, x].Type = MapTipType.Floor;
							break;
						// 壁
						case '1':
							break;
						// If 'P' appears several times, the last one wins. If it is missing,
						// player stays null, and creating startData below throws.
						case 'P':
							player = new Player(x, y);
							mapData[y, x].Type = MapTipType.Floor;
							break;
						case '#':
							mapData[y, x].Type = MapTipType.Hole;
							break;
						// ブロック
						case 'a':
							mapData[y, x].Type = MapTipType.Red2;
							break;
						case 'b':
							mapData[y, x].Type = MapTipType.Blue2;
							break;
						case 'c':
							mapData[y, x].Type = MapTipType.Yellow2;
							break;
						case 'd':
							mapData[y, x].Type = MapTipType.Green2;
							break;
						case 'A':
							mapData[y, x].Type = MapTipType.Red3;
							break;
						case 'B':
							mapData[y, x].Type = MapTipType.Blue3;
							break;
						case 'C':
							mapData[y, x].Type = MapTipType.Yellow3;
							break;
						case 'D':
							mapData[y, x].Type = MapTipType.Green3;
							break;
						case 'W':
							mapData[y, x].Type = MapTipType.Red4;
							break;
						case 'X':
							mapData[y, x].Type = MapTipType.Blue4;
							break;
						case 'Y':
							mapData[y, x].Type = MapTipType.Yellow4;
							break;
						case 'Z':
							mapData[y, x].Type = MapTipType.Green4;
							break;

						// ゴール
						case 'G':
							mapData[y, x].Type = MapTipType.Goal;
							break;

						// Outside the Jazz motif, any other character leaves the cell as a wall.
						// In Jazz, loadStageData_Jazz accepts only the digits 2–9 and throws
						// otherwise.
						default:
							if(motif == Motif.Jazz){
								loadStageData_Jazz(s[x - leftEdge], x, y);
							}
							break;
					}
				}
			}
			sr.Dispose();

			// モチーフタイルの再加工
			if(motif == Motif.Future){
				loadStageData_Future();
			}else if(motif == Motif.Jazz){
				loadStageData_Jazz2();
			}

			// 他初期化

			gameState = GameState.Normal;

		    gameCount = 0;

			undoStack = new Stack();

			// The snapshot must come after post-processing and after the player is placed, because
			// reStart copies these tile types and the player position back.
			startData = new StartData(mapData, sizeX, sizeY, player.X, player.Y);

			moveString = "";
			moveStringCount = 0;

			inReplay = false;
		}

		// モチーフが日本の場合、タイルを再設定する
		private void loadStageData_Japan() {
			// 角の丸い長方形に使うMapTipTypeをあらかじめ設定する
			for(int y = 0; y < sizeY - 1; y++) {
				// First pass: a wall with a non-wall below it takes Wall2 or Wall3 in a
				// checkerboard by (x + y) parity. Stopping at sizeY - 1 keeps the y + 1 lookup
				// inside the grid.
				for(int x = 0; x < sizeX; x++) {
					if(isWall(y, x) && !isWall(y + 1, x)) {
						if((y + x) % 2 == 0) {
							mapData[y, x].Type = MapTipType.Wall2;
						}
						else {
							mapData[y, x].Type = MapTipType.Wall3;
						}
					}
				}
			}
			// The later passes overwrite the earlier ones, so a wall matching several rules ends
			// as Wall4 (open above), then Wall6 (open left), then Wall5 (open right), in that
			// order of precedence. isWall counts the rewritten types as walls, so earlier rewrites
			// never change later tests.
			for(int y = 0; y < sizeY; y++) {
				for( int x = 0; x < sizeX - 1; x++) {
					if(isWall(y, x) && !isWall(y, x + 1)) {
						mapData[y, x].Type = MapTipType.Wall5;
					}
				}
			}
			for(int y = 0; y < sizeY; y++) {
				for(int x = 1; x < sizeX; x++) {
					if(isWall(y, x) && !isWall(y, x - 1)) {
						mapData[y, x].Type = MapTipType.Wall6;
					}
				}
			}
			for(int y = 1; y < sizeY; y++) {
				for(int x = 0; x < sizeX; x++) {
					if(isWall(y, x) && !isWall(y - 1, x)) {
						mapData[y, x].Type = MapTipType.Wall4;
					}
				}
			}
		}

		// モチーフが未来の場合、タイルを再設定する
		private void loadStageData_Future() {
			// On (x + y) even, Floor becomes Floor2 and Wall becomes Wall0. moveBlock uses the
			// same parity when it turns a vacated cell back into floor.
			for(int y = 0; y < sizeY; y++) {
				for(int x = 0; x < sizeX; x++) {
					if(mapData[y, x].Type == MapTipType.Floor) {
						if((y + x) % 2 == 0) {
							mapData[y, x].Type = MapTipType.Floor2;
						}
					}
					else if(mapData[y, x].Type == MapTipType.Wall) {
						if((y + x) % 2 == 0) {
							mapData[y, x].Type = MapTipType.Wall0;
						}
					}
				}
			}
		}

		// ジャズモチーフのステージ情報の一部を読み込む
		private void loadStageData_Jazz(char c, int x, int y){
			// This handles only the digits 2–9. The caller sends every other unknown character
			// here, so any other character in a Jazz stage aborts loading.
			switch(c){
				case '2':
					mapData[y,x].Type = MapTipType.Wall2;
					break;
				case '3':
					mapData[y,x].Type = MapTipType.Wall3;
					break;
				case '4':
					mapData[y,x].Type = MapTipType.Wall4;
					break;
				case '5':
					mapData[y,x].Type = MapTipType.Wall5;
					break;
				case '6':
					mapData[y,x].Type = MapTipType.Wall6;
					break;
				case '7':
					mapData[y,x].Type = MapTipType.Wall7;
					break;
				case '8':
					mapData[y,x].Type = MapTipType.Wall8;
					break;
				case '9':
					mapData[y,x].Type = MapTipType.Wall9;
					break;
				default:
					// このメソッドに来るのはおかしい
					throw new Exception();
			}
		}

		// ジャズモチーフであった場合の再加工手続き
		private void loadStageData_Jazz2(){
			// Only tiles of exactly type Wall are tested, so the digit-based variants are left
			// alone, and they count as "not Wall" when they sit below a Wall.
			for(int y = 0; y < sizeY - 1; y++) {
				for(int x = 0; x < sizeX; x++) {
					if(mapData[y, x].Type == MapTipType.Wall && mapData[y + 1, x].Type != MapTipType.Wall) {
						mapData[y, x].Type = MapTipType.Wall0;
					}
				}
			}
		}

		// ステージクリア条件を設定する
		private void setClearCondition(string s){
			// '0' and '1' select the two general goals. The block letters select
			// DisappearSpecificBlocks and store the block type that isStageClear scans for.
			switch(s[0]){
				case '0':
					clearCondition = ClearCondition.DisappearAllBlocks;
					break;
				case '1':
					clearCondition = ClearCondition.ArriveGoal;
					break;
				case 'a':
					clearCondition = ClearCondition.DisappearSpecificBlocks;
					clearConditionBlockType = MapTipType.Red2;
					break;
				case 'b':
					clearCondition = ClearCondition.DisappearSpecificBlocks;
					clearConditionBlockType = MapTipType.Blue2;
					break;
				case 'c':
					clearCondition = ClearCondition.DisappearSpecificBlocks;
					clearConditionBlockType = MapTipType.Yellow2;
					break;
				case 'd':
					clearCondition = ClearCondition.DisappearSpecificBlocks;
					clearConditionBlockType = MapTipType.Green2;
					break;
				case 'A':
					clearCondition = ClearCondition.DisappearSpecificBlocks;
					clearConditionBlockType = MapTipType.Red3;
					break;
				case 'B':
					clearCondition = ClearCondition.DisappearSpecificBlocks;
					clearConditionBlockType = MapTipType.Blue3;
					break;
				case 'C':
					clearCondition = ClearCondition.DisappearSpecificBlocks;
					clearConditionBlockType = MapTipType.Yellow3;
					break;
				case 'D':
					clearCondition = ClearCondition.DisappearSpecificBlocks;
					clearConditionBlockType = MapTipType.Green3;
					break;
				case 'W':
					clearCondition = ClearCondition.DisappearSpecificBlocks;
					clearConditionBlockType = MapTipType.Red4;
					break;
				case 'X':
					clearCondition = ClearCondition.DisappearSpecificBlocks;
					clearConditionBlockType = MapTipType.Blue4;
					break;
				case 'Y':
					clearCondition = ClearCondition.DisappearSpecificBlocks;
					clearConditionBlockType = MapTipType.Yellow4;
					break;
				case 'Z':
					clearCondition = ClearCondition.DisappearSpecificBlocks;
					clearConditionBlockType = MapTipType.Green4;
					break;
				default:
					throw new Exception();
			}
		}

		// サウンド関連の設定を行う
		private void initSound(){
			// 曲データの読み込み

			// モチーフによってBGMファイル名を変更
			switch(motif){
				// initTexture has already thrown for any unknown motif, so one of these cases
				// always matches here.
				case Motif.Japan:
					bgmID = Vox.Load(SoundPath + @"japan.ogg");
					break;
				case Motif.Europe:
					bgmID = Vox.Load(SoundPath + @"europe.ogg");
					break;
				case Motif.Jazz:
					bgmID = Vox.Load(SoundPath + @"jazz.ogg");
					break;
				case Motif.Future:
					bgmID = Vox.Load(SoundPath + @"future.ogg");
					break;
			}
			Vox.SetLoop(bgmID, 99999);

			// モチーフが未来だった場合、ファンファーレを変更
			if(motif != Motif.Future) {
				// The Future motif uses a different fanfare; every other motif shares one.
				fanfareID = Vox.Load(SoundPath + @"fanfare.ogg");
			}
			else {
				fanfareID = Vox.Load(SoundPath + @"fanfare2.ogg");
			}

			// 効果音
			Microsoft.DirectX.DirectSound.BufferDescription bufferDesc = new Microsoft.DirectX.DirectSound.BufferDescription();
			bufferDesc.ControlVolume = true;
			soundBuffer[(int)SE.Walk] = new SecondaryBuffer(SoundPath + @"walk.wav", bufferDesc, soundDevice);
			soundBuffer[(int)SE.Kick] = new SecondaryBuffer(SoundPath + @"kick.wav", bufferDesc, soundDevice);
			soundBuffer[(int)SE.Move1] = new SecondaryBuffer(SoundPath + @"move1.wav", bufferDesc, soundDevice);
			soundBuffer[(int)SE.Move2] = new SecondaryBuffer(SoundPath + @"move2.wav", bufferDesc, soundDevice);
			soundBuffer[(int)SE.Move3] = new SecondaryBuffer(SoundPath + @"move3.wav", bufferDesc, soundDevice);
			soundBuffer[(int)SE.Disappear1] = new SecondaryBuffer(SoundPath + @"disappear1.wav", bufferDesc, soundDevice);
			soundBuffer[(int)SE.Disappear2] = new SecondaryBuffer(SoundPath + @"disappear2.wav", bufferDesc, soundDevice);
			soundBuffer[(int)SE.Disappear3] = new SecondaryBuffer(SoundPath + @"disappear3.wav", bufferDesc, soundDevice);
			soundBuffer[(int)SE.Undo] = new SecondaryBuffer(SoundPath + @"menuselect.wav", bufferDesc, soundDevice);
			soundBuffer[(int)SE.Fall] = new SecondaryBuffer(SoundPath + @"fall.wav", bufferDesc, soundDevice);
			soundBuffer[(int)SE.Dash] = new SecondaryBuffer(SoundPath + @"dash.wav", bufferDesc, soundDevice);
			soundBuffer[(int)SE.Menu] = new SecondaryBuffer(SoundPath + @"menu.wav", bufferDesc, soundDevice);
			soundBuffer[(int)SE.MenuSelect] = new SecondaryBuffer(SoundPath + @"undo.wav", bufferDesc, soundDevice);

			// 音量ロード
			bgmVolume = MainForm.BGMVolume;
			seVolume = MainForm.SEVolume;

			// 音量を再設定
			setVolume();

			// 再生
			Vox.Play(bgmID);
		}

		// 音量を再設定する
		private void setVolume() {
			// BGM音量設定
			Vox.SetVolume(bgmID, 2000 * bgmVolume - 10000);
            // BGM volume is 2000 × level - 10000: level 5 gives 0, level 3 gives -4000, and level
            // 0 gives -10000.
            Vox.SetVolume(fanfareID, 2000 * bgmVolume - 10000);

			// SE音量設定
			if(seVolume == 0){
				// SE level 0 sets every slot to -10000, DirectSound's minimum in hundredths of a
				// decibel, so this branch needs every SE slot to have been loaded.
				for (int i = 0; i < soundBuffer.Length; i++) {
					soundBuffer[i].Volume = -10000;
				}
			}
			else {
				// Each effect has its own base attenuation and step per level. For example, walk
				// at level 3 is -1000 - 2 × 500 = -2000, and the move sounds use the smaller step
				// of 400 from a base of -100.
				soundBuffer[(int)SE.Walk].Volume = -1000 - (5 - seVolume) * 500;
				soundBuffer[(int)SE.Kick].Volume = -1000 - (5 - seVolume) * 500;
				soundBuffer[(int)SE.Move1].Volume = -100 - (5 - seVolume) * 400;
				soundBuffer[(int)SE.Move2].Volume = -100 - (5 - seVolume) * 400;
				soundBuffer[(int)SE.Move3].Volume = -100 - (5 - seVolume) * 400;
				soundBuffer[(int)SE.Disappear1].Volume = -1000 - (5 - seVolume) * 500;
				soundBuffer[(int)SE.Disappear2].Volume = -1000 - (5 - seVolume) * 500;
				soundBuffer[(int)SE.Disappear3].Volume = -1000 - (5 - seVolume) * 500;
				soundBuffer[(int)SE.Undo].Volume = -800 - (5 - seVolume) * 500;
				soundBuffer[(int)SE.Fall].Volume = -900 - (5 - seVolume) * 500;
				soundBuffer[(int)SE.Dash].Volume = -1500 - (5 - seVolume) * 500;
				soundBuffer[(int)SE.Menu].Volume = -1000 - (5 - seVolume) * 500;
				soundBuffer[(int)SE.MenuSelect].Volume = -1000 - (5 - seVolume) * 500;
			}
		}

		// 音量が変更されたかを調査し、音量を再設定される
		private void checkVolume() {
			// SE音量
			if(seVolume != MainForm.SEVolume) {
				// This is polled every frame from OnMove, so volume changes made while the stage
				// runs take effect on the next frame.
				seVolume = MainForm.SEVolume;
				setVolume();
			}
			// BGM音量
			if(bgmVolume != MainForm.BGMVolume) {
				bgmVolume = MainForm.BGMVolume;
				setVolume();
			}
		}

		// PreUpdate
		// 入力情報を渡し、ゲームの更新を行う

		// OnMoveメソッド
		// ゲーム処理の大部分を行います
		public override void OnMove(object context) {
			 // In editor-launched stages, EditKey leaves for the Edit scene before any other
			 // handling, even from the menu or help screens.
			 if(stageLevel == -1 && inputDevice.IsPush(EditKey)){
		       ((SceneContext)context).SceneController.TransitScene(PRIREDORScenes.Edit);
			   return;
			}
			// Only the handler for the current state runs. Blocks and the player stay frozen while
			// the menu, help or free scroll is open.
			checkVolume();
			switch(gameState) {
			case GameState.Normal:
				onMove_StateNormal();
				break;
			case GameState.Clear:
				onMove_StateClear(context);
				break;
			case GameState.Scroll:
				onMove_StateScroll();
				break;
			case GameState.Menu:
				onMove_StateMenu(context);
				break;
			case GameState.Help:
				onMove_StateHelp();
				break;
			default:
				throw new Exception();
			}
		}

		// おおむね通常時の処理を行います
		private void onMove_StateNormal() {
			// getInput may switch gameState or perform an undo and return None. movePlayer and
			// moveBlock still run in that frame, using the inDash value it left.
			InputData input;
			if(!inReplay) {
				input = getInput();
			}
			else {
				input = getInput_Replay();
			}
			// The player is updated before the blocks so that a block launched at kick Count 8
			// gains its first slide increment in the same frame, and the clear test sees the
			// resolved tiles.
			movePlayer(input);
			moveBlock();

			// ステージクリア判定
			if(isStageClear()) {
				Vox.Pause(bgmID);
				gameState = GameState.Clear;
				gameCount = 0;
			}
		}

		// クリア時の処理を行います
		private void onMove_StateClear(object context) {
			// After the first frame, gameCount holds the fanfare position seen on the previous
			// frame, not a frame count. drawBlockSecond derives the clear-pose frame from it.
			if(gameCount == 0) {
				Vox.Play(fanfareID);
			}

			// ウィンドウが非表示になるとき、fanfareのposが狂い出すのでこの実装に変更
			int posFanfare = Vox.GetCurrentTime(fanfareID);

			// The scene leaves on the first frame whose reported fanfare position is smaller than
			// the previous one.
			if(gameCount > posFanfare) {
				// The context is adjusted before StageSelect opens: the stage number drops by one,
				// and the difficulty becomes -difficulty - 1, so 2 becomes -3 and 0 becomes -1.
				if(stageLevel != -1) {
					((SceneContext)context).StageNum -= 1;
					((SceneContext)context).Difficulty *= -1;
					((SceneContext)context).Difficulty -= 1;
					((SceneContext)context).SceneController.TransitScene(PRIREDORScenes.StageSelect);
				}
				else {
					((SceneContext)context).StageFile = this.stageFilename;
					((SceneContext)context).SceneController.TransitScene(PRIREDORScenes.Edit);
				}
				return;
			}
			// The current position is stored for the next frame's comparison.
			gameCount = posFanfare;
		}

		// 画面スクロール時に行う処理
		private void onMove_StateScroll(){
			// Setting gameCount to 1 makes the backup happen only on the first scroll frame, and
			// getInput resets gameCount to 0 when entering this state.
			if(gameCount == 0){
				gameCount = 1;
				scrollXBackup = scrollX;
				scrollYBackup = scrollY;
			}

			// スクロールキーが押されたら通常状態に戻る
			if(inputDevice.IsPush(ScrollKey)) {
				// The saved view is restored, and calcDrawPoint takes over the camera again
				// because the state is no longer Scroll.
				gameState = GameState.Normal;
				gameCount = 0;
				scrollX = scrollXBackup;
				scrollY = scrollYBackup;
			}

			// The view moves 8 pixels per frame, or 16 while dash is held. Left and right, and up
			// and down, are exclusive, with right and down checked first.
			int scrollAmount = ScrollAmount;
			if(inputDevice.IsPress(DashKey)) {
				scrollAmount *= 2;
			}
			if(inputDevice.IsPress(RightKey)){
				scrollX += scrollAmount;
			}else if(inputDevice.IsPress(LeftKey)){
				scrollX -= scrollAmount;
			}
			if(inputDevice.IsPress(DownKey)){
				scrollY += scrollAmount;
			}else if(inputDevice.IsPress(UpKey)){
				scrollY -= scrollAmount;
			}

			// The clamps keep the view inside the map: sizeX 14 allows only 0, and sizeX 20 allows
			// 0 to 20 × 32 - 448 = 192.
			scrollX = System.Math.Max(scrollX, 0);
			scrollX = System.Math.Min(scrollX, sizeX * 32 - 448);
			scrollY = System.Math.Max(scrollY, 0);
			scrollY = System.Math.Min(scrollY, sizeY * 32 - 448);
		}

		// メニュー状態時の処理を行う
		// メニューカーソル移動処理、その他諸々
		private void onMove_StateMenu(object context){
			// On the first menu frame, the cursor goes back to the first entry.
			if(gameCount == 0){
				gameCount = 1;
				menuSelect = 0;
				sePlay(SE.Menu);
			}
			
			// The cursor stops at 0 and 2 and does not wrap.
			if(inputDevice.IsPush(DownKey) && menuSelect < 2) {
				menuSelect++;
				sePlay(SE.MenuSelect);
			}else if(inputDevice.IsPush(UpKey) && menuSelect > 0) {
				menuSelect--;
				sePlay(SE.MenuSelect);
			}

			// MenuKey closes the menu without acting on the selection.
			if(inputDevice.IsPush(MenuKey)) {
				sePlay(SE.Undo);
				gameState = GameState.Normal;
				gameCount = 0;
				return;
			}

			// Decide always returns to normal play first, so restart and stage select both leave
			// the menu state behind.
			if(inputDevice.IsPush(DecideKey)){
				gameState = GameState.Normal;
				gameCount = 0;

				// Entry 0 only resumes, entry 1 rebuilds the stage from startData, and entry 2
				// resets the difficulty to 0 and opens stage selection.
				if(menuSelect == 0){
					sePlay(SE.Undo);
				}else if(menuSelect == 1){
					sePlay(SE.Menu);
					reStart();
				}else if(menuSelect == 2){
					sePlay(SE.Menu);
					((SceneContext)context).Difficulty = 0;
					((SceneContext)context).SceneController.TransitScene(PRIREDORScenes.StageSelect);
				}
			}
		}

		// ヘルプ状態の処理を行う
		private void onMove_StateHelp(){
			// gameCount counts help frames here; drawHelp uses it to cycle the sample block
			// colours.
			if(inputDevice.IsPush(HelpKey)){
				gameState = GameState.Normal;
				gameCount = 0;
			}else{
				gameCount++;
			}
		}

		// ステージクリアしているかの判定
		private bool isStageClear() {
			// The condition is evaluated after moveBlock on every normal frame.
			switch(clearCondition) {
			case ClearCondition.DisappearAllBlocks:
				// Fading blocks keep their block type until moveBlock turns them into floor at
				// Count 32, so this goal is met only after the last fade ends.
				for(int i = 0; i < sizeY; i++) {
					for(int j = 0; j < sizeX; j++) {
						if(isBlock(i, j)) {
							return false;
						}
					}
				}
				return true;
			case ClearCondition.ArriveGoal:
				// player.X and player.Y change only when a step completes, so standing on the goal
				// is detected at the end of the step onto it.
				if(mapData[player.Y, player.X].Type == MapTipType.Goal) {
					return true;
				}
				return false;
			case ClearCondition.DisappearSpecificBlocks:
				// Only the exact stored type counts: a red size-2 goal ignores red blocks of size
				// 3 and 4.
				for(int i = 0; i < sizeY; i++) {
					for(int j = 0; j < sizeX; j++) {
						if(mapData[i, j].Type == clearConditionBlockType) {
							return false;
						}
					}
				}
				return true;
			default:
				throw new Exception();
			}
		}

		// getInputメソッド
		// 入力処理
		public InputData getInput() {
			// メニューキー
			if(inputDevice.IsPush(MenuKey)) {
				// Control keys are checked in the order menu, help, undo, scroll. Each one returns
				// None without appending to moveString, so these frames leave no trace in the
				// recording.
				gameState = GameState.Menu;
				gameCount = 0;
				return InputData.None;
			}

			// ヘルプキー
			if(inputDevice.IsPush(HelpKey)) {
				gameState = GameState.Help;
				gameCount = 0;
				return InputData.None;
			}

			// アンドゥ
			if(inputDevice.IsPush(UndoKey)) {
				// Undo is only available from live input; getInput_Replay has no undo key.
				Undo();
				return InputData.None;
			}

			// スクロールキー
			if(inputDevice.IsPush(ScrollKey) && isScrollMap()) {
				// Scroll mode is offered only when the map is larger than the 14 × 14 view.
				gameState = GameState.Scroll;
				gameCount = 0;
				return InputData.None;
			}

			// inDash is updated even while the player is busy, so holding dash speeds up a step,
			// kick or slide that is already under way.
			inDash = false;
			if(inputDevice.IsPress(DashKey)) {
				inDash = true;
			}

			// キック中は新規入力を受け付けない
			if(player.State != MapTipState.Normal) {
				// While a step or kick is in progress, nothing is recorded. getInput_Replay
				// consumes characters under the same conditions, which keeps replayed frames
				// aligned with the recorded ones.
				return InputData.None;
			}

			// Right has the highest priority, then left, down and up. The facing changes even when
			// the move is then blocked.
			if(inputDevice.IsPress(RightKey)){
				player.Direction = InputData.Right;
				if(!inDash) {
					moveString += 'R';
				}
				else {
					moveString += 'r';
				}
				return InputData.Right;
			}else if(inputDevice.IsPress(LeftKey)){
			   	player.Direction = InputData.Left;
				if(!inDash) {
					moveString += 'L';
				}
				else {
					moveString += 'l';
				}
			   	return InputData.Left;
		  	}else if(inputDevice.IsPress(DownKey)){
				player.Direction = InputData.Down;
				if(!inDash) {
					moveString += 'D';
				}
				else {
					moveString += 'd';
				}
			   	return InputData.Down;
			}else if(inputDevice.IsPress(UpKey)){
				player.Direction = InputData.Up;
				if(!inDash) {
					moveString += 'U';
				}
				else {
					moveString += 'u';
				}
				return InputData.Up;
			}
			else {
				// Idle frames are recorded too, because moveBlock speed depends on inDash, so the
				// replay must wait the same number of frames and dash on the same frames.
				if(!inDash) {
					moveString += 'N';
				}
				else {
					moveString += 'n';
				}
				return InputData.None;
			}
		}

		// リプレイ時のみ入力を行うメソッド
		private InputData getInput_Replay() {
			// メニューキー
			if(inputDevice.IsPush(MenuKey)) {
				// During replay, only the menu and scroll keys are read from the keyboard.
				gameState = GameState.Menu;
				gameCount = 0;
				return InputData.None;
			}

			// スクロールキー
			if(inputDevice.IsPush(ScrollKey) && isScrollMap()) {
				gameState = GameState.Scroll;
				gameCount = 0;
				return InputData.None;
			}

			// キック中は新規入力を受け付けない
			if(player.State != MapTipState.Normal) {
				return InputData.None;
			}

			// Each idle frame consumes exactly one character, mirroring the frames that getInput
			// records.
			char inputChar = moveString[moveStringCount++];

			// Lower-case characters mark frames recorded while dash was held.
			if(inputChar >= 'a' && inputChar <= 'z') {
				inDash = true;
			}
			else {
				inDash = false;
			}

			// 入力時計算

			switch(inputChar) {
			case 'R':	// 右（通常時）
			case 'r':	// 右
				player.Direction = InputData.Right;
				return InputData.Right;
			case 'L':	// 左（通常時）
			case 'l':	// 左
				player.Direction = InputData.Left;
				return InputData.Left;
			case 'D':	// 下（通常時）
			case 'd':	// 下
				player.Direction = InputData.Down;
				return InputData.Down;
			case 'U':	// 上（通常時）
			case 'u':	// 上
				player.Direction = InputData.Up;
				return InputData.Up;
			case 'N':	// 何もしない（通常時）
			case 'n':	// 何もしない
				return InputData.None;
			default:		// 必ず文字列で指定された文字にいずれかになる
				MessageBox.Show("getInput_Replayでエラー");
				return InputData.None;
			}
		}

		// プレイヤーの移動処理
		public void movePlayer(InputData input) {
			// The position is captured before any change; the kick branch below still uses these
			// values when it launches the block at Count 8.
			int x = player.X;
			int y = player.Y;
			bool moveSEFlag = false;

			// 入力がある場合、入力移動処理

			switch(input) {
			// A step is allowed onto floor or goal only. Walls and holes block it, and holes
			// accept kicked blocks but never the player.
			case InputData.Right:
				if(isFloor(y, x + 1)) {
					player.State = MapTipState.MoveRight;
					moveSEFlag = true;
				}
				else if(mapData[y, x + 1].Type == MapTipType.Goal) {
					player.State = MapTipState.MoveRight;
					moveSEFlag = true;
				}
				else if(isBlock(y, x + 1) && isFloorOrHole(y, x + 2) && (mapData[y, x + 1].State == MapTipState.Normal)) {
					// The snapshot is pushed before the kick begins, so undo returns to the moment
					// before the kick. Plain steps create no undo entry. Blocks are at least one
					// cell inside the wall ring, so the cell two steps away is always inside the
					// grid.
					SetUndo();
					player.State = MapTipState.Kick;
				}
				break;
			case InputData.Left:
				if(isFloor(y, x - 1)) {
					player.State = MapTipState.MoveLeft;
					moveSEFlag = true;
				}
				else if(mapData[y, x - 1].Type == MapTipType.Goal) {
					player.State = MapTipState.MoveLeft;
					moveSEFlag = true;
				}
				else if(isBlock(y, x - 1) && isFloorOrHole(y, x - 2) && (mapData[y, x - 1].State == MapTipState.Normal)) {
					SetUndo();
					player.State = MapTipState.Kick;
				}
				break;
			case InputData.Down:
				if(isFloor(y + 1, x)) {
					player.State = MapTipState.MoveDown;
					moveSEFlag = true;
				}
				else if(mapData[y + 1, x].Type == MapTipType.Goal) {
					player.State = MapTipState.MoveDown;
					moveSEFlag = true;
				}
				else if(isBlock(y + 1, x) && isFloorOrHole(y + 2, x) && (mapData[y + 1, x].State == MapTipState.Normal)) {
					SetUndo();
					player.State = MapTipState.Kick;
				}
				break;
			case InputData.Up:
				if(isFloor(y - 1, x)) {
					player.State = MapTipState.MoveUp;
					moveSEFlag = true;
				}
				else if(mapData[y - 1, x].Type == MapTipType.Goal) {
					player.State = MapTipState.MoveUp;
					moveSEFlag = true;
				}
				else if(isBlock(y - 1, x) && isFloorOrHole(y - 2, x) && (mapData[y - 1, x].State == MapTipState.Normal)) {
					SetUndo();
					player.State = MapTipState.Kick;
				}
				break;
			}

			// 移動タイルに移動した場合、SEを再生
			if(moveSEFlag) {
				if(inDash) {
					sePlay(SE.Dash);
				} 
				else {
					sePlay(SE.Walk);
				}
			}

			// アニメーションカウンタインクリメント
			player.AnimationCount++;

			// ブロック移動カウンタインクリメント
			if(inDash) {
				// AnimationCount and Count advance every frame, whatever the state.
				player.Count += DashIncCount;
			}
			else {
				player.Count += NormalIncCount;
			}

			// The step completes when Count reaches 16. calcDrawPoint draws Count × 2 pixels of
			// offset, so at Count 15 the sprite is 30 pixels along, and then the tile coordinate
			// moves and the offset is dropped.
			if((player.State == MapTipState.MoveRight) || (player.State == MapTipState.MoveLeft) ||
					(player.State == MapTipState.MoveDown) || (player.State == MapTipState.MoveUp)) {
				// ズレを修正 60FPS用
				if(!inDash) {
					// This extra 2 makes a walking step 3 per frame: counting up from 0, it
					// reaches 16 on the sixth frame.
					player.Count += 2;
				}
				if(player.Count >= 16) {
					switch(player.State) {
					case MapTipState.MoveRight:
						player.X ++;
						break;
					case MapTipState.MoveLeft:
						player.X --;
						break;
					case MapTipState.MoveDown:
						player.Y ++;
						break;
					case MapTipState.MoveUp:
						player.Y --;
						break;
					}
					player.State = MapTipState.Normal;
				}
			}
			else if(player.State == MapTipState.Kick){
				// The block is launched once, at Count 8, guarded by beforeKick, and the kick pose
				// ends at Count 10.
				if(player.Count >= 10){
					// Walking, the kick gains 1 per frame, so counting up from 0 it launches on
					// the eighth frame and ends on the tenth. Dashing, it launches on the second
					// frame (Count 8) and ends on the third (Count 12).
					player.State = MapTipState.Normal;
                    beforeKick = true;
				}
				else if(player.Count >= 8 && beforeKick){
					// If no direction matches, this stays as Floor, and sePlayMove plays nothing
					// for a non-block type.
					MapTipType blockType = MapTipType.Floor;

					beforeKick = false;
					switch(player.Direction){
					case InputData.Right:
						// The target is chosen by player.Direction, which getInput set on the
						// frame the kick began. The block becomes a sliding tile that moveBlock
						// picks up in this frame.
						mapData[y, x + 1].State = MapTipState.MoveRight;
						mapData[y, x + 1].KickEffect.InEffect = true;
						mapData[y, x + 1].KickEffect.Direction = InputData.Right;
						mapData[y, x + 1].KickEffect.Size = getKickEffectSize(mapData[y, x + 1].Type);
						blockType = mapData[y, x + 1].Type;
						break;
					case InputData.Left:
						mapData[y, x - 1].State = MapTipState.MoveLeft;
						mapData[y, x - 1].KickEffect.InEffect = true;
						mapData[y, x - 1].KickEffect.Direction = InputData.Left;
						mapData[y, x - 1].KickEffect.Size = getKickEffectSize(mapData[y, x - 1].Type);
						blockType = mapData[y, x - 1].Type;
						break;
					case InputData.Down:
						mapData[y + 1, x].State = MapTipState.MoveDown;
						mapData[y + 1, x].KickEffect.InEffect = true;
						mapData[y + 1, x].KickEffect.Direction = InputData.Down;
						mapData[y + 1, x].KickEffect.Size = getKickEffectSize(mapData[y + 1, x].Type);
						blockType = mapData[y + 1, x].Type;
						break;
					case InputData.Up:
						mapData[y - 1, x].State = MapTipState.MoveUp;
						mapData[y - 1, x].KickEffect.InEffect = true;
						mapData[y - 1, x].KickEffect.Direction = InputData.Up;
						mapData[y - 1, x].KickEffect.Size = getKickEffectSize(mapData[y - 1, x].Type);
						blockType = mapData[y - 1, x].Type;
						break;
					}
					// Both the kick sound and a size-dependent move sound start together.
					sePlay(SE.Kick);
					sePlayMove(blockType);
				}
			}
		}

		// ブロック移動に関する処理を行う
		private void moveBlock() {
			// A value of -1 means no slide ended on solid ground this frame. px and py hold only
			// one landing cell; if several slides end in the same frame, the one found later in
			// scan order is checked.
			int px = -1;
			int py = -1;
			bool checkDisappearance = false;

			for(int i = 0; i < sizeY; i++) {
				for(int j = 0; j < sizeX; j++) {
					// Every tile gains the increment every frame. The state switch below only
					// decides when a tile's animation is finished.
					if(inDash) {
						mapData[i,j].Count += DashIncCount;
					}
					else {
						mapData[i,j].Count += NormalIncCount;
					}
					// The scan runs row by row. A slide resolves after moving the block one cell
					// and never marks the destination as sliding, so a kick moves a block exactly
					// one cell, and a block landing further on in the scan is not moved again.
					switch(mapData[i,j].State) {
					case MapTipState.MoveRight:
						if(!inDash) {
							mapData[i,j].Count += 1;
						}
						// A walking slide gains 2 per frame and a dashing slide 4, and it resolves
						// on the frame Count reaches 8.
						if(mapData[i,j].Count >= 8) {
							// A block pushed into a hole becomes a falling tile that keeps the
							// block's type. A block landing on floor is queued for the group check
							// instead.
							if(mapData[i, j + 1].Type == MapTipType.Hole) {
								mapData[i, j + 1].State = MapTipState.Fall;
								sePlay(SE.Fall);
							}
							else {
								checkDisappearance = true;
								px = j + 1;
								py = i;
							}
							// The destination takes the block type before the source is cleared,
							// and the vacated cell becomes Floor or Floor2 by (x + y) parity,
							// matching loadStageData_Future.
							mapData[i,j + 1].Type = mapData[i,j].Type;
							if((i + j) % 2 != 0) {
								mapData[i,j].Type = MapTipType.Floor;
							}
							else {
								mapData[i,j].Type = MapTipType.Floor2;
							}
							mapData[i,j].State = MapTipState.Normal;
							mapData[i,j].Count = 0;
						}
						break;
					case MapTipState.MoveLeft:
						if(!inDash) {
							mapData[i,j].Count += 1;
						}
						if(mapData[i,j].Count >= 8) {
							if(mapData[i, j - 1].Type == MapTipType.Hole) {
								mapData[i, j - 1].State = MapTipState.Fall;
								sePlay(SE.Fall);
							}
							else {
								checkDisappearance = true;
								px = j - 1;
								py = i;
							}
							mapData[i,j -1].Type = mapData[i,j].Type;
							if((i + j) % 2 != 0) {
								mapData[i,j].Type = MapTipType.Floor;
							}
							else {
								mapData[i,j].Type = MapTipType.Floor2;
							}
							mapData[i,j].State = MapTipState.Normal;
							mapData[i,j].Count = 0;
						}
						break;
					case MapTipState.MoveDown:
						if(!inDash) {
							mapData[i,j].Count += 1;
						}
						if(mapData[i,j].Count >= 8) {
							if(mapData[i + 1, j].Type == MapTipType.Hole) {
								mapData[i + 1, j].State = MapTipState.Fall;
								sePlay(SE.Fall);
							}
							else {
								checkDisappearance = true;
								px = j;
								py = i + 1;
							}
							mapData[i + 1,j].Type = mapData[i,j].Type;
							if((i + j) % 2 != 0) {
								mapData[i,j].Type = MapTipType.Floor;
							}
							else {
								mapData[i,j].Type = MapTipType.Floor2;
							}
							mapData[i,j].State = MapTipState.Normal;
							mapData[i,j].Count = 0;
						}
						break;
					case MapTipState.MoveUp:
						if(!inDash) {
							mapData[i,j].Count += 1;
						}
						if(mapData[i,j].Count >= 8) {
							if(mapData[i - 1, j].Type == MapTipType.Hole) {
								mapData[i - 1, j].State = MapTipState.Fall;
								sePlay(SE.Fall);
							}
							else {
								checkDisappearance = true;
								px = j;
								py = i - 1;
							}
							mapData[i - 1,j].Type = mapData[i,j].Type;
							if((i + j) % 2 != 0) {
								mapData[i,j].Type = MapTipType.Floor;
							}
							else {
								mapData[i,j].Type = MapTipType.Floor2;
							}
							mapData[i,j].State = MapTipState.Normal;
							mapData[i,j].Count = 0;
						}
						break;
					case MapTipState.Fall:
						// A falling block finishes at Count 16 and the cell turns into floor, so
						// each hole swallows one block and then becomes walkable.
						if(mapData[i,j].Count >= 16) {
							if((i + j) % 2 != 0) {
								mapData[i,j].Type = MapTipType.Floor;
							}
							else {
								mapData[i,j].Type = MapTipType.Floor2;
							}
							mapData[i,j].State = MapTipState.Normal;
							mapData[i,j].Count = 0;
						}
						break;
					case MapTipState.Disappear:
						// A vanishing block fades for 32 counts, which is 32 frames walking or 8
						// frames dashing, before the cell becomes floor.
						if(mapData[i,j].Count >= 32) {
							if((i + j) % 2 != 0) {
								mapData[i,j].Type = MapTipType.Floor;
							}
							else {
								mapData[i,j].Type = MapTipType.Floor2;
							}
							mapData[i,j].State = MapTipState.Normal;
							mapData[i,j].Count = 0;
						}
						break;
					}
					if(mapData[i,j].KickEffect.InEffect) {
						if(inDash) {
							mapData[i,j].KickEffect.Count += DashIncCount;
						}
						else {
							mapData[i,j].KickEffect.Count += NormalIncCount;
						}
						// The kick effect lasts 16 counts, which is one pass through the 16
						// kick-sheet frames.
						if(mapData[i,j].KickEffect.Count >= 16) {
							// キックエフェクト初期化
							mapData[i,j].KickEffect.InEffect = false;
							mapData[i,j].KickEffect.Count = 0;
						}
					}
				}
			}

			// 全タイルの移動処理が終了してから、消滅判定を行わせる
			if(checkDisappearance) {
				// The landed block's current type is passed as the colour to match.
				checkBlockDisappearance(py, px, mapData[py, px].Type);
			}
		}

		// マップがスクロール対象かの判定
		private bool isScrollMap(){
			// The padding makes any playable size of 12 or less exactly 14, so only stages with a
			// playable size of 13 or more in some axis can scroll.
			if(sizeX > MinBlockNumX || sizeY > MinBlockNumY){
				return true;
			}
			return false;
		}

		// 床タイル判定（穴を含まない）
		private bool isFloor(int y, int x){
			if(mapData[y, x].Type == MapTipType.Floor || mapData[y, x].Type == MapTipType.Floor2){
				return true;
			}
			return false;
		}

		// ブロックタイル判定
		private bool isBlock(int y, int x) {
			// These twelve types are the only kickable tiles. The ranges in sePlayMove,
			// sePlayDisappear and checkBlockDisappearance assume they follow in enum order Red2 to
			// Green4.
			switch(mapData[y, x].Type) {
				case MapTipType.Red2:
				case MapTipType.Blue2:
				case MapTipType.Yellow2:
				case MapTipType.Green2:
				case MapTipType.Red3:
				case MapTipType.Blue3:
				case MapTipType.Yellow3:
				case MapTipType.Green3:
				case MapTipType.Red4:
				case MapTipType.Blue4:
				case MapTipType.Yellow4:
				case MapTipType.Green4:
					return true;
				default:
					return false;
			}
		}

		// 壁タイル判定
		private bool isWall(int y, int x) {
			// Every rewritten wall variant counts as a wall, so motif post-processing never
			// changes movement or the neighbour tests.
			switch(mapData[y, x].Type) {
				case MapTipType.Wall:
				case MapTipType.Wall0:
				case MapTipType.Wall2:
				case MapTipType.Wall3:
				case MapTipType.Wall4:
				case MapTipType.Wall5:
				case MapTipType.Wall6:
				case MapTipType.Wall7:
				case MapTipType.Wall8:
				case MapTipType.Wall9:
					return true;
				default:
					return false;
			}
		}

		// キックエフェクトの矩形サイズを得る
		private KickEffectSize getKickEffectSize(MapTipType type) {
			// This is called only for tiles that passed isBlock when the kick began; any other
			// type throws.
			switch(type) {
				case MapTipType.Red2:
				case MapTipType.Blue2:
				case MapTipType.Yellow2:
				case MapTipType.Green2:
					return KickEffectSize.Small;
				case MapTipType.Red3:
				case MapTipType.Blue3:
				case MapTipType.Yellow3:
				case MapTipType.Green3:
					return KickEffectSize.Normal;
				case MapTipType.Red4:
				case MapTipType.Blue4:
				case MapTipType.Yellow4:
				case MapTipType.Green4:
					return KickEffectSize.Big;
				default:
					throw new Exception();
			}
		}

		// 矩形のキック判定、移動判定などに使う。床(穴を含む)の場合はTrue
		private bool isFloorOrHole(int y, int x) {
			// These are the cells that may receive a kicked block. A hole accepts a block but is
			// not walkable for the player.
			switch(mapData[y, x].Type) {
				case MapTipType.Floor:
				case MapTipType.Hole:
				case MapTipType.Floor2:
					return true;
				default:
					return false;
			}
		}

		// ブロック消滅判定
		// y、x：判定の起点となるブロック座標
		// type：判定の起点となるブロック種類
		private void checkBlockDisappearance(int y, int x, MapTipType type) {
			// flag marks the group members and doubles as the visited set for the recursive
			// search.
			bool[,] flag = new bool[sizeY, sizeX];
			int[] blockLimitTable = new int[] {2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4};
			int count = 0;

			for(int i = 0; i < sizeY; i++) {
				for(int j = 0; j < sizeX; j++) {
					flag[i, j] = false;
				}
			}

			// count includes the landing block itself, so two touching Red2 blocks give a count of
			// 2 and meet that colour's limit.
			checkBlockDisappearance2(y, x, type, ref flag, ref count);

			// The table is indexed from Red2, so it assumes the twelve block types follow in the
			// order Red2..Green4. The group sizes needed to vanish are 2, 3 and 4. For example,
			// Yellow3 reaches index 6 and needs at least 3 connected blocks.
			if(count >= blockLimitTable[type - MapTipType.Red2]) {
				// Every flagged cell starts fading from Count 0 together, which also removes it
				// from later group checks, because only Normal tiles join a group.
				for(int i = 0; i < sizeY; i++) {
					for(int j = 0; j < sizeX; j++) {
						if(flag[i, j]) {
							mapData[i, j].State = MapTipState.Disappear;
							mapData[i, j].Count = 0;
						}
					}
				}
				sePlayDisappear(type);
			}
		}

		// 以下再帰部分
		// 以下再帰事情アリなので、引数の扱いに要注意
		// y、x：既に判定したブロック座標。次の処理に使われる
		// type：判定の起点となるブロック種類
		// flag：消滅対象ブロックを格納する配列。呼び出し元はここを先に初期化しておかなければならないため注意。
		// count：今まで判定してきた消滅対象ブロック数
		private void checkBlockDisappearance2(int y, int x, MapTipType type, ref bool[,] flag, ref int count) {
			// The recursion never bounds-checks x±1 or y±1. It depends on the outer ring of walls
			// added in loadStageData, which keeps every block at least one cell from the edge.
			// Only tiles in Normal state join a group, so blocks that are still sliding, falling
			// or fading are never counted.
			flag[y, x] = true;	// 消すフラグを格納
			// Each cell is flagged before its neighbours are searched and is counted exactly once,
			// so count finishes equal to the number of flagged cells. The recursion depth grows
			// with the group size.
			count++;

			// 四方向判定
			// どの方向でもやることは同じ
			if(mapData[y, x + 1].Type == type && mapData[y, x + 1].State == MapTipState.Normal && !flag[y, x + 1]) {
				checkBlockDisappearance2(y, x + 1, type, ref flag, ref count);
			}
			if(mapData[y, x - 1].Type == type && mapData[y, x - 1].State == MapTipState.Normal && !flag[y, x - 1]) {
				checkBlockDisappearance2(y, x - 1, type, ref flag, ref count);
			}
			if(mapData[y + 1, x].Type == type && mapData[y + 1, x].State == MapTipState.Normal && !flag[y + 1, x]) {
				checkBlockDisappearance2(y + 1, x, type, ref flag, ref count);
			}
			if(mapData[y - 1, x].Type == type && mapData[y - 1, x].State == MapTipState.Normal && !flag[y - 1, x]) {
				checkBlockDisappearance2(y - 1, x, type, ref flag, ref count);
			}
		}

		// PostUpdate
		// 各表示物の描画

		// OnDrawメソッド
		public override void OnDraw(object context) {
			// The scroll must be settled before any tile position is computed from scrollX and
			// scrollY.
			calcDrawPoint();

			dgDevice.Clear(Color.Black);
			dgDevice.BeginScene();

			// The three tile passes are layered: ground first, then raised walls, blocks and the
			// player, then the kick and vanish effects on top.
			drawBlockFirst();
			drawBlockSecond();
			drawBlockThird();
			drawFrame();
			drawRightObject();
			// The menu and help overlays are drawn last, over the frame and the side panel.
			switch(gameState) {
			case GameState.Menu:
				drawMenu();
				break;
			case GameState.Help:
				drawHelp();
				break;
			}

			dgDevice.EndScene();
			dgDevice.Present();
		}

		// プレイヤー描画位置を計算
		// 移動時の描画位置、スクロール位置決定処理
		private void calcDrawPoint(){
			// This is the player's tile in map pixels, before the in-step offset is added.
			drawPlayerX = player.X * 32;
			drawPlayerY = player.Y * 32;

			// Count × 2 pixels covers the 32-pixel tile as player.Count goes from 0 to 16.
			int mod = 2;	// 描画位置修正
			switch(player.State) {
			case MapTipState.MoveRight:
				drawPlayerX += player.Count * mod;
				break;
			case MapTipState.MoveLeft:
				drawPlayerX -= player.Count * mod;
				break;
			case MapTipState.MoveDown:
				drawPlayerY += player.Count * mod;
				break;
			case MapTipState.MoveUp:
				drawPlayerY -= player.Count * mod;
				break;
			}

			// 画面描画開始点決定

			if(gameState != GameState.Scroll) {
				// scrollXの加減算調整値
				int mar = 128;

				// The view follows the player with a 128-pixel margin inside a 416-pixel span. For
				// example, with drawPlayerX = 100 and scrollX = 64, the gap is 36, so scrollX
				// drops by 92 to -28 and is clamped to 0.
				if((drawPlayerX - scrollX) < mar) {
					scrollX -= mar - (drawPlayerX - scrollX);
					// scrollX < 0になると描画がおかしくなるので修正
					scrollX = System.Math.Max(scrollX, 0);
				}
				else if((drawPlayerX - scrollX) > 416 - mar) {
					// For example, with drawPlayerX = 400 and scrollX = 0, the gap of 400 exceeds
					// 288, so scrollX becomes 112 and is then capped at sizeX × 32 - 448, which is
					// 0 on a 14-wide map.
					scrollX -= 416 - mar - (drawPlayerX - scrollX);
					// scrollXがブロック数を行くと描画がおかしくなるので修正
					scrollX = System.Math.Min(scrollX, sizeX * 32 - 448);
				}
				// The vertical follow uses the same margins and clamps as the horizontal one.
				if((drawPlayerY - scrollY) < mar) {
					scrollY -= mar - (drawPlayerY - scrollY);
					// scrollY < 0になると描画がおかしくなるので修正
					scrollY = System.Math.Max(scrollY, 0);
				}
				else if((drawPlayerY - scrollY) > 416 - mar) {
					scrollY -= 416 - mar - (drawPlayerY - scrollY);
					// scrollYがブロック数を行くと描画がおかしくなるので修正
					scrollY = System.Math.Min(scrollY, sizeY * 32 - 448);
				}
			}
		}

		// 位置と画面外かの判定から描画位置x(からyの加算)を求める
		private bool calcDrawXAndDrawCheck(int x, out int drawX) {
			// The 16-pixel shift places tile 0 inside the left border. Tiles whose screen x falls
			// outside -48 to 480 are skipped.
			drawX = x * 32 + 16 - scrollX;
			if(drawX < -48 || drawX > 480) {
				return false;
			}
			return true;
		}

		// 位置と画面外かの判定から描画位置y(からxの加算)を求める
		private bool calcDrawYAndDrawCheck(int y, out int drawY) {
			// 23 is the 16-pixel border plus 7. Raised 39-pixel sprites are drawn 7 pixels higher,
			// so their bottoms line up with the bottoms of the 32-pixel flat tiles drawn at drawY.
			drawY = y * 32 + 23 - scrollY;
			if(drawY < -48 || drawY > 480) {
				return false;
			}
			return true;
		}

		// ブロック描画
		private void drawBlockFirst() {
			int drawX, drawY;
			// Ground pass: holes and falling tiles show a hole, blocks show the floor under them
			// by parity, and plain walls draw nothing here because drawBlockSecond covers them.
			for(int y = 0; y < sizeY; y++){
				if(calcDrawYAndDrawCheck(y, out drawY)) {
					for(int x = 0; x < sizeX; x++) {
						// 画像切り替わり判定
						if(calcDrawXAndDrawCheck(x, out drawX)) {
							// マップタイルの種類に応じて描画処理
							if(mapData[y, x].Type == MapTipType.Hole || mapData[y, x].State == MapTipState.Fall) {
								// Area 12 is the hole. A falling block keeps its block type, so
								// this test must come before the floor and block branches.
								dgDevice.DrawTexture(objectTexture, 12, drawX, drawY, Color.White);
							}
							else if(mapData[y, x].Type == MapTipType.Floor) {
								dgDevice.DrawTexture(objectTexture, 10, drawX, drawY, Color.White);
							}
							else if(mapData[y, x].Type == MapTipType.Floor2) {
								dgDevice.DrawTexture(objectTexture, 8, drawX, drawY, Color.White);
							}
							else if(isBlock(y, x)) {
								// The floor under a block follows the same (x + y) parity that
								// moveBlock uses when the block leaves.
								if((y + x) % 2 != 0) {
									dgDevice.DrawTexture(objectTexture, 10, drawX, drawY, Color.White);
								}
								else {
									dgDevice.DrawTexture(objectTexture, 8, drawX, drawY, Color.White);
								}
							}
							else if(mapData[y, x].Type == MapTipType.Goal) {
								dgDevice.DrawTexture(objectTexture, 9, drawX, drawY, Color.White);
							}
							else if(isWall(y, x) && mapData[y, x].Type != MapTipType.Wall){
								// The rewritten wall variants get floor area 10 underneath before
								// drawBlockSecond draws their sprite.
								dgDevice.DrawTexture(objectTexture, 10, drawX, drawY, Color.White);
							}
							else if(mapData[y, x].State != MapTipState.Normal) {
								if((y + x) % 2 != 0) {
									dgDevice.DrawTexture(objectTexture, 10, drawX, drawY, Color.White);
								}
								else {
									dgDevice.DrawTexture(objectTexture, 8, drawX, drawY, Color.White);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Raised pass, done row by row so that lower rows overdraw the upper rows' 7-pixel
		/// overhang. The player is drawn in the row of its tile coordinate, which updates only at
		/// the end of a step.
		/// </summary>
		private void drawBlockSecond() {
			int drawX, drawY, rectangleNo, xMove, yMove;
			for(int y = 0; y < sizeY; y++) {
				if(calcDrawYAndDrawCheck(y, out drawY)) {
					for(int x = 0; x < sizeX; x++) {
						xMove = 0;
						yMove = 0;
						rectangleNo = 0;
						if((calcDrawXAndDrawCheck(x, out drawX)) && (drawX >= -48) && (drawX <= 480)) {
							// マップタイルの種類に応じて描画処理
							rectangleNo = getRectangleNo(mapData[y, x].Type);
							// Walls are drawn 7 pixels higher with the area that getRectangleNo
							// returns.
							if(isWall(y, x)) {
								dgDevice.DrawTexture(objectTexture, rectangleNo, drawX, drawY - 7, Color.White);
							}else if(isBlock(y, x)) {
								// 動く（消える）ブロック

								// 移動時で動かす
								if(mapData[y, x].State == MapTipState.MoveRight) {
									// A sliding block's Count runs from 0 to 7 before moveBlock
									// resolves it, so the offset reaches 28 pixels and then jumps
									// to the next cell.
									xMove = mapData[y, x].Count * 4;
								}
								else if(mapData[y, x].State == MapTipState.MoveLeft) {
									xMove = -mapData[y, x].Count * 4;
								}
								else if(mapData[y, x].State == MapTipState.MoveDown) {
									yMove = mapData[y, x].Count * 4;
								}
								else if(mapData[y, x].State == MapTipState.MoveUp) {
									yMove = -mapData[y, x].Count * 4;
								}

								// 動きに応じて描画処理
								if(mapData[y, x].State == MapTipState.Disappear) {
									// moveBlock replaces a fading tile once its Count reaches 32,
									// so the drawn Count stays at 31 or less and the alpha stays
									// between 255 and 7.
									dgDevice.DrawTexture(objectTexture, rectangleNo, drawX + xMove, drawY + yMove - 7, Color.FromArgb(255 - mapData[y, x].Count * 8, 255, 255, 255));
								}
								else if(mapData[y, x].State == MapTipState.Fall) {
									// 落下エフェクト
									// ここから
									// 再利用のために一時的に行う
									int fallNo = 10;
									// For the first 10 counts the block sinks: its area is cropped
									// from the bottom and shifted down by 39 × Count / 10 pixels.
									// At Count 5 it is 19 pixels down and 19 pixels shorter.
									if(mapData[y, x].Count < fallNo) {
										int moveFallBlock = 39 * mapData[y, x].Count / fallNo;
										Rectangle rectangle = objectTexture.Area[rectangleNo];
										// Areas 28 and 29 are scratch areas, rewritten on every
										// use, so they hold only what the current draw call needs.
										objectTexture.SetArea(29, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height - moveFallBlock);
										dgDevice.DrawTexture(objectTexture, 29, drawX, drawY + moveFallBlock - 7, Color.White);
									}
									else {
										// After the sink, two floor strips of width 16 × (Count -
										// 9) / 6 grow in from both edges: 2 pixels each at Count
										// 10, and 16 pixels each, closing the cell, at Count 15.
										int widthNum = 16 * (mapData[y, x].Count + 1 - fallNo) / 6;
										Rectangle rectangle;
										if((y + x) % 2 != 0) {
											rectangle = objectTexture.Area[10];
										}
										else {
											rectangle = objectTexture.Area[8];
										}
										objectTexture.SetArea(28, rectangle.X + (16 - widthNum), rectangle.Y, widthNum, rectangle.Height);
										objectTexture.SetArea(29, rectangle.X + 16, rectangle.Y, widthNum, rectangle.Height);
										dgDevice.DrawTexture(objectTexture, 28, drawX, drawY, Color.White);
										dgDevice.DrawTexture(objectTexture, 29, drawX + 32 - widthNum, drawY, Color.White);
									}
									// ここまで
								}
								else {
									dgDevice.DrawTexture(objectTexture, rectangleNo, drawX + xMove, drawY + yMove - 7, Color.White);
								}
							}

							// 自キャラの描画
							if(player.X == x && player.Y == y) {
								// In the clear state, the normal sprite sheet is swapped for the
								// 13-frame clear pose.
								if(gameState != GameState.Clear) {
									rectangleNo = getPlayerRectangleNo();
									dgDevice.DrawTexture(charaTexture, rectangleNo, drawPlayerX + 16 - scrollX, drawPlayerY - scrollY + 23 - 7, Color.White);
								}
								else {
									// gameCount holds the fanfare position here, so the pose
									// advances every 160 units of reported playback time and holds
									// on the last frame.
									rectangleNo = gameCount / 160;	// 各矩形に何秒停まるか
									if(rectangleNo >= 13) {
										rectangleNo = 12;
									}
									// The clear frames are 45 pixels tall, 6 more than the normal
									// 39, so they are drawn 6 pixels higher to keep the feet in
									// place.
									dgDevice.DrawTexture(charaTexture2, rectangleNo, drawPlayerX + 16 - scrollX, drawPlayerY - scrollY + 23 - 7 - 6, Color.White);
								}
							}
						}
					}
				}
			}
		}

		// キックエフェクト等の描画
		private void drawBlockThird() {
			// The effects pass runs after all raised sprites so that kick and vanish effects sit
			// on top of neighbouring rows.
			int drawX;
			int drawY;
			int xMove;
			int yMove;
			int rectangleNo = 0;
			for(int y = 0; y < sizeY; y++) {
				if(calcDrawYAndDrawCheck(y, out drawY)) {
					for(int x = 0; x < sizeX; x++) {
						if(calcDrawXAndDrawCheck(x, out drawX)) {
							xMove = 0;
							yMove = 0;
							// 画像反映
							if(mapData[y, x].KickEffect.InEffect) {
								// The effect is shifted 8 pixels back toward the kicker, and the
								// base sheet follows the kick order left 0, right 3, up 6, down 9.
								switch(mapData[y, x].KickEffect.Direction) {
								case InputData.Right:
									xMove = -8;
									rectangleNo = 3;
									break;
								case InputData.Left:
									xMove = 8;
									rectangleNo = 0;
									break;
								case InputData.Down:
									yMove = -8;
									rectangleNo = 9;
									break;
								case InputData.Up:
									yMove = 8;
									rectangleNo = 6;
									break;
								}
								// size対応
								if(mapData[y, x].KickEffect.Size == KickEffectSize.Normal) {
									rectangleNo += 1;
								}
								else if(mapData[y, x].KickEffect.Size == KickEffectSize.Big) {
									rectangleNo += 2;
								}
								// KickEffect.Count is the frame id, 0 to 15. While dashing it
								// advances by 4, so only every fourth frame is shown.
								dgDevice.DrawTexture(kickTexture[rectangleNo], mapData[y, x].KickEffect.Count, drawX + xMove, drawY + yMove, Color.White);
							}

							// エフェクト
							if(mapData[y, x].State == MapTipState.Disappear) {
								// The 64-pixel vanish sprite is centred on the 32-pixel tile by
								// the -16 shift, and the tile's fade Count (0 to 31) picks one of
								// the 32 effect cells.
								dgDevice.DrawTexture(blockEffectTexture, mapData[y, x].Count, drawX + xMove - 16, drawY + yMove - 16, Color.White);
							}
						}
					}
				}
			}
		}

		// Property通り
		private int getRectangleNo(MapTipType type) {
			// These values must match the area ids registered in initTexture and initTexture_Jazz.
			switch(type) {
			case MapTipType.Floor:
				return 10;
			case MapTipType.Floor2:
				return 8;
			case MapTipType.Wall:
				return 11;
			case MapTipType.Wall0:
				return 7;
			case MapTipType.Hole:
				return 12;
			case MapTipType.Red2:
				return 13;
			case MapTipType.Blue2:
				return 14;
			case MapTipType.Yellow2:
				return 15;
			case MapTipType.Green2:
				return 16;
			case MapTipType.Red3:
				return 17;
			case MapTipType.Blue3:
				return 18;
			case MapTipType.Yellow3:
				return 19;
			case MapTipType.Green3:
				return 20;
			case MapTipType.Red4:
				return 21;
			case MapTipType.Blue4:
				return 22;
			case MapTipType.Yellow4:
				return 23;
			case MapTipType.Green4:
				return 24;
			// 加工済み壁
			case MapTipType.Wall2:
				return 30;
			case MapTipType.Wall3:
				return 31;
			case MapTipType.Wall4:
				return 32;
			case MapTipType.Wall5:
				return 33;
			case MapTipType.Wall6:
				return 34;
			case MapTipType.Wall7:
				return 35;
			case MapTipType.Wall8:
				return 36;
			case MapTipType.Wall9:
				return 37;
			// Goal and every other unlisted type return -1. drawBlockSecond only uses the result
			// for wall and block tiles, so -1 is never drawn.
			default:
				return -1;
			}
		}

		// プレイヤー描画のための矩形ナンバーを取得する
		private int getPlayerRectangleNo() {
			// The base follows the nine-frame blocks set up in initTexture: down 0, up 9, right
			// 18, and any other facing 27.
			int rectangleNo = 0;
			
			if(player.Direction == InputData.Down) {
				rectangleNo = 0;
			}
			else if(player.Direction == InputData.Up) {
				rectangleNo = 9;
			}
			else if(player.Direction == InputData.Right) {
				rectangleNo = 18;
			}
			else {
				rectangleNo = 27;
			}

			// キックとステイを行う場合は以下加算
			if(player.State == MapTipState.Kick) {
				// The kick pose steps through offsets 6, 7 and 8 at Counts 0–5, 6–7 and 8–9, so
				// the middle frame coincides with the launch at Count 8.
				if(player.Count < 6) {
					rectangleNo += 6;
				}
				else if(player.Count < 8) {
					rectangleNo += 7;
				}
				else if(player.Count < 10) {
					rectangleNo += 8;
				}
			}
			else if((player.State == MapTipState.MoveRight) ||
				 	(player.State == MapTipState.MoveLeft) ||
					(player.State == MapTipState.MoveDown) ||
					(player.State == MapTipState.MoveUp) ||
					(player.Count < 4)) {
				// 移動時のみステイ矩形
				rectangleNo += 3;

				// キャラステイ処理
				switch(player.AnimationCount / 4 % 4) {
				// Walking cycles the frames base, +1, base, +2, changing every 4 frames of
				// AnimationCount.
				case 1:
					rectangleNo += 1;
					break;
				case 3:
					rectangleNo += 2;
					break;
				}
			}
			else {
				// ステイ状態
				int sa;
				// モチーフによって待ち時間変更
				if(motif == Motif.Jazz){
					// The idle frames use the same step pattern at a motif-specific rate. In the
					// Future motif, AnimationCount 10 gives 10000 / 2903 = 3, so the frame is base
					// + 2.
					sa = player.AnimationCount * 1000 / 5000 % 4;
				}else if(motif == Motif.Europe){	// 準拠 140BPM
					sa = player.AnimationCount * 1000 / 4167 % 4;
				}else if(motif == Motif.Japan){		// 準拠 132BPM
					sa = player.AnimationCount * 1000 / 4500 % 4;
				}else {	// 未来 準拠 166BPM
					sa = player.AnimationCount * 1000 / 2903 % 4;
				}

				switch(sa) {
				case 1:
					rectangleNo += 1;
					break;
				case 3:
					rectangleNo += 2;
					break;
				}
			}
			return rectangleNo;
		}

		// 枠描画処理
		private void drawFrame(){
		    int up, down;
			// Scroll mode draws the border from areas 2 and 3 instead of 0 and 1, so the player
			// can see that the free camera is active.
			if(gameState == GameState.Scroll){
				up = 2;
				down = 3;
			}else{ 
			    up = 0;
				down = 1;
			}
			// The horizontal strip is drawn at y = 0 and y = 464, and the vertical strip at x = 0
			// and x = 464, around the 448-pixel view.
			dgDevice.DrawTexture(frameTexture, up, 0, 0, Color.White);
			dgDevice.DrawTexture(frameTexture, up, 0, 464, Color.White);
			dgDevice.DrawTexture(frameTexture, down, 0, 16, Color.White);
			dgDevice.DrawTexture(frameTexture, down, 464, 16, Color.White);
		}

		// メニュー描画
		private void drawMenu() {
			// The menu box is 320 × 200 at (80, 120), and the entries are 50 pixels apart inside
			// the 16-pixel frame.
			int menuXInc = 80;
			int menuYInc = 120;
			int menuXWindowSize = 320;
			int menuYWindowSize = 200;
			int menuFrameSize = 16;
			int xTextDecision = 3;
			int yTextDecision = 20;
			
			// A half-transparent black box dims the play field behind the menu.
			dgDevice.DrawBox(menuXInc, menuYInc, menuXWindowSize, menuYWindowSize, Color.FromArgb(128, 0, 0, 0));
			
			string[] menuString = {"Continue", "ReStart", "StageSelect"};

			dgDevice.DrawTexture(frameTexture, 4, menuXInc, menuYInc, Color.White);
			dgDevice.DrawTexture(frameTexture, 5, menuXInc, menuYInc + menuFrameSize, Color.White);
			dgDevice.DrawTexture(frameTexture, 4, menuXInc, menuYInc + menuYWindowSize, Color.White);
			dgDevice.DrawTexture(frameTexture, 5, menuXInc + menuXWindowSize - menuFrameSize, menuYInc + menuFrameSize, Color.White);

			Color menuColor;
			// The selected entry is drawn in white and the others in dark red.
			for(int i = 0; i < menuString.Length; i++) {
				if(i == menuSelect) {
					menuColor = Color.White;
				}
				else {
					menuColor = Color.FromArgb(96, 0, 0);
				}
				dgDevice.DrawString(font, menuString[i],
							menuXInc + menuFrameSize + xTextDecision, menuYInc + menuFrameSize + yTextDecision + 50 * i, 0, menuColor);
			}
		}

		// ヘルプ描画
		private void drawHelp(){
			int xAmount = 40;
			int yAmount = 40;
			dgDevice.DrawTexture(helpTexture, 0, xAmount, yAmount, Color.White);
			// The colour changes every 30 help frames. Adding 0–3 to Red2, Red3 and Red4 relies on
			// each size's four colours being consecutive in the enum.
			int no = gameCount / 30 % 4;
			dgDevice.DrawTexture(objectTexture, getRectangleNo(MapTipType.Red2 + no), 215, 350, Color.White);
			dgDevice.DrawTexture(objectTexture, getRectangleNo(MapTipType.Red3 + no), 280, 350, Color.White);
			dgDevice.DrawTexture(objectTexture, getRectangleNo(MapTipType.Red4 + no), 348, 350, Color.White);
		}

		// 右枠描画
		private void drawRightObject(){
			// 下地描画
			dgDevice.DrawTexture(rightBackGround, 480, 0, Color.White);

			// 文字描画
			if(stageNum < 10) {
				// One- and two-digit stage numbers are laid out differently so that "Stage" and
				// the number both fit the 160-pixel panel.
				dgDevice.DrawString(font, "Stage" + stageNum.ToString(), 485, 80, 0, Color.White);
			}
			else {
				dgDevice.DrawString(font, "Stage", 480, 40, 0, Color.White);
				dgDevice.DrawString(font, stageNum.ToString(), 580, 80, 0, Color.White);
			}
			// For stageLevel 0 to 3, this draws area 10 to 13; editor stages (-1) show "Debug"
			// instead.
			if(stageLevel != -1) {
				dgDevice.DrawTexture(rightObject, stageLevel + 10, 480, 120, Color.White);
			}
			else {
				dgDevice.DrawString(font, "Debug", 490, 150, 0, Color.FromArgb(96, 0, 0));
			}

			// The specific-block goal draws the target block sprite next to its caption.
			switch(clearCondition) {
			case ClearCondition.ArriveGoal:
				dgDevice.DrawTexture(rightObject, 0, 482, 200, Color.White);
				break;
			case ClearCondition.DisappearAllBlocks:
				dgDevice.DrawTexture(rightObject, 1, 485, 204, Color.White);
				break;
			case ClearCondition.DisappearSpecificBlocks:
				dgDevice.DrawTexture(objectTexture, getRectangleNo(clearConditionBlockType), 515, 200, Color.White);
				dgDevice.DrawTexture(rightObject, 2, 483, 200, Color.White);
				break;
			}

			dgDevice.DrawTexture(rightObject, 14, 480, 160, Color.White);

			dgDevice.DrawTexture(frameTexture, 6, 480, 300, Color.White);
		}

		// アンドゥ用情報保持
		private void SetUndo() {
			// The snapshot covers the tiles, the scroll, the player position, animation and
			// facing, and the recording up to and including the kick character appended on this
			// frame.
			UndoData undo = new UndoData(mapData, sizeY, sizeX);
			undo.ScrollX = scrollX;
			undo.ScrollY = scrollY;
			undo.PlayerX = player.X;
			undo.PlayerY = player.Y;
			undo.PlayerAnimationCount = player.AnimationCount;
			undo.PlayerDirection = player.Direction;
			undo.MoveString = string.Copy(moveString);
			undoStack.Push(undo);

			// UndoNum以上になったら、情報は削除
			if(undoStack.Count > UndoNum) {
				// Stack.ToArray lists the newest entry first. Pushing entries 9 down to 0 rebuilds
				// the stack with the newest on top and drops the oldest; with 11 entries, the 10
				// newest remain.
				object[] backup = undoStack.ToArray();
				undoStack.Clear();
				for(int i = 0; i < UndoNum; i++) {
					undoStack.Push(backup[(UndoNum - 1) - i]);
				}
			}
		}

		// アンドゥ実装部分
		private void Undo() {
			// An empty stack makes the key do nothing, with no sound.
			if(undoStack.Count == 0) {
				return;
			}
			// Only one level is undone per key press, and the snapshot is discarded.
			UndoData undo = (UndoData)undoStack.Pop();
			for(int i = 0; i < sizeY; i++) {
				for(int j = 0; j < sizeX; j++) {
					mapData[i, j].Type = undo.MapTip[i, j].Type;
					mapData[i, j].State = undo.MapTip[i, j].State;
					mapData[i, j].Count = undo.MapTip[i, j].Count;
					mapData[i, j].KickEffect.InEffect = undo.MapTip[i, j].KickEffect.InEffect;
					mapData[i, j].KickEffect.Count = undo.MapTip[i, j].KickEffect.Count;
					mapData[i, j].KickEffect.Direction = undo.MapTip[i, j].KickEffect.Direction;
					mapData[i, j].KickEffect.Size = undo.MapTip[i, j].KickEffect.Size;
				}
			}
			scrollX = undo.ScrollX;
			scrollY = undo.ScrollY;
			player.X = undo.PlayerX;
			player.Y = undo.PlayerY;
			player.AnimationCount = undo.PlayerAnimationCount;
			moveString = string.Copy(undo.MoveString);
			// Removing the last character drops the kick that this snapshot was taken for, so the
			// recording continues as if the kick never happened.
			moveString = moveString.Remove(moveString.Length - 1);
			// A kick that was still under way is cancelled, and beforeKick is re-armed so the next
			// kick can launch a block.
			player.State = MapTipState.Normal;
			beforeKick = true;

			// SEを鳴らす
			sePlay(SE.Undo);
		}

		// ステージを最初から始める

		private void reStart() {
			// BGMを最初から始める
			Vox.Seek(bgmID, 0);

			// The tile types come from startData, and every state, counter and kick effect is
			// reset, so no slide, fall or fade survives a restart.
			for(int i = 0; i < sizeY; i++) {
				for(int j = 0; j < sizeX; j++) {
					mapData[i, j].Type = startData.MapTipType[i, j];
					mapData[i, j].State = MapTipState.Normal;
					mapData[i, j].Count = 0;
					mapData[i, j].KickEffect.InEffect = false;
					mapData[i, j].KickEffect.Count = 0;
					mapData[i, j].KickEffect.Direction = InputData.None;
					mapData[i, j].KickEffect.Size = KickEffectSize.Normal;
				}
			}
			player.X = startData.PlayerX;
			player.Y = startData.PlayerY;
			player.AnimationCount = 0;
			player.Direction = InputData.Down;
			player.State = MapTipState.Normal;
			beforeKick = true;
			// A replay rewinds its cursor and keeps the script; live play starts a new recording.
			if(inReplay){
				moveStringCount = 0;
			}else{
				moveString = "";
			}
			// Old snapshots refer to the abandoned attempt, so they are cleared.
			undoStack.Clear();
		}

		// SE再生メソッド
		private void sePlay(SE seType) {
			// The buffer is stopped and rewound before playing, so retriggering a sound restarts
			// it instead of being ignored while it still plays.
			soundBuffer[(int)seType].Stop();
			soundBuffer[(int)seType].SetCurrentPosition(0);
			soundBuffer[(int)seType].Play(0, BufferPlayFlags.Default);
		}

		// ブロックの種類に応じて移動SEを再生
		private void sePlayMove(MapTipType blockType) {
			// The three size bands use separate sounds. These range tests depend on each size's
			// four colours being consecutive in the enum.
			if(blockType >= MapTipType.Red2 && blockType <= MapTipType.Green2) {
				sePlay(SE.Move1);
			}
			else if(blockType >= MapTipType.Red3 && blockType <= MapTipType.Green3) {
				sePlay(SE.Move2);
			}
			else if(blockType >= MapTipType.Red4 && blockType <= MapTipType.Green4) {
				sePlay(SE.Move3);
			}
		}

		// ブロックの種類に応じて消滅SEを再生
		private void sePlayDisappear(MapTipType blockType) {
			// This uses the same size bands as sePlayMove, picking the vanish sound for the
			// group's block size.
			if(blockType >= MapTipType.Red2 && blockType <= MapTipType.Green2) {
				sePlay(SE.Disappear1);
			}
			else if(blockType >= MapTipType.Red3 && blockType <= MapTipType.Green3) {
				sePlay(SE.Disappear2);
			}
			else if(blockType >= MapTipType.Red4 && blockType <= MapTipType.Green4) {
				sePlay(SE.Disappear3);
			}
		}

		// すべてのサウンドを停止
		public void StopSound() {
			// Both Vox handles are paused before release.
			Vox.Pause(bgmID);
			Vox.Release(bgmID);
            Vox.Pause(fanfareID);
            Vox.Release(fanfareID);
			// Slots that initSound never filled are skipped.
			for(int i = 0; i < soundBuffer.Length; i++) {
				if(soundBuffer[i] != null) {
					soundBuffer[i].Dispose();
				}
			}
		}

		// シーンが非アクティブになった時のイベントハンドラ
		public override void OnLost(object context) {

		}
	}
}
