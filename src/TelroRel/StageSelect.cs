/**
 * <file overview: ステージのレベル・ステージ選択画面を定義して、実際の処理を行います。  />
 * <file dependency: StageSelect.cs  />
 */

using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;
using MyUtil;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.Direct3D;
using scn_tst.scene;
namespace TelroRel
{
   /// <summary>
   /// ステージ選択シーンです。
   /// </summary>
   public class StageSelect : SceneBase, IDisposable
   {
     /// <summary>
     /// Stages are laid out on a grid five across and four down, so a cursor slot splits into row =
     /// slot / 5 and column = slot % 5; for example, slot 13 is row 2, column 3. Movement, number
     /// drawing and cursor drawing all use this split, so these two constants must match
     /// StagePerPage.
     /// </summary>
     private const int HorizontalStage = 5;
     private const int VerticalStage = 4;
     #region Variable
       /// <summary>
       /// Each member is an area index that Initialize registers on textureSet with SetArea.
       /// LevelEasy through LevelHell are consecutive, so subtracting LevelEasy gives the level
       /// index 0 to 3 used for stageLists_, LevelPos and selectedLevel_. NumZero through NumNine
       /// are also consecutive, so DrawNumber reaches a digit's area by adding its value to
       /// NumZero.
       /// </summary>
       private enum TextureRegion
     {
       Bg = 0,
       Character,
       ChooseLevel,
       WindowLarge,
       WindowSmall,
       ChooseStage,
       LevelEasy,
       LevelNormal,
       LevelHard,
       LevelHell,
       NumZero,
       NumOne,
       NumTwo,
       NumThree,
       NumFour,
       NumFive,
       NumSix,
       NumSeven,
       NumEight,
       NumNine,
       Checkmark,
       MsgNextPage,
       MsgPrevPage,
       MsgBackToLevelSelect,
       DummyCursor
     }

     /// <summary>
     /// textureSet is one sheet holding the background, windows, labels, digits, the checkmark and
     /// the menu texts. textureCursor holds the animated cursor frames drawn at both ends of a
     /// selection.
     /// </summary>
     private DGTexture textureSet;
     private DGTexture textureCursor;
     
     private const string defaultThumbnail = @"./data/thumb_default.png";
     /// <summary>
     /// The thumbnail texture is created once with a single 226×130 area. ReloadThumbnail then
     /// overwrites its surface in place rather than creating a new texture.
     /// </summary>
     private DGTexture textureThumbnail;

     private int voxBGM;

     /// <summary>
     /// Each sound is replayed with Stop, SetCurrentPosition(0) and Play, so a fast repeat restarts
     /// it from the beginning instead of being ignored while it is still playing.
     /// </summary>
     private SecondaryBuffer sbCursor;
     private SecondaryBuffer sbDecide;
     private SecondaryBuffer sbCancel;
     private SecondaryBuffer sbPage;

     /// <summary>
     /// The state starts as LevelSelect, the enum's first value, because Initialize never assigns
     /// it. OnMove and OnDraw both dispatch on it.
     /// </summary>
     private InnerState state_;
     /// <summary>
     /// The level index runs from 0 to 3 as a 2×2 grid: 0 is top-left (easy), 1 top-right (normal),
     /// 2 bottom-left (hard) and 3 bottom-right (hell). It indexes stageLists_ and is handed on as
     /// sc.Difficulty.
     /// </summary>
     private int selectedLevel_;
     /// <summary>
     /// The page index is zero-based. maxPage_ holds the number of pages, so the last valid page is
     /// maxPage_ - 1.
     /// </summary>
     private int currentPage_;
     private int maxPage_;
     /// <summary>
     /// A value of 0 means the cursor is on the stage grid, and 1 means it is on the bottom menu
     /// row.
     /// </summary>
     private int cursorBlock_;
     /// <summary>
     /// Menu item 0 returns to level select, 1 goes to the next page and 2 to the previous page.
     /// maxMenu_ is the highest item index.
     /// </summary>
     private int menuCursor_;
     private int maxMenu_;
     /// <summary>
     /// maxStage_ holds the number of stages in the chosen level's list. Grid movement and drawing
     /// treat any index at or above it as an empty slot.
     /// </summary>
     private int maxStage_;
     /// <summary>
     /// The animation frame runs from 0 to 5. The left half of the cursor uses textureCursor area
     /// cursorState_, and the right half uses cursorState_ + 6.
     /// </summary>
     private int cursorState_;
     /// <summary>
     /// This holds the tick count of the last frame advance. Both draw paths compare against it to
     /// step cursorState_ roughly every 166 ms.
     /// </summary>
     private int prevTick_;

     /// <summary>
     /// The slot within the current page runs from 0 to StagePerPage - 1. StageIndex adds the page
     /// offset to it.
     /// </summary>
     private int stageCursor_;
     /// <summary>
     /// This records whether the lists came from the encrypted package or from plain files, so that
     /// WritebackStageLists writes back to the same kind of source.
     /// </summary>
     private bool useListPackage;

     private bool closing;

     /// <summary>
     /// Closing is drawn like StageSelect but accepts no input. It only waits for the decide sound
     /// to finish before switching scenes.
     /// </summary>
     enum InnerState
     {
       LevelSelect,
       StageSelect,
       Closing
     }

     /// <summary>
     /// These names serve both as file names under ListPath and as entry names inside the package,
     /// in the order easy, normal, hard, hell that stageLists_ uses.
     /// </summary>
     const string    EasyListName    = @"easy.sl";
     const string    NormalListName  = @"normal.sl";
     const string    HardListName    = @"hard.sl";
     const string    HellListName    = @"hell.sl";

     /// <summary>
     /// Whether this package file exists decides which source InitializeStageLists reads the lists
     /// from.
     /// </summary>
     const string    StagePackPath   = @"./dat/stage.list";
     const string    ListPath        = @"./dat/";

     private Point CharacterPos;
     private Point WindowPos;
     private Point CommentPos;
     private Point[] LevelPos;
     private Point CursorPos;
     private int levWidth;

     /// <summary>
     /// There are four lists indexed by level, from 0 for easy to 3 for hell, each in the order its
     /// list file gives.
     /// </summary>
     private List<StageEntry>[] stageLists_;
     /// <summary>
     /// cmap_ is the clear record the grid consults for checkmarks. It is built after the lists so
     /// that it can be seeded from their flags.
     /// </summary>
     private ClearMap cmap_;

     /// <summary>
     /// ClearMap keeps the set of cleared stage file names as dictionary keys, where every value is
     /// 0 and only the keys matter. It persists that set as DES-encrypted ASCII lines in a file.
     /// </summary>
     class ClearMap
     {
       private string  mapfilename_;
       private Dictionary<string, int>   dic_ = new Dictionary<string, int>();

       /// <summary>
       /// An existing map file takes precedence and the lists' Cleared flags are ignored. Without
       /// the file, the set is seeded from those flags and written out at once, so the next run
       /// loads it from the file.
       /// </summary>
       public ClearMap(string mapfilename, List<StageEntry>[] stagelists)
       {
         mapfilename_ = mapfilename;
         
         if (File.Exists(mapfilename) == true)
         {
           LoadClearDataFromFile();
         }
         else
         {
           LoadClearDataFromStageList(stagelists);
           OutputClearData();
         }
       }

       /// <summary>
       /// Adding marks a stage as cleared and removing unmarks it. The file is rewritten only when
       /// membership actually changes, so repeating the same call costs no disk write.
       /// </summary>
       public void SetCleared(string stagefilename, bool cleared)
       {
         bool changed = false;

         if (cleared == true)
         {
           if (dic_.ContainsKey(stagefilename) == false)
           {
             dic_.Add(stagefilename, 0);
             changed = true;
           }
         }
         else
         {
           if (dic_.ContainsKey(stagefilename) == true)
           {
             dic_.Remove(stagefilename);
             changed = true;
           }
         }

         if (changed == true) OutputClearData();
       }
       public bool isCleared(string stagefilename)
       {
         return dic_.ContainsKey(stagefilename);
       }

       /// <summary>
       /// The file is decrypted with a fixed key and IV and read one stage file name per line.
       /// Because Add throws on a repeated key, every line must be distinct.
       /// </summary>
       private void LoadClearDataFromFile()
       {
         DESCryptoServiceProvider    des = new DESCryptoServiceProvider();
         des.Key = Encoding.ASCII.GetBytes("CHANGEME");
         des.IV = Encoding.ASCII.GetBytes("CHANGEME");

         FileStream                  fs  = new FileStream(mapfilename_, FileMode.Open, FileAccess.Read);
         ICryptoTransform            ict = des.CreateDecryptor();
         CryptoStream                cs  = new CryptoStream(fs, ict, CryptoStreamMode.Read);
         StreamReader                sr  = new StreamReader(cs);

         // Old entries are cleared first so that the file fully replaces the in-memory set.
         dic_.Clear();
         while (true)
         {
           string s  = sr.ReadLine();
           // ReadLine returns null at the end of the decrypted text, which ends the loop.
           if (s == null) break;
           dic_.Add(s, 0);
         }

         sr.Close();
         cs.Close();
         fs.Close();
       }
       /// <summary>
       /// Only entries flagged Cleared are added. A stage file flagged in two lists would be added
       /// twice, and Add throws on that.
       /// </summary>
       private void LoadClearDataFromStageList(List<StageEntry>[] sl)
       {
         dic_.Clear();
         foreach (List<StageEntry> l in sl)
         {
           foreach (StageEntry se in l)
           {
             if (se.Cleared == true)
             {
               dic_.Add(se.StageFile, 0);
             }
           }
         }
       }

       /// <summary>
       /// The keys are joined with "\n", encoded as ASCII, encrypted and written over the map file,
       /// since FileMode.Create truncates it. The result is the format LoadClearDataFromFile reads
       /// back.
       /// </summary>
       private void OutputClearData()
       {
         string buf = "";
         foreach (KeyValuePair<string, int> k in dic_)
         {
           buf += k.Key + "\n";
         }
         {
           FileStream                  fs  = new FileStream(mapfilename_, FileMode.Create, FileAccess.Write);
           {
             DESCryptoServiceProvider    des = new DESCryptoServiceProvider();
             des.Key = Encoding.ASCII.GetBytes("CHANGEME");
             des.IV = Encoding.ASCII.GetBytes("CHANGEME");
             {
               ICryptoTransform            ict = des.CreateEncryptor();
               {
                 CryptoStream cs = new CryptoStream(fs, ict, CryptoStreamMode.Write);
                 {
                   byte[] b = Encoding.ASCII.GetBytes(buf);
                   cs.Write(b, 0, b.Length);
                   // Closing the CryptoStream writes the final padded block, so it has to happen
                   // before the FileStream is closed.
                   cs.Close();
                   fs.Close();
                 }
               }
             }
           }
         }
       }
     }

     /// <summary>
     /// StageEntry is one line of a stage list: the stage file, its thumbnail file, and whether the
     /// line marked it as cleared.
     /// </summary>
     class StageEntry
     {
       private string stageFile_;
       private string thumbnailFile_;
       private bool cleared_;

       public StageEntry(string sf, string tf, bool cl)
       {
         stageFile_ = sf;
         thumbnailFile_ = tf;
         cleared_ = cl;
       }
       public string StageFile
       {
         get { return stageFile_; }
       }
       public string ThumbnailFile
       {
         get { return thumbnailFile_; }
       }
       public bool Cleared
       {
         get { return cleared_; }
         set { cleared_ = value; }
       }
     }

     private int StageIndex
     {
       get
       {
         // Pages hold 20 stages, 5 across and 4 down. For example, page 1 with cursor 3 is stage
         // index 23. StagePerPage must stay equal to HorizontalStage × VerticalStage.
         return (currentPage_ * StagePerPage) + stageCursor_;
       }
     }
     #endregion

    #region Property
     /// <summary>
     /// StagePerPage is fixed at 20, which equals HorizontalStage × VerticalStage.
     /// </summary>
     private int StagePerPage
     {
       get { return 20; }
     }
    #endregion
    
    #region Method
     /// <summary>
     /// These are cached copies of MainForm's volume levels. checkVolume compares them every frame
     /// and reapplies the volumes on any change.
     /// </summary>
     private int bgmVolume;
     private int seVolume;

     /// <summary>
     /// シーンを初期化します。
     /// </summary>
     /// <param name="context">コンテキストオブジェクトです。</param>
     public override void Initialize(object context)
     {
       // コンテキストオブジェクトをキャスト。
       SceneContext sc = (SceneContext)context;
   #region StageSelectInitialize
       // テクスチャーの読み込み。
       textureSet = new DGTexture(@"./image/ssel.png", Color.FromArgb(255, 0, 255), 30);
       // The cursor sheet is given 12 frames: 0 to 5 for the left half and 6 to 11 for the right
       // half, matching cursorState_ and cursorState_ + 6.
       textureCursor = new DGTexture(@"./image/houki3.png", Color.FromArgb(255, 0, 255), 12);
       textureThumbnail = new DGTexture(@"./image/thumb_default.png", Color.FromArgb(255, 0, 255), 1);

       // リソースのブロック化。
       /* テクスチャに描かれるブロックの初期化 */
       textureSet.SetArea((int)TextureRegion.Bg, 0, 0, 640, 480);
       // These areas cut the window, the heading labels and the character out of textureSet. Their
       // sizes are the source sizes, and some are stretched when drawn.
       textureSet.SetArea((int)TextureRegion.WindowLarge, 0, 490, 570, 93);
       textureSet.SetArea((int)TextureRegion.WindowSmall, 15, 847, 376, 93);
       textureSet.SetArea((int)TextureRegion.ChooseLevel, 25, 595, 442, 52);
       textureSet.SetArea((int)TextureRegion.ChooseStage, 70, 805, 300, 29);
       textureSet.SetArea((int)TextureRegion.Character, 0, 652, 128, 136);

       // The four level labels are 200×50 areas stacked in one column. Their order must follow the
       // enum so that LevelEasy + i draws level i.
       textureSet.SetArea((int)TextureRegion.LevelEasy, 640, 0, 200, 50);
       textureSet.SetArea((int)TextureRegion.LevelNormal, 640, 50, 200, 50);
       textureSet.SetArea((int)TextureRegion.LevelHard, 640, 100, 200, 50);
       textureSet.SetArea((int)TextureRegion.LevelHell, 640, 150, 200, 50);

       textureSet.SetArea((int)TextureRegion.DummyCursor, 400, 924, 250, 100);

       // The digit glyphs are 25 px wide, placed side by side from x 640. DrawNumber steps 26 px
       // between them.
       textureSet.SetArea((int)TextureRegion.NumZero, 640, 443, 25, 37);
       textureSet.SetArea((int)TextureRegion.NumOne, 665, 443, 25, 37);
       textureSet.SetArea((int)TextureRegion.NumTwo, 690, 443, 25, 37);
       textureSet.SetArea((int)TextureRegion.NumThree, 715, 443, 25, 37);
       textureSet.SetArea((int)TextureRegion.NumFour, 740, 443, 25, 37);
       textureSet.SetArea((int)TextureRegion.NumFive, 765, 443, 25, 37);
       textureSet.SetArea((int)TextureRegion.NumSix, 790, 443, 25, 37);
       textureSet.SetArea((int)TextureRegion.NumSeven, 815, 443, 25, 37);
       textureSet.SetArea((int)TextureRegion.NumEight, 840, 443, 25, 37);
       textureSet.SetArea((int)TextureRegion.NumNine, 865, 443, 25, 37);

       textureSet.SetArea((int)TextureRegion.Checkmark, 655, 273, 27, 26);
       textureSet.SetArea((int)TextureRegion.MsgNextPage, 652, 320, 105, 26);
       textureSet.SetArea((int)TextureRegion.MsgPrevPage, 652, 354, 105, 26);
       textureSet.SetArea((int)TextureRegion.MsgBackToLevelSelect, 652, 389, 168, 26);

       // The frames are taken from 64×64 cells. Left frames 0–2 come from the column at x 0 and
       // 3–5 from x 128; right frames 6–8 from x 64 and 9–11 from x 192. For example, frame 4
       // pairs area 4 at (128,64) with area 10 at (192,64).
       textureCursor.SetArea(0, 0, 0, 64, 64);
       textureCursor.SetArea(1, 0, 64, 64, 64);
       textureCursor.SetArea(2, 0, 128, 64, 64);
       textureCursor.SetArea(3, 128, 0, 64, 64);
       textureCursor.SetArea(4, 128, 64, 64, 64);
       textureCursor.SetArea(5, 128, 128, 64, 64);
       
       textureCursor.SetArea(6, 64, 0, 64, 64);
       textureCursor.SetArea(7, 64, 64, 64, 64);
       textureCursor.SetArea(8, 64, 128, 64, 64);

       textureCursor.SetArea(9, 192, 0, 64, 64);
       textureCursor.SetArea(10, 192, 64, 64, 64);
       textureCursor.SetArea(11, 192, 128, 64, 64);
       
       // The thumbnail area covers the whole 226×130 image that ReloadThumbnail loads into the
       // surface.
       textureThumbnail.SetArea(0, 0, 0, 226, 130);

       /* 使用する座標や幅の初期化 */
       CharacterPos = new Point(14, 8);
       // The comment text is offset from the window's corner by (30, 20), which places it at (174,
       // 40).
       WindowPos = new Point(144, 20);
       CommentPos = new Point(WindowPos.X + 30, WindowPos.Y + 20);
       
       // Each label position is stored at its level index, found by subtracting LevelEasy: Easy
       // and Normal sit on the upper row, Hard and Hell on the lower row.
       LevelPos = new Point[4];
       LevelPos[(int)TextureRegion.LevelEasy - (int)TextureRegion.LevelEasy] = new Point(75, 208);
       LevelPos[(int)TextureRegion.LevelNormal - (int)TextureRegion.LevelEasy] = new Point(347, 208);
       LevelPos[(int)TextureRegion.LevelHard - (int)TextureRegion.LevelEasy] = new Point(75, 324);
       LevelPos[(int)TextureRegion.LevelHell - (int)TextureRegion.LevelEasy] = new Point(347, 324);
       
       // These starting values are replaced each frame by OnMove_LevelSelect according to the
       // selected level.
       levWidth = 205;
       CursorPos = new Point(0, 214);

       /* サウンドの初期化 */   
       voxBGM = Vox.Load(@"./sound/selectbgm.ogg");
       Vox.SetLoop(voxBGM, 9999);

       BufferDescription bd = new BufferDescription();
       bd.ControlVolume = true; // 音量調節有効
       // setVolume assigns Volume to all four buffers, and that needs the ControlVolume flag that
       // is set on the shared description above.
       sbCursor = new SecondaryBuffer(@"./sound/undo.wav", bd, sc.SoundDevice);
       sbDecide = new SecondaryBuffer(@"./sound/menu.wav", bd, sc.SoundDevice);
       sbCancel = new SecondaryBuffer(@"./sound/menuselect.wav", bd, sc.SoundDevice);
       sbPage = new SecondaryBuffer(@"./sound/paper.wav", bd, sc.SoundDevice);


       // This loads all four lists and the clear map. It also reads sc.Difficulty and sc.StageNum
       // from the previous scene.
       InitializeStageLists(sc);

       /* シーンの初期化 */
       maxPage_ = 2;
       maxMenu_ = 2;
       // maxPage_ and maxStage_ are recomputed from the chosen list as soon as a level is
       // confirmed in OnMove_LevelSelect.
       maxStage_ = 29;

       // The animation timer starts here, so the first cursor frame lasts about 166 ms.
       prevTick_ = Environment.TickCount;

       bgmVolume = MainForm.BGMVolume;
       seVolume = MainForm.SEVolume;
       setVolume();

       Vox.Play(voxBGM);
   #endregion
     }

     private void setVolume()
     {
       // For example, bgmVolume 3 gives -4000, and 0 gives -10000 (silent).
       Vox.SetVolume(voxBGM, 2000 * bgmVolume - 10000);
       // A sound-effect level of 0 mutes all four buffers. Otherwise each step below 5 lowers them
       // by 500: at level 5, cursor and decide play at -1000 and cancel and page at -800; at level
       // 2, they play at -2500 and -2300.
       if (seVolume == 0)
       {
         sbCursor.Volume = -10000;
         sbDecide.Volume = -10000;
         sbCancel.Volume = -10000;
         sbPage.Volume = -10000;
       }
       else
       {
         sbCursor.Volume = -1000 - ((5 - seVolume) * 500);
         sbDecide.Volume = -1000 - ((5 - seVolume) * 500);
         sbCancel.Volume = -800 - ((5 - seVolume) * 500);
         sbPage.Volume = -800 - ((5 - seVolume) * 500);
       }
     }

     private void checkVolume()
     {
       // checkVolume is polled from OnMove every frame. Since setVolume recomputes both music and
       // effects, a change to either setting reapplies everything.
       if (seVolume != MainForm.SEVolume)
       {
         seVolume = MainForm.SEVolume;
         setVolume();
       }
       if (bgmVolume != MainForm.BGMVolume)
       {
         bgmVolume = MainForm.BGMVolume;
         setVolume();
       }
     }
     
     /// <summary>
     ///　リソースを開放します。
     /// </summary>
     public void Dispose()
     {
       // Only the music and the four sound buffers are released here. The music is paused before
       // it is deleted.
       Vox.Pause(voxBGM);
       Vox.Delete(voxBGM);

       sbCursor.Dispose();
       sbDecide.Dispose();
       sbCancel.Dispose();
       sbPage.Dispose();
     }

     private void InitializeStageLists(SceneContext sc)
     {
       // There are four slots, in the level order easy, normal, hard, hell.
       stageLists_ = new List<StageEntry>[4];
       // Without the package, each list is read as a plain text file under ListPath.
       if (File.Exists(StagePackPath) == false)
       {
         useListPackage = false;
         stageLists_[0] = LoadStageList(new StreamReader(ListPath + EasyListName));
         stageLists_[1] = LoadStageList(new StreamReader(ListPath + NormalListName));
         stageLists_[2] = LoadStageList(new StreamReader(ListPath + HardListName));
         stageLists_[3] = LoadStageList(new StreamReader(ListPath + HellListName));
       }
       else
       {
         useListPackage = true;

         //Decrypt
         string tempfile   = System.IO.Path.GetTempFileName();
         {
           // The whole package is decrypted with a fixed key and IV into a temporary file.
           // UnPackFile then reads it from there.
           DESCryptoServiceProvider  des = new DESCryptoServiceProvider();
           des.Key = ASCIIEncoding.ASCII.GetBytes("CHANGEME");
           des.IV = ASCIIEncoding.ASCII.GetBytes("CHANGEME");
           // If opening or decrypting fails, a message box is shown and the method returns early.
           // The lists stay null and cmap_ is not created.
           try
           {
             FileStream                fs = new FileStream(StagePackPath, FileMode.Open, FileAccess.Read);
             {
               ICryptoTransform          ict = des.CreateDecryptor();
               {
                 CryptoStream              cs = new CryptoStream(fs, ict, CryptoStreamMode.Read);
                 {
                   StreamWriter              sw = new StreamWriter(tempfile);
                   {
                     StreamReader sr = new StreamReader(cs);

                     sw.Write(sr.ReadToEnd());
                     sw.Flush();
                     sw.Close();
                     fs.Close();
                   }
                 }
               }
             }
           }
           catch (Exception)
           {
             MessageBox.Show("stage.listが見つかりませんでした。", "人生ｵﾜﾀ＼(^o^)／");
             return;
           }
         }

         // UnPackFile takes the decrypted temporary file, and each list is read from the stream it
         // returns for that list's name.
         UnPackFile    upf = new UnPackFile();
       
         upf.UnPack(tempfile);

         stageLists_[0] = LoadStageList(upf.GetStream(EasyListName));
         stageLists_[1] = LoadStageList(upf.GetStream(NormalListName));
         stageLists_[2] = LoadStageList(upf.GetStream(HardListName));
         stageLists_[3] = LoadStageList(upf.GetStream(HellListName));
       }

       // The clear map is built after every list is loaded, so a missing map file can be seeded
       // from the lists' Cleared flags.
       cmap_ = new ClearMap(@"./dat/ya.dat", stageLists_);

       // もし「おまけ」（Easy-0）を開いていた場合は、クリアデータに作り直す。
       if (sc.Difficulty < 0)
       {
         // A negative difficulty -n refers to list n - 1, and StageNum is used directly as an
         // index into it; for example, Difficulty -1 with StageNum 0 marks the first easy stage as
         // cleared. A stage index past the end of the list is reported in a message box instead of
         // stopping the scene.
         try
         {
           cmap_.SetCleared(stageLists_[Math.Abs(sc.Difficulty) - 1][sc.StageNum].StageFile, true);
         }
         catch (ArgumentOutOfRangeException e)
         {
           MessageBox.Show(e.ToString(), @"@ステージリスト再書き出し");
         }
       }
     }
     /// <summary>
     /// Each line is split on commas. Three fields give stage, thumbnail and a cleared number,
     /// where any nonzero value means cleared and an unparsable value counts as 0. Two fields give
     /// a stage that is not cleared. Any other field count is skipped, so "a.stg, a.png, 1" yields
     /// a cleared entry. If any exception occurs, the entries read so far are returned.
     /// </summary>
     private List<StageEntry> LoadStageList(StreamReader sr)
     {
       List<StageEntry> list = new List<StageEntry>();

       try
       {
         string stage = "";
         while ((stage = sr.ReadLine()) != null)
         {
           string[] stageInfo = stage.Split(new char[] { ',' });
           if (stageInfo.Length == 3)
           {
             int            i = 0;
             int.TryParse(stageInfo[2].Trim(), out i);
             list.Add(new StageEntry(stageInfo[0].Trim(), stageInfo[1].Trim(), (i == 0) ? false : true));
           }
           else if (stageInfo.Length == 2)
           {
             list.Add(new StageEntry(stageInfo[0].Trim(), stageInfo[1].Trim(), false));
           }
         }
         sr.Close();
       }
       catch (Exception)
       {
       }

       return list;
     }

     /// <summary>
     /// With plain files the lists are rewritten one file each. Otherwise a package is built in
     /// memory with four header lines "name,offset,length", then a '?' byte, then the four list
     /// bodies, and the whole package is DES-encrypted with enckey as both key and IV. DES needs
     /// enckey to encode to 8 bytes.
     /// </summary>
     private void WritebackStageLists(string targetfilename, string enckey)
     {
       //stage.listを更新。
       if (useListPackage == false)
       {
         WritebackStageListsOld();
         return;
       }

       // 書き込み済みステージリストパッケージ用圧縮ファイル名
       string                    tempfile            = Path.GetTempFileName();
     
       // ステージリスト出力バッファ
       StringBuilder             sb0 = new StringBuilder(2048);
       StringBuilder             sb1 = new StringBuilder(2048);
       StringBuilder             sb2 = new StringBuilder(2048);
       StringBuilder             sb3 = new StringBuilder(2048);

       // ステージリスト出力バッファにリスト書き込み
       generateListImage(stageLists_[0], sb0);
       generateListImage(stageLists_[1], sb1);
       generateListImage(stageLists_[2], sb2);
       generateListImage(stageLists_[3], sb3);

       int                       headersize          = 0;
       int                       infosize            = 0;
       int                       managesize          = 0;
       int                       packagesize         = 0;
       long                      start               = 0;

       Encoding                  sjis                = Encoding.GetEncoding("Shift_JIS");

       // パッケージヘッダの計算
       headersize = EasyListName.Length + NormalListName.Length + HardListName.Length + HellListName.Length;
       

       // パッケージ管理領域の計算
       infosize = sb0.Length.ToString().Length  + sb1.Length.ToString().Length
                + sb2.Length.ToString().Length  + sb3.Length.ToString().Length;

       // Each header line adds 14 fixed characters: two commas, a 10-digit offset and "\r\n". Four
       // lines give 56, and the '?' separator adds 1, for 57 in total.
       managesize = 57;
       
       // ヘッダ領域シーク開始位置計算
       start = headersize + infosize + managesize;

       // パッケージファイルサイズ計算
       packagesize = (int)start + sb0.Length + sb1.Length + sb2.Length + sb3.Length;
       
       // 一時メモリストリーム
       MemoryStream              ms                  = new MemoryStream(packagesize);
       byte[]                    buffer;

       // パッケージヘッダを作成
       buffer = sjis.GetBytes(EasyListName + "," + start.ToString().PadLeft(10, '0') + "," + sb0.Length.ToString() + "\r\n");
       ms.Write(buffer, 0, buffer.Length);
       start += sb0.Length;
       
       buffer = sjis.GetBytes(NormalListName + "," + start.ToString().PadLeft(10, '0') + "," + sb1.Length.ToString() + "\r\n");
       ms.Write(buffer, 0, buffer.Length);
       start += sb1.Length;

       buffer = sjis.GetBytes(HardListName + "," + start.ToString().PadLeft(10, '0') + "," + sb2.Length.ToString() + "\r\n");
       ms.Write(buffer, 0, buffer.Length);
       start += sb2.Length;

       buffer = sjis.GetBytes(HellListName + "," + start.ToString().PadLeft(10, '0') + "," + sb3.Length.ToString() + "\r\n");
       ms.Write(buffer, 0, buffer.Length);
       start += sb3.Length;

       // パッケージデータを書き込み
       buffer = sjis.GetBytes(new char[] { '?' });
       ms.Write(buffer, 0, buffer.Length);
       buffer = sjis.GetBytes(sb0.ToString());
       ms.Write(buffer, 0, buffer.Length);
       buffer = sjis.GetBytes(sb1.ToString());
       ms.Write(buffer, 0, buffer.Length);
       buffer = sjis.GetBytes(sb2.ToString());
       ms.Write(buffer, 0, buffer.Length);
       buffer = sjis.GetBytes(sb3.ToString());
       ms.Write(buffer, 0, buffer.Length);

       // パッケージファイルを作成
       FileStream                fs                  = new FileStream(StagePackPath, FileMode.Create, FileAccess.Write);
       DESCryptoServiceProvider  des                 = new DESCryptoServiceProvider();
       des.Key = ASCIIEncoding.ASCII.GetBytes(enckey);
       des.IV = ASCIIEncoding.ASCII.GetBytes(enckey);

       ICryptoTransform          ict                 = des.CreateEncryptor();
       CryptoStream              cs                  = new CryptoStream(fs, ict, CryptoStreamMode.Write);
       // GetBuffer returns the stream's internal array, whose length is its capacity, so the
       // encrypted output covers packagesize bytes whenever the computed size matches what was
       // written.
       buffer = ms.GetBuffer();
       cs.Write(buffer, 0, buffer.Length);
       cs.Close();
       fs.Close();
     }
     
     /// <summary>
     /// Each line is written in the three-field "stage,thumbnail,0|1" form that LoadStageList
     /// parses, ending with "\n".
     /// </summary>
     private void generateListImage(List<StageEntry> ls, StringBuilder result)
     {
       foreach (StageEntry s in ls)
       {
         result.Append(s.StageFile + @"," + s.ThumbnailFile + @",");
         if (s.Cleared == true) result.Append("1\n");
         else result.Append("0\n");
       }
     }

     /// <summary>
     /// Each plain list file is overwritten in level order, using the same three-field format as
     /// the package bodies.
     /// </summary>
     private void WritebackStageListsOld()
     {
       StreamWriter sw = new StreamWriter(ListPath + EasyListName);
       writelist(stageLists_[0], sw);
       sw.Flush(); sw.Close();
       sw = new StreamWriter(ListPath + NormalListName);
       writelist(stageLists_[1], sw);
       sw.Flush(); sw.Close();
       sw = new StreamWriter(ListPath + HardListName);
       writelist(stageLists_[2], sw);
       sw.Flush(); sw.Close();
       sw = new StreamWriter(ListPath + HellListName);
       writelist(stageLists_[3], sw);
       sw.Flush(); sw.Close();
     }
     private void writelist(List<StageEntry> l, StreamWriter w)
     {
       int cl;
       foreach (StageEntry t in l)
       {
         cl = (t.Cleared == true) ? 1 : 0;
         w.WriteLine(t.StageFile + "," + t.ThumbnailFile + "," + cl);
       }
     }

     /// <summary>
     /// シーンのフレーム単位の動作を記述します。
     /// </summary>
     /// <param name="context">コンテキストオブジェクトです。</param>
     public override void OnMove(object context)
     {
       // Input is handled by state, and the volume check runs every frame in every state,
       // including Closing.
       switch (state_)
       {
         case InnerState.LevelSelect:
           OnMove_LevelSelect(context);
           break;
         case InnerState.StageSelect:
           OnMove_StageSelect(context);
           break;
         case InnerState.Closing:
           OnMove_Closing(context);
           break;
       }

       checkVolume();
     }

     /// <summary>
     /// The arrow keys move across the 2×2 level grid and stop at its edges; for example, Right
     /// from Hard (2) gives Hell (3), Up from Hell gives Normal (1), and Left from Easy stays on
     /// Easy. sl holds the level from before the keys were handled, so the cursor sound plays only
     /// on a real move.
     /// </summary>
     private void OnMove_LevelSelect(object context)
     {
       int sl = selectedLevel_;
       InputDevice id = ((SceneContext)context).InputDevice;

       // カーソル位置の操作
       if (id.IsPush(Key.LeftArrow))
       {
         switch (selectedLevel_)
         {
           case (int)TextureRegion.LevelEasy - (int)TextureRegion.LevelEasy:
           case (int)TextureRegion.LevelNormal - (int)TextureRegion.LevelEasy:
             selectedLevel_ = (int)TextureRegion.LevelEasy - (int)TextureRegion.LevelEasy;
             break;
           case (int)TextureRegion.LevelHard - (int)TextureRegion.LevelEasy:
           case (int)TextureRegion.LevelHell - (int)TextureRegion.LevelEasy:
             selectedLevel_ = (int)TextureRegion.LevelHard - (int)TextureRegion.LevelEasy;
             break;
         }
       }

       if (id.IsPush(Key.UpArrow))
       {
         switch (selectedLevel_)
         {
           case (int)TextureRegion.LevelEasy - (int)TextureRegion.LevelEasy:
           case (int)TextureRegion.LevelHard - (int)TextureRegion.LevelEasy:
             selectedLevel_ = (int)TextureRegion.LevelEasy - (int)TextureRegion.LevelEasy;
             break;
           case (int)TextureRegion.LevelNormal - (int)TextureRegion.LevelEasy:
           case (int)TextureRegion.LevelHell - (int)TextureRegion.LevelEasy:
             selectedLevel_ = (int)TextureRegion.LevelNormal - (int)TextureRegion.LevelEasy;
             break;
         }
       }

       if (id.IsPush(Key.DownArrow))
       {
         switch (selectedLevel_)
         {
           case (int)TextureRegion.LevelEasy - (int)TextureRegion.LevelEasy:
           case (int)TextureRegion.LevelHard - (int)TextureRegion.LevelEasy:
             selectedLevel_ = (int)TextureRegion.LevelHard - (int)TextureRegion.LevelEasy;
             break;
           case (int)TextureRegion.LevelNormal - (int)TextureRegion.LevelEasy:
           case (int)TextureRegion.LevelHell - (int)TextureRegion.LevelEasy:
             selectedLevel_ = (int)TextureRegion.LevelHell - (int)TextureRegion.LevelEasy;
             break;
         }
       }

       if (id.IsPush(Key.RightArrow))
       {
         switch (selectedLevel_)
         {
           case (int)TextureRegion.LevelEasy - (int)TextureRegion.LevelEasy:
           case (int)TextureRegion.LevelNormal - (int)TextureRegion.LevelEasy:
             selectedLevel_ = (int)TextureRegion.LevelNormal - (int)TextureRegion.LevelEasy;
             break;
           case (int)TextureRegion.LevelHard - (int)TextureRegion.LevelEasy:
           case (int)TextureRegion.LevelHell - (int)TextureRegion.LevelEasy:
             selectedLevel_ = (int)TextureRegion.LevelHell - (int)TextureRegion.LevelEasy;
             break;
         }
       }

       if (sl != selectedLevel_)
       {
         sbCursor.Stop();
         sbCursor.SetCurrentPosition(0);
         sbCursor.Play(0, BufferPlayFlags.Default);
       }

       // ステージ選択確定
       if (id.IsPush(Key.Return) || id.IsPush(Key.Z))
       {
         // On entering stage select, the page and slot are whatever they were left at. They start
         // at 0 and are reset to 0 by menu item 0, so StageIndex starts at the first stage.
         state_ = InnerState.StageSelect;
         maxStage_ = stageLists_[selectedLevel_].Count;
         // The page count rounds up; for example, 29 stages give 29 / 20 = 1 with remainder 9, so
         // 2 pages, while 40 stages give exactly 2.
         maxPage_ = ((maxStage_ % StagePerPage) == 0) ? maxStage_ / StagePerPage : (maxStage_ / StagePerPage) + 1;
         ReloadThumbnail(stageLists_[selectedLevel_][StageIndex].ThumbnailFile);
         sbDecide.Stop();
         sbDecide.SetCurrentPosition(0);
         sbDecide.Play(0, BufferPlayFlags.Default);
       }

       // カーソルの座標、幅をセット
       switch (selectedLevel_)
       {
         // The cursor's left half sits beside each label, and levWidth sets how far right the
         // right half is drawn. Both are set every frame from selectedLevel_.
         case (int)TextureRegion.LevelEasy - (int)TextureRegion.LevelEasy:
           CursorPos.X = 50;
           CursorPos.Y = 202;
           levWidth = 185;
           break;
         case (int)TextureRegion.LevelNormal - (int)TextureRegion.LevelEasy:
           CursorPos.X = 288;
           CursorPos.Y = 202;
           levWidth = 256;
           break;
         case (int)TextureRegion.LevelHard - (int)TextureRegion.LevelEasy:
           CursorPos.X = 40;
           CursorPos.Y = 318;
           levWidth = 200;
           break;
         case (int)TextureRegion.LevelHell - (int)TextureRegion.LevelEasy:
           CursorPos.X = 312;
           CursorPos.Y = 316;
           levWidth = 200;
           break;
       }
     }

     private void OnMove_StageSelect(object context)
     {
       // These pre-input values are compared after the keys are handled, to decide whether to play
       // the cursor sound and whether to reload the thumbnail. row is taken before any movement.
       int pi = StageIndex;                   // 位置を保存したインデックス
       int cb = cursorBlock_;                 // ブロックを保存したインデックス
       int mc = menuCursor_;                  // メニューカーソルを保存したインデックス
       int row = stageCursor_ / HorizontalStage;  // 行数

       InputDevice id = ((SceneContext)context).InputDevice;
       
       // カーソルの位置
       if (id.IsPush(Key.LeftArrow))
       {
         // In the grid, Left moves back one slot and does not stop at the row's start, so slot 5
         // goes to slot 4 at the end of the row above. On the menu row, Left skips disabled items
         // and stops at item 0, which is always enabled.
         if (cursorBlock_ == 0)
         {
           stageCursor_--;
           if (stageCursor_ < 0) stageCursor_ = 0;
         }
         else
         {
           menuCursor_--;
           while (ssel_menu_enabled(menuCursor_) == false && menuCursor_ >= 0) menuCursor_--;
           if (menuCursor_ < 0) menuCursor_ = 0;
         }
       }
       if (id.IsPush(Key.UpArrow))
       {
         if (cursorBlock_ == 0)
         {
           // Up moves one row. On the top row, the subtraction is undone.
           stageCursor_ -= HorizontalStage;
           if (stageCursor_ < 0) stageCursor_ += HorizontalStage;
         }
         else
         {
           // Leaving the menu returns to the same slot, but pulled back to the page's last real
           // stage if that slot is past it. For example, 29 stages on page 1 give slot (29 - 1) %
           // 20 = 8.
           cursorBlock_ = 0;
           if (StageIndex >= maxStage_ - 1) stageCursor_ = (maxStage_ - 1) % StagePerPage;
         }
       }
       if (id.IsPush(Key.DownArrow))
       {
         if (cursorBlock_ == 0)
         {
           // Down from the bottom row enters the menu. From other rows, a slot with no stage below
           // it also enters the menu while keeping the slot; for example, with 29 stages on page
           // 1, slot 7 + 5 = 12 is index 32, so the cursor stays at 7 and moves to the menu.
           if (row == (VerticalStage - 1))
           {
             cursorBlock_ = 1;
           }
           else
           {
             stageCursor_ += HorizontalStage;
             // 存在しないステージを指定した場合
             if (StageIndex >= maxStage_)
             {
               stageCursor_ -= HorizontalStage;
               cursorBlock_ = 1;
             }
           }
         }
       }
       if (id.IsPush(Key.RightArrow))
       {
         if (cursorBlock_ == 0)
         {
           // Right clamps at the page's last slot and steps back if the new slot has no stage, so
           // the cursor never rests on an empty slot.
           stageCursor_++;
           if (stageCursor_ >= StagePerPage) stageCursor_ = StagePerPage - 1;
           else if (StageIndex >= maxStage_) stageCursor_--;
         }
         else
         {
           // Right skips disabled menu items. If it runs past maxMenu_, it walks back down to the
           // highest enabled item, and that search always ends because item 0 is enabled.
           menuCursor_++;
           while (ssel_menu_enabled(menuCursor_) == false && menuCursor_ <= maxMenu_) menuCursor_++;
           if (menuCursor_ > maxMenu_)
           {
             menuCursor_ = maxMenu_;
             while (ssel_menu_enabled(menuCursor_) == false) menuCursor_--;
           }
         }
       }

       // Any change of stage, menu item or block plays the cursor sound once.
       if (StageIndex != pi || menuCursor_ != mc || cursorBlock_ != cb)
       {
         sbCursor.Stop();
         sbCursor.SetCurrentPosition(0);
         sbCursor.Play(0, BufferPlayFlags.Default);
       }

       // ステージ選択確定
       if (id.IsPush(Key.Return))
       {
         // Confirming a stage enters Closing. The scene switch waits in OnMove_Closing until the
         // decide sound has finished.
         if (cursorBlock_ == 0)
         {
           sbDecide.Stop();
           sbDecide.SetCurrentPosition(0);
           sbDecide.Play(0, BufferPlayFlags.Default);
           closing = true;
           state_ = InnerState.Closing;
         }
         else
         {
           switch (menuCursor_)
           {
             case 0: // レベルセレクト
               // Going back to level select resets the page, block and both cursors, so the next
               // entry starts at stage 1 with the grid focused.
               state_ = InnerState.LevelSelect;
               currentPage_ = 0;
               cursorBlock_ = 0;
               stageCursor_ = 0;
               menuCursor_ = 0;
               sbCancel.Stop();
               sbCancel.SetCurrentPosition(0);
               sbCancel.Play(0, BufferPlayFlags.Default);
               break;
             case 1: // 次のページ
               // The next page keeps the same slot unless it has no stage, in which case the
               // cursor moves to the page's last stage. For example, with 29 stages, page 0 slot
               // 15 becomes page 1 index 35, so the slot becomes 29 - 20 - 1 = 8. The focus stays
               // on the menu, at item 0.
               currentPage_++;
               menuCursor_ = 0;
               if (StageIndex >= maxStage_) stageCursor_ = maxStage_ - (currentPage_ * StagePerPage) - 1;
               sbPage.Stop();
               sbPage.SetCurrentPosition(0);
               sbPage.Play(0, BufferPlayFlags.Default);
               break;
             case 2: // 前のページ
               // Every slot on an earlier page holds a stage, so no clamp is needed when going
               // back.
               currentPage_--;
               menuCursor_ = 0;
               sbPage.Stop();
               sbPage.SetCurrentPosition(0);
               sbPage.Play(0, BufferPlayFlags.Default);
               break;
           }
         }
       }

       // サムネイルの更新。
       if (StageIndex != pi) ReloadThumbnail(stageLists_[selectedLevel_][StageIndex].ThumbnailFile);
     }

     private void OnMove_Closing(object context)
     {
       // This polls the decide sound each frame and hands over only once it has stopped. StageNum
       // is passed one-based, so page 1 slot 3 gives 24, and Difficulty is the level index from 0
       // to 3.
       if (sbDecide.Status.Playing == false)
       {
         SceneContext sc = (SceneContext)context;
         sc.StageFile = stageLists_[selectedLevel_][StageIndex].StageFile;
         sc.StageNum = StageIndex+1;
         sc.Difficulty = selectedLevel_;
         sc.SceneController.TransitScene(PRIREDORScenes.Main);
       }
     }

     // メニューの開閉
     private bool ssel_menu_enabled(int index)
     {
       // Item 0 is always enabled. Item 1 is enabled only if a later page exists and item 2 only
       // if an earlier page does, and any other index is disabled. For example, with 2 pages on
       // page 0, next is enabled and previous is not. The menu walks in OnMove_StageSelect rely on
       // these rules.
       if (index == 0) return true;
       if (index == 1)
       {
         if (currentPage_ < (maxPage_ - 1)) return true;
         else return false;
       }
       if (index == 2)
       {
         if (currentPage_ > 0) return true;
         else return false;
       }
       return false;
     }


     /// <summary>
     /// シーンの描画に関する記述をします。
     /// </summary>
     /// <param name="context">コンテキストオブジェクトです。</param>
     public override void OnDraw(object context)
     {
       SceneContext sc = (SceneContext)context;

       // The screen is cleared to black, then the scene is drawn between BeginScene and EndScene
       // and presented once per call.
       sc.dgDevice.Clear(Color.Black);

       sc.dgDevice.BeginScene();
       switch (state_)
       {
         case InnerState.LevelSelect:
           OnDraw_LevelSelect(context);
           break;
         case InnerState.StageSelect:
         // Closing draws the stage screen, so the display holds still while the decide sound
         // plays.
         case InnerState.Closing:
           OnDraw_StageSelect(context);
           break;
       }
       sc.dgDevice.EndScene();
       sc.dgDevice.Present();
     }


     private void OnDraw_LevelSelect(object context)
     {
       SceneContext sc = (SceneContext)context;
       
       // Drawing happens in back-to-front order, so the background comes first and the cursor
       // halves last.
       sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.Bg, 0, 0, Color.White);
       
       sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.Character, CharacterPos.X, CharacterPos.Y, Color.White);
       // The large window area is stretched into a 484×79 rectangle at WindowPos.
       sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.WindowLarge, new System.Drawing.Rectangle(WindowPos.X, WindowPos.Y, 484, 79), Color.White);
       sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.ChooseLevel, CommentPos.X, CommentPos.Y, Color.White);

       for (int i = 0; i < 4; i++)
       {
         // Label i is area LevelEasy + i, drawn at LevelPos[i].
         sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.LevelEasy + i, LevelPos[i].X, LevelPos[i].Y, Color.White);
       }
       
       // カーソルの表示
       sc.dgDevice.DrawTexture(textureCursor, cursorState_, CursorPos.X, CursorPos.Y, Color.White);
       // The right half of the cursor is drawn levWidth pixels to the right of the left half,
       // using the matching frame 6 higher.
       sc.dgDevice.DrawTexture(textureCursor, cursorState_ + 6, CursorPos.X + levWidth, CursorPos.Y, Color.White);

       // カーソルアニメーション
       if ((Environment.TickCount - prevTick_) > 166)
       {
         // The frame advances at most once per draw, after more than 166 ms have passed, and wraps
         // from 5 back to 0. The stage select path shares cursorState_ and prevTick_, so the
         // animation continues across both screens.
         cursorState_++;
         prevTick_ = Environment.TickCount;
       }
       if (cursorState_ >= 6) cursorState_ = 0;
     }

     private void OnDraw_StageSelect(object context)
     {
       SceneContext sc = (SceneContext)context;
       
       // Stage numbers and checkmarks are drawn before the cursor so the cursor lies on top. The
       // thumbnail and the menu texts come after.
       sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.Bg, 0, 0, Color.White);

       sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.Character, CharacterPos.X, CharacterPos.Y, Color.White);

       sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.WindowSmall, 
         new System.Drawing.Rectangle(124, 50, 273, 74), 
         Color.White);
     
       sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.ChooseStage, 
         new System.Drawing.Rectangle(152, 80, 240, 23), 
         Color.White);

       DrawStageNumber(sc);

       DrawStageSelectCursor(sc);

       DrawThumbnail(sc);
       DrawStageSelectOption(sc);
     }

     private void DrawStageNumber(SceneContext sc)
     {
       // The slots sit at x = 95 + 100 × column and y = 155 + 65 × row, and the drawn numbers are
       // one-based. For example, page 1, row 2, column 3 shows 20 + 10 + 3 + 1 = 34. Slots past
       // maxStage_ are left blank, but x still advances past them.
       int x = 95;
       int y = 155;
       int page = currentPage_ * StagePerPage;

       for (int i = 0; i < VerticalStage; i++)
       {
         for (int j = 0; j < HorizontalStage; j++)
         {
           if ((page + i * HorizontalStage + j + 1) <= maxStage_)
           {
             // 番号表記
             if ((page + i*HorizontalStage+j+1) < 10) DrawNumber(sc.dgDevice, x + 13, y, page + i*HorizontalStage+j+1);
             else DrawNumber(sc.dgDevice, x, y, page + i * HorizontalStage + j + 1);

             // クリアチェック
             if (cmap_.isCleared(stageLists_[selectedLevel_][page + i * HorizontalStage + j].StageFile) == true)
             {
               // The checkmark is drawn 30 px right of and 15 px above the number's origin when
               // the clear map contains that stage's file.
               sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.Checkmark, x+30, y-15, Color.White);
             }
           }
           x+=100;
         }
         x = 95;
         y+=65;
       }
     }

     private void DrawStageSelectCursor(SceneContext sc)
     {
       if (cursorBlock_ == 0)
       {
         int row = stageCursor_ / HorizontalStage;  // 行数
         int column = stageCursor_ - (row * HorizontalStage); // 列数

         // The cursor's left half sits at 39 + 100 × column, which is 56 px left of the number
         // column, and 8 px above the number row. The right half is drawn 93 px further right.
         int x = 133 - 94 + column * 100;
         int y = 147 + row * 65;
         sc.dgDevice.DrawTexture(textureCursor, cursorState_, x, y, Color.White);
         sc.dgDevice.DrawTexture(textureCursor, cursorState_+6, x+93, y, Color.White);
       }
       else
       {
         int x;
         int y = 408+10-1;
         int width;
         switch (menuCursor_)
         {
           // These x positions and widths bracket the three menu texts drawn by
           // DrawStageSelectOption at x 46, 274 and 443.
           case 0:
             x = -10;
             width = 203+10; // +10 with compensate
             break;
           case 1:
             x = 215;
             width = 150;
             break;
           case 2:
             x = 389;
             width = 150;
             break;
           default:
             x = 0; y = 0; width = 100;
             break;
         }
         sc.dgDevice.DrawTexture(textureCursor, cursorState_, x, y, Color.White);
         sc.dgDevice.DrawTexture(textureCursor, cursorState_ + 6, x+width, y, Color.White);
       }

       // アニメーション
       if ((Environment.TickCount - prevTick_) > 166)
       {
         cursorState_++;
         prevTick_ = Environment.TickCount;
       }
       if (cursorState_ >= 6) cursorState_ = 0;
     }

     private void DrawStageSelectOption(SceneContext sc)
     {
       // Menu texts use the same conditions as ssel_menu_enabled. A disabled page text is drawn at
       // alpha 60, while the text for returning to level select is always fully shown.
       sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.MsgBackToLevelSelect, 46, 430, Color.White);

       Color col;
       if (currentPage_ < maxPage_-1) col = Color.White;
       else col = Color.FromArgb(60, 255, 255, 255);
       sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.MsgNextPage, 274, 430, col);

       if (currentPage_ > 0) col = Color.White;
       else col = Color.FromArgb(60, 255, 255, 255);
       sc.dgDevice.DrawTexture(textureSet, (int)TextureRegion.MsgPrevPage, 443, 430, col);
     }

     private void DrawThumbnail(SceneContext sc)
     {
       // The thumbnail's single area is drawn at (402, 9) at its stored 226×130 size.
       sc.dgDevice.DrawTexture(textureThumbnail, 0, 402, 9, Color.White);
     }

     private void ReloadThumbnail(string filename)
     {
       // A bare file name is looked up under ./image/, and a missing file falls back to the
       // default thumbnail.
       if (Path.GetFileName(filename) == filename) filename = @"./image/" + filename;
       if (File.Exists(filename) == false) filename = defaultThumbnail;

       try
       {
         // The image is loaded into level 0 of the existing texture with no filter, and a colour
         // key of 0 turns colour keying off. If loading fails, the error is caught and the
         // previous image stays shown.
         Microsoft.DirectX.Direct3D.SurfaceLoader.FromFile(textureThumbnail.Texture.GetSurfaceLevel(0),
                                                  filename,
                                                  Filter.None,
                                                  0);
       }
       catch (Exception)
       {
       }
     }

     private void DrawNumber(DGDevice d, int x, int y, int num)
     {
       // Each decimal digit is drawn left to right as area NumZero + digit, 26 px apart. For
       // example, 34 draws NumThree at x and NumFour at x + 26.
       char[] str = num.ToString().ToCharArray();

       for (int i = 0; i < str.Length; i++)
       {
         int index = (int)TextureRegion.NumZero + (str[i] - '0');

         d.DrawTexture(textureSet, index, x, y, Color.White);
         x+=26;
       }
     }

     /// <summary>
     /// デバイスリセット復帰前に呼ばれます。
     /// </summary>
     /// <param name="context">コンテキストオブジェクトです。</param>
     public override void OnLost(object context)
     {
     }
     #endregion

   }
}
