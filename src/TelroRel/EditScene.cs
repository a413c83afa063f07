/*
 * Runs a stage editor scene. It loads a stage text file, or builds a fresh 5x5 floor map, into a
 * grid of MapTip cells. On each frame it reads the keyboard to move a cursor, paint tile types,
 * set the player start, cycle the clear condition and the motif, and insert or delete rows and
 * columns. It writes the grid back in the same text format it reads. Initialize pulls the devices
 * and the file name from the SceneContext, loads the map, resets the cursor state, then loads
 * textures whose sprite set depends on the loaded motif. OnMove handles input and can save and
 * then switch to the play scene or the stage-select scene. OnDraw renders the floor layer, the
 * raised layer, the frame, the side panel and the cursor, in that order.
 */
using System;
using MyUtil;
using System.Drawing;
using scn_tst.scene;
using Microsoft.DirectX.DirectInput;
using System.IO;
using System.Windows.Forms;

namespace TelroRel
{
    class EditScene : SceneBase, IDisposable
    {
        /// <summary>
        /// Setter only. Initialize overwrites this field from the SceneContext, so a value set here
        /// lasts only until Initialize runs.
        /// </summary>
        public DGDevice GraphicsDevice
        {
            set { dgDevice = value; }
        }
        /// <summary>
        /// Setter only. Like GraphicsDevice, it is replaced by the context's InputDevice during
        /// Initialize.
        /// </summary>
        public InputDevice InputDevice
        {
            set { inputDevice = value; }
        }

        private DGDevice dgDevice;

        /// <summary>
        /// Holds the motif's tile sprites. The region numbers come from getRectangleNo, and the
        /// texture is rebuilt whenever the motif changes.
        /// </summary>
        private DGTexture objectTexture;
        private DGTexture charaTexture;
        private DGTexture rightBackGround;
        private DGTexture rightObject;
        private DGFont font;

        private InputDevice inputDevice;

        #region map

        /// <summary>
        /// Width and height of the grid. mapData is always allocated as [sizeY, sizeX], and every
        /// loop over the grid uses these two fields as its bounds, so they must change together
        /// with the array.
        /// </summary>
        private int sizeX;
        private int sizeY;
        /// <summary>
        /// Indexed [row y, column x]. The resize methods replace the whole array and create fresh
        /// MapTip objects, copying only each cell's Type.
        /// </summary>
        private MapTip[,] mapData;

        /// <summary>
        /// clearConditionBlockType only matters while clearCondition is DisappearSpecificBlocks. It
        /// is still stored and cycled through in the other modes.
        /// </summary>
        private ClearCondition clearCondition;
        private MapTipType clearConditionBlockType;

        /// <summary>
        /// Picks the texture files. The file stores it as its integer value in the fourth header
        /// field.
        /// </summary>
        private Motif motif;

        /// <summary>
        /// A path relative to DataPath. A new stage defaults to "edit.dat", so both saving and test
        /// play write there.
        /// </summary>
        private string stageFilename;

        #endregion

        #region members

        //カーソルのマップ上の座標
        private int cursorX;
        private int cursorY;

        //マップ表示の左上座標
        private int startX;
        /// <summary>
        /// The map tile shown at the top-left of the view. onMove_Cursor scrolls it one tile at a
        /// time so the cursor stays within columns and rows start to start+13.
        /// </summary>
        private int startY;

        /// <summary>
        /// The player start cell, or -1 in both fields when none is set. getObjectChar writes it as
        /// 'P' regardless of the cell's tile type.
        /// </summary>
        private int playerX;
        private int playerY;

        /// <summary>
        /// The tile painted by the decide keys. OnMove steps it with ++ and --, wrapping only at
        /// Floor and Goal, so it passes through whatever enum values lie between those two.
        /// </summary>
        private MapTipType selectType;

        /// <summary>
        /// Counts the frames an arrow key on that axis has been held. It resets to 0 when the key
        /// is released or movement is blocked at the map edge.
        /// </summary>
        private int moveLRCount;
        private int moveUDCount;

        #endregion

        /// <summary>
        /// Key repeat timing. Holding right moves once on the first frame (count becomes 1). Counts
        /// 2 to 8 do nothing. It moves again at count 9, the first multiple of 3 above 7, then at
        /// 12, 15, and so on.
        /// </summary>
        private const int startFast = 7;
        private const int moveFrame = 3;

        /// <summary>
        /// The editor key bindings, all read in OnMove. Where two keys share an action through
        /// else-if, the first key checked wins.
        /// </summary>
        private const Key SelectKey1 = Key.Z;
        private const Key SelectKey2 = Key.X;
        private const Key SelectClearConditionKey1 = Key.C;
        private const Key SelectClearConditionKey2 = Key.V;
        private const Key DecideKey = Key.Return;
        private const Key DecideKey2 = Key.Space;
        private const Key DeleteKey = Key.Delete;
        private const Key PlayerKey = Key.P;
        private const Key OutputKey = Key.W;
        private const Key ChangeMotifKey = Key.T;
        private const Key XLineKey = Key.A;
        private const Key YLineKey = Key.S;
        /// <summary>
        /// Held together with A or S, it makes the new line go on the far right or bottom edge
        /// instead of being inserted at the cursor.
        /// </summary>
        private const Key AddLineOptionKey = Key.RightShift;
        private const Key TestPlayKey = Key.F5;
        private const Key StageSelectKey = Key.F2;

        private const Key RightKey = Key.RightArrow;
        private const Key LeftKey = Key.LeftArrow;
        private const Key UpKey = Key.UpArrow;
        private const Key DownKey = Key.DownArrow;

        /// <summary>
        /// Folder prefixes relative to the working directory. DataPath is used both when loading
        /// and when writing the stage file.
        /// </summary>
        private const string SoundPath = "sound/";
        private const string ImagePath = "image/";
        private const string DataPath = "dat/";

        /// <summary>
        /// Releases the textures and the font. OnMove also calls this before initTexture when the
        /// motif changes, so it must release only drawing resources and must leave map state alone.
        /// </summary>
        public void Dispose()
        {
            objectTexture.Dispose();
            charaTexture.Dispose();
            rightBackGround.Dispose();
            charaTexture.Dispose();
            rightBackGround.Dispose();
            rightObject.Dispose();
            font.Dispose();
        }
       /// <summary>
       /// The order matters: loadStageData sets motif, and initTexture uses it to choose bitmaps.
       /// Any exception in these steps, such as a bad file, an unknown motif or a missing image,
       /// shows a message and terminates the scene controller.
       /// </summary>
       public override void Initialize(object context)
        {
            try
            {
                dgDevice = (context as SceneContext).dgDevice;
                inputDevice = (context as SceneContext).InputDevice;
                loadStageData((context as SceneContext).StageFile);
                initMember();
                initTexture();
            }
            catch
            {
                MessageBox.Show("EditScene:Initializeで失敗しました");
                (context as SceneContext).SceneController.Terminate();
            }
        }

        /// <summary>
        /// Puts the cursor and the view at the top-left, the selection on Floor, and both repeat
        /// counters at zero. It leaves the map, the player start and the clear condition alone.
        /// </summary>
        private void initMember()
        {
            cursorX = cursorY = 0;

            selectType = MapTipType.Floor;
            startX = startY = 0;

            moveLRCount = moveUDCount = 0;
        }

        /// <summary>
        /// Loads the motif's tile and side-panel bitmaps with magenta as the transparent color key.
        /// Any other motif value throws. The region numbers set below must match the numbers
        /// getRectangleNo returns.
        /// </summary>
        private void initTexture()
        {
            //テクスチャ読み込み
            if (motif == Motif.Japan)
            {
                objectTexture = new DGTexture(ImagePath + "object_japan.bmp", Color.FromArgb(255, 0, 255), 40);
                rightBackGround = new DGTexture(ImagePath + "right_japan.bmp");
            }
            else if (motif == Motif.Europe)
            {
                objectTexture = new DGTexture(ImagePath + "object_europe.bmp", Color.FromArgb(255, 0, 255), 40);
                rightBackGround = new DGTexture(ImagePath + "right_europe.bmp");
            }
            else if (motif == Motif.Jazz)
            {
                objectTexture = new DGTexture(ImagePath + "object_jazz.bmp", Color.FromArgb(255, 0, 255), 40);
                rightBackGround = new DGTexture(ImagePath + "right_jazz.bmp");
            }
            else if (motif == Motif.Future)
            {
                objectTexture = new DGTexture(ImagePath + "object_future.bmp", Color.FromArgb(255, 0, 255), 40);
                rightBackGround = new DGTexture(ImagePath + "right_future.bmp");
            }
            else
            {
                throw new Exception();
            }
            charaTexture = new DGTexture(ImagePath + "chara.bmp", Color.FromArgb(255, 0, 255), 30);
            rightObject = new DGTexture(ImagePath + "right.bmp", Color.FromArgb(255, 0, 255), 16);
            font = new DGFont();

            // Tiles are 32 pixels wide. Flat tiles are 32 high, while walls and blocks are 39
            // high, so drawBlockSecond draws those 7 pixels higher and lets them overlap the row
            // above.
            objectTexture.SetArea(9, 64, 39, 32, 32);//ゴール

            objectTexture.SetArea(10, 0, 0, 32, 32);//床
            
            objectTexture.SetArea(11, 32, 39, 32, 39);//壁
            
            objectTexture.SetArea(12, 0, 39, 32, 32);//穴
            
            objectTexture.SetArea(13, 0, 78, 32, 39);//塊(赤2)
            objectTexture.SetArea(14, 32, 78, 32, 39);//塊(青2)
            objectTexture.SetArea(15, 64, 78, 32, 39);//塊(黄2)
            objectTexture.SetArea(16, 96, 78, 32, 39);//塊(緑2)
            
            objectTexture.SetArea(17, 0, 117, 32, 39);//塊(赤3)
            objectTexture.SetArea(18, 32, 117, 32, 39);//塊(青3)
            objectTexture.SetArea(19, 64, 117, 32, 39);//塊(黄3)
            objectTexture.SetArea(20, 96, 117, 32, 39);//塊(緑3)
            
            objectTexture.SetArea(21, 0, 156, 32, 39);//塊(赤4)
            objectTexture.SetArea(22, 32, 156, 32, 39);//塊(青4)
            objectTexture.SetArea(23, 64, 156, 32, 39);//塊(黄4)
            objectTexture.SetArea(24, 96, 156, 32, 39);//塊(緑4)

            // Only the Jazz sheet gets regions 30 to 37, which getRectangleNo uses for Wall2 to
            // Wall9.
            if (motif == Motif.Jazz)
            {
                initTexture_Jazz();
            }

            //ここからキャラクター用
            charaTexture.SetArea(0, 0, 0, 32, 39);
            // Each column of the sheet runs down in 39-pixel steps. Four columns at x 0, 32, 64
            // and 96 give frames 0 to 23. The editor draws only frame 0, as the player start
            // marker.
            charaTexture.SetArea(1, 0, 39, 32, 39);
            charaTexture.SetArea(2, 0, 78, 32, 39);
            charaTexture.SetArea(3, 0, 117, 32, 39);
            charaTexture.SetArea(4, 0, 156, 32, 39);
            charaTexture.SetArea(5, 0, 195, 32, 39);

            charaTexture.SetArea(6, 32, 0, 32, 39);
            charaTexture.SetArea(7, 32, 39, 32, 39);
            charaTexture.SetArea(8, 32, 78, 32, 39);
            charaTexture.SetArea(9, 32, 117, 32, 39);
            charaTexture.SetArea(10, 32, 156, 32, 39);
            charaTexture.SetArea(11, 32, 195, 32, 39);

            charaTexture.SetArea(12, 64, 0, 32, 39);
            charaTexture.SetArea(13, 64, 39, 32, 39);
            charaTexture.SetArea(14, 64, 78, 32, 39);
            charaTexture.SetArea(15, 64, 117, 32, 39);
            charaTexture.SetArea(16, 64, 156, 32, 39);
            charaTexture.SetArea(17, 64, 195, 32, 39);

            charaTexture.SetArea(18, 96, 0, 32, 39);
            charaTexture.SetArea(19, 96, 39, 32, 39);
            charaTexture.SetArea(20, 96, 78, 32, 39);
            charaTexture.SetArea(21, 96, 117, 32, 39);
            charaTexture.SetArea(22, 96, 156, 32, 39);
            charaTexture.SetArea(23, 96, 195, 32, 39);

            // drawRightObject uses regions 0 to 2 for the clear-condition labels: goal, all
            // blocks, and specific block.
            rightObject.SetArea(0, 0, 0, 140, 96);
            rightObject.SetArea(1, 0, 96, 140, 96);
            rightObject.SetArea(2, 0, 192, 140, 96);

            rightObject.SetArea(10, 192, 0, 160, 96);
            rightObject.SetArea(11, 192, 96, 160, 96);
            rightObject.SetArea(12, 192, 192, 160, 96);

            rightObject.SetArea(13, 192, 288, 160, 96);

            //フォント
            font.LoadTexture("image/font.png");
            // Font regions are keyed by ASCII code. Codes 48 to 57 ('0' to '9') sit in the first
            // row of 25x37 cells.
            for (int i = 0; i < 10; i++)
            {
                font.SetArea(48 + i, 25 * i, 0, 25, 37);
            }
            // Each pass maps one column in four rows of 13: 'A' to 'M', 'N' to 'Z', 'a' to 'm' and
            // 'n' to 'z'. For example, i = 2 gives 'C', 'P', 'c' and 'p', each at x = 50.
            for (int i = 0; i < 13; i++)
            {
                font.SetArea(65 + i, 25 * i, 37, 25, 37);
                font.SetArea(78 + i, 25 * i, 74, 25, 37);
                font.SetArea(97 + i, 25 * i, 111, 25, 37);
                font.SetArea(110 + i, 25 * i, 148, 25, 37);
            }
        }

        /// <summary>
        /// Wall variant regions in two rows of four, at x from 128 to 224 and y of 0 and 39. Their
        /// indices 30 to 37 line up with getRectangleNo's Wall2 to Wall9.
        /// </summary>
        private void initTexture_Jazz()
        {
            objectTexture.SetArea(30, 128, 0, 32, 39);//壁
            objectTexture.SetArea(31, 160, 0, 32, 39);//壁
            objectTexture.SetArea(32, 192, 0, 32, 39);//壁
            objectTexture.SetArea(33, 224, 0, 32, 39);//壁

            objectTexture.SetArea(34, 128, 39, 32, 39);//壁
            objectTexture.SetArea(35, 160, 39, 32, 39);//壁
            objectTexture.SetArea(36, 192, 39, 32, 39);//壁
            objectTexture.SetArea(37, 224, 39, 32, 39);//壁
        }

        #region load

        /// <summary>
        /// A null file name means a new stage. Otherwise the named file under DataPath is parsed.
        /// </summary>
        private void loadStageData(string stageFilename_)
        {
            stageFilename = stageFilename_;

            if (stageFilename == null)
            {
                loadStageData_New();
                return;
            }

            loadStageData_Exist();
        }

        /// <summary>
        /// A new stage is a 5x5 all-floor map with the DisappearAllBlocks condition, the Japan
        /// motif and no player start. Red3 is preset so the block type has a value if the condition
        /// is later cycled.
        /// </summary>
        private void loadStageData_New()
        {
            sizeX = sizeY = 5;
            mapData = new MapTip[sizeY, sizeX];
            for (int i = 0; i < sizeY; i++)
            {
                for (int j = 0; j < sizeX; j++)
                {
                    mapData[i, j] = new MapTip(MapTipType.Floor);
                }
            }

            clearCondition = ClearCondition.DisappearAllBlocks;
            clearConditionBlockType = MapTipType.Red3;
            
            motif = Motif.Japan;
            stageFilename = "edit.dat";

            playerX = playerY = -1;
        }

        /// <summary>
        /// Reads a header line "width,height,condition,motif" followed by sizeY map lines. Every
        /// cell starts as Wall, so '1' and any unrecognised character stay Wall. A missing line, a
        /// short line or a non-numeric field throws here, and Initialize reports it.
        /// </summary>
        private void loadStageData_Exist()
        {
            using (StreamReader sr = new StreamReader(DataPath+stageFilename))
            {
                string line = sr.ReadLine();//一行目
                string[] splitLine = new string[4];
                // The header needs at least four comma-separated fields, and extra fields are
                // ignored.
                splitLine = line.Split(new char[] { ',' });
                sizeX = int.Parse(splitLine[0]);
                sizeY = int.Parse(splitLine[1]);
                mapData = new MapTip[sizeY, sizeX];
                setClearCondition(splitLine[2]);
                // The integer is cast with no range check. A value that matches none of the four
                // motifs makes initTexture throw later.
                motif = (Motif)int.Parse(splitLine[3]);

                //とりあえず壁
                for (int i = 0; i < sizeY; i++)
                {
                    for (int j = 0; j < sizeX; j++)
                    {
                        mapData[i, j] = new MapTip(MapTipType.Wall);
                    }
                }
                // -1 until a row holds the start, as for a new stage.
                playerX = playerY = -1;
                //中身
                for (int i = 0; i < sizeY; i++)
                {
                    // Only the first sizeX characters of each line are read. A shorter line throws
                    // an index exception.
                    line = sr.ReadLine();
                    for (int j = 0; j < sizeX; j++)
                    {
                        switch (line[j])
                        {
                            case '0':
                                mapData[i, j].Type = MapTipType.Floor;
                                break;
                            case '#':
                                mapData[i, j].Type = MapTipType.Hole;
                                break;
                            // '1' is an explicit wall and keeps the Wall preset.
                            case '1':
                                break;
                            // If several 'P' appear, the last one read wins. The cell becomes
                            // Floor, which matches PlayerKey only placing a start on Floor.
                            case 'P':
                                playerX = j;
                                playerY = i;
                                mapData[i, j].Type = MapTipType.Floor;
                                break;
                            case 'a':
                                mapData[i, j].Type = MapTipType.Red2;
                                break;
                            case 'b':
                                mapData[i, j].Type = MapTipType.Blue2;
                                break;
                            case 'c':
                                mapData[i, j].Type = MapTipType.Yellow2;
                                break;
                            case 'd':
                                mapData[i, j].Type = MapTipType.Green2;
                                break;
                            case 'A':
                                mapData[i, j].Type = MapTipType.Red3;
                                break;
                            case 'B':
                                mapData[i, j].Type = MapTipType.Blue3;
                                break;
                            case 'C':
                                mapData[i, j].Type = MapTipType.Yellow3;
                                break;
                            case 'D':
                                mapData[i, j].Type = MapTipType.Green3;
                                break;
                            case 'W':
                                mapData[i, j].Type = MapTipType.Red4;
                                break;
                            case 'X':
                                mapData[i, j].Type = MapTipType.Blue4;
                                break;
                            case 'Y':
                                mapData[i, j].Type = MapTipType.Yellow4;
                                break;
                            case 'Z':
                                mapData[i, j].Type = MapTipType.Green4;
                                break;
                            case 'G':
                                mapData[i, j].Type = MapTipType.Goal;
                                break;
                        }
                        // For the Jazz motif, the digits '2' to '9' also load as plain Wall.
                        if (motif == Motif.Jazz)
                        {
                            if (line[j] >= '2' && line[j] <= '9')
                            {
                                mapData[i, j].Type = MapTipType.Wall;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the first character of the condition field, which uses the same letters as
        /// the map's block tiles. An empty field or an unknown character throws. '0' and '1' leave
        /// clearConditionBlockType unchanged.
        /// </summary>
        private void setClearCondition(string s)
        {
            switch (s[0])
            {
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
        #endregion

        /// <summary>
        /// True for the twelve colored block types. drawBlockSecond uses it to decide which cells
        /// get a raised sprite.
        /// </summary>
        private bool isBlock(int y, int x)
        {
            switch (mapData[y, x].Type)
            {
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

        /// <summary>
        /// Covers Wall and the Wall2 to Wall9 variants, which are all drawn raised in the second
        /// pass.
        /// </summary>
        private bool isWall(int y, int x)
        {
            switch (mapData[y, x].Type)
            {
                case MapTipType.Wall:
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

        /// <summary>
        /// Runs once per frame. The cursor moves first, so painting, deleting and line edits in the
        /// same frame act on the new cursor cell.
        /// </summary>
        public override void OnMove(object context)
        {
            onMove_Cursor();

            // X steps forward and Z steps back. If both are pushed in the same frame, X wins.
            if (inputDevice.IsPush(SelectKey2))
            {
                if (selectType == MapTipType.Goal)
                {
                    selectType = MapTipType.Floor;
                }
                else
                {
                    selectType++;
                }
            }
            else if (inputDevice.IsPush(SelectKey1))
            {
                if (selectType == MapTipType.Floor)
                {
                    selectType = MapTipType.Goal;
                }
                else
                {
                    selectType--;
                }
            }

            // C cycles forward: DisappearAllBlocks, then ArriveGoal, then the specific-block mode
            // from Red2 through Green4, then back to DisappearAllBlocks. V walks the same ring in
            // reverse, so V from DisappearAllBlocks gives the specific mode with Green4. Stepping
            // relies on the block enum values from Red2 to Green4 being contiguous.
            if (inputDevice.IsPush(SelectClearConditionKey1))
            {
                if (clearCondition == ClearCondition.DisappearAllBlocks)
                {
                    clearCondition = ClearCondition.ArriveGoal;
                }
                else if (clearCondition == ClearCondition.ArriveGoal)
                {
                    clearCondition = ClearCondition.DisappearSpecificBlocks;
                    clearConditionBlockType = MapTipType.Red2;
                }
                else
                {
                    if (clearConditionBlockType == MapTipType.Green4)
                    {
                        clearCondition = ClearCondition.DisappearAllBlocks;
                    }
                    else
                    {
                        clearConditionBlockType++;
                    }
                }
            }
            else if (inputDevice.IsPush(SelectClearConditionKey2))
            {
                if (clearCondition == ClearCondition.DisappearAllBlocks)
                {
                    clearCondition = ClearCondition.DisappearSpecificBlocks;
                    clearConditionBlockType = MapTipType.Green4;
                }
                else if (clearCondition == ClearCondition.ArriveGoal)
                {
                    clearCondition = ClearCondition.DisappearAllBlocks;
                }
                else
                {
                    if (clearConditionBlockType == MapTipType.Red2)
                    {
                        clearCondition = ClearCondition.ArriveGoal;
                    }
                    else
                    {
                        clearConditionBlockType--;
                    }
                }
            }

            // A start can only be placed on a Floor cell. Painting over it later does not clear
            // it.
            if (inputDevice.IsPush(PlayerKey) && mapData[cursorY, cursorX].Type == MapTipType.Floor)
            {
                playerX = cursorX;
                playerY = cursorY;
            }

            // Overwrites the cell and leaves the player coordinates as they are. The saved file
            // still writes 'P' there, because getObjectChar checks position before type.
            if (inputDevice.IsPush(DecideKey) || inputDevice.IsPush(DecideKey2))
            {
                mapData[cursorY, cursorX].Type = selectType;
            }
            // Delete also acts as the held modifier for A and S. On the frame Delete goes down, it
            // resets the cursor cell to Floor and clears the start if the start was there.
            if (inputDevice.IsPush(DeleteKey))
            {
                mapData[cursorY, cursorX].Type = MapTipType.Floor;
                if (cursorX == playerX && cursorY == playerY)
                {
                    playerX = playerY = -1;
                }
            }

            // A works on columns and S on rows. Holding Delete removes the line at the cursor;
            // otherwise a floor line is added.
            if (inputDevice.IsPush(XLineKey))
            {
                if (inputDevice.IsPress(DeleteKey))
                {
                    deleteXLine();
                }
                else
                {
                    addXLine();
                }
            }
            if (inputDevice.IsPush(YLineKey))
            {
                if (inputDevice.IsPress(DeleteKey))
                {
                    deleteYLine();
                }
                else
                {
                    addYLine();
                }
            }

            // Cycles through the motifs, wrapping from Future back to Japan. The texture set is
            // then released and rebuilt, while the map and the clear condition are kept.
            if (inputDevice.IsPush(ChangeMotifKey))
            {
                if (motif == Motif.Future)
                {
                    motif = Motif.Japan;
                }
                else
                {
                    motif++;
                }
                Dispose();
                initTexture();
            }

            if (inputDevice.IsPush(OutputKey))
            {
                output();
            }

            // Saves first, so the Main scene loads the edited file through the context's
            // StageFile. StageNum 0 and Difficulty -1 are passed along with it.
            if (inputDevice.IsPush(TestPlayKey))
            {
                output();

                (context as SceneContext).StageFile = stageFilename;
                (context as SceneContext).StageNum = 0;
                (context as SceneContext).Difficulty = -1;
                (context as SceneContext).SceneController.TransitScene(PRIREDORScenes.Main);
            }
            // Goes to stage select without saving, with Difficulty set to 0.
            if (inputDevice.IsPush(StageSelectKey))
            {
                (context as SceneContext).Difficulty = 0;
                (context as SceneContext).SceneController.TransitScene(PRIREDORScenes.StageSelect);
            }
        }

        #region カーソル移動

        /// <summary>
        /// Moves the cursor one cell per step with the key repeat described at startFast. Right has
        /// priority over Left, and Down over Up. Pressing toward a map edge fails the first
        /// condition and resets the counter, just like releasing the key.
        /// </summary>
        private void onMove_Cursor()
        {
            //左右移動
            if (inputDevice.IsPress(RightKey) && cursorX < sizeX - 1)
            {
                int i = moveLRCount++;
                if (i == 0)
                {
                    cursorX++;
                }
                else
                {
                    // By this point the counter has already been incremented, so the threshold
                    // test sees the new count.
                    if (moveLRCount > startFast && moveLRCount % moveFrame == 0)
                    {
                        cursorX++;
                    }
                }
            }
            else if (inputDevice.IsPress(LeftKey) && cursorX > 0)
            {
                int i = moveLRCount++;
                if (i == 0)
                {
                    cursorX--;
                }
                else
                {
                    if (moveLRCount > startFast && moveLRCount % moveFrame == 0)
                    {
                        cursorX--;
                    }
                }
            }
            else
            {
                moveLRCount = 0;
            }

            //上下移動
            if (inputDevice.IsPress(DownKey) && cursorY < sizeY - 1)
            {
                int i = moveUDCount++;
                if (i == 0)
                {
                    cursorY++;
                }
                else
                {
                    if (moveUDCount > startFast && moveUDCount % moveFrame == 0)
                    {
                        cursorY++;
                    }
                }
            }
            else if (inputDevice.IsPress(UpKey) && cursorY > 0)
            {
                int i = moveUDCount++;
                if (i == 0)
                {
                    cursorY--;
                }
                else
                {
                    if (moveUDCount > startFast && moveUDCount % moveFrame == 0)
                    {
                        cursorY--;
                    }
                }
            }
            else
            {
                moveUDCount = 0;
            }

            // The view shows 14 columns and 14 rows, from start to start+13, filling the 448
            // pixels between the 16-pixel frame borders (448 / 32 = 14). Scrolling by one tile is
            // enough because the cursor moves at most one cell per frame.
            if (cursorX < startX)
            {
                startX--;
            }
            else if (cursorX > startX + 13)
            {
                startX++;
            }
            if (cursorY < startY)
            {
                startY--;
            }
            else if (cursorY > startY + 13)
            {
                startY++;
            }
        }

        #endregion

        /// <summary>
        /// Copies the types, reallocates one column wider filled with Floor, then copies them back.
        /// By default a blank column is inserted at cursorX and later columns shift right. With
        /// width 5 and the cursor at 2, new columns 0 and 1 come from old 0 and 1, column 2 is
        /// Floor, and columns 3 to 5 come from old 2 to 4.
        /// </summary>
        private void addXLine()
        {
            MapTipType[,] oldMapData = new MapTipType[sizeY, sizeX];
            for (int i = 0; i < sizeY; i++)
            {
                for (int j = 0; j < sizeX; j++)
                {
                    oldMapData[i, j] = mapData[i, j].Type;
                }
            }

            sizeX++;
            mapData = new MapTip[sizeY, sizeX];
            for (int i = 0; i < sizeY; i++)
            {
                for (int j = 0; j < sizeX; j++)
                {
                    mapData[i, j] = new MapTip(MapTipType.Floor);
                }
            }

            if (!inputDevice.IsPress(AddLineOptionKey))
            {
                for (int i = 0; i < sizeY; i++)
                {
                    for (int j = 0; j < cursorX; j++)
                    {
                        mapData[i, j].Type = oldMapData[i, j];
                    }
                    for (int j = cursorX + 1; j < sizeX; j++)
                    {
                        mapData[i, j].Type = oldMapData[i, j - 1];
                    }
                }
                // A start at or right of the inserted column moves with its cell. A start of -1
                // never passes this test, because cursorX is at least 0.
                if (playerX >= cursorX)
                {
                    playerX++;
                }
            }
            else
            {
                // With RightShift held, the blank column is appended at the right edge, so nothing
                // shifts and the start is unchanged.
                for (int i = 0; i < sizeY; i++)
                {
                    for (int j = 0; j < sizeX - 1; j++)
                    {
                        mapData[i, j].Type = oldMapData[i, j];
                    }
                }
            }
        }

        /// <summary>
        /// Works like addXLine on rows. A blank row goes in at cursorY and lower rows move down, or
        /// with RightShift held it is appended at the bottom.
        /// </summary>
        private void addYLine()
        {
            MapTipType[,] oldMapData = new MapTipType[sizeY, sizeX];
            for (int i = 0; i < sizeY; i++)
            {
                for (int j = 0; j < sizeX; j++)
                {
                    oldMapData[i, j] = mapData[i, j].Type;
                }
            }

            sizeY++;
            mapData = new MapTip[sizeY, sizeX];
            for (int i = 0; i < sizeY; i++)
            {
                for (int j = 0; j < sizeX; j++)
                {
                    mapData[i, j] = new MapTip(MapTipType.Floor);
                }
            }

            if (!inputDevice.IsPress(AddLineOptionKey))
            {
                for (int i = 0; i < sizeX; i++)
                {
                    for (int j = 0; j < cursorY; j++)
                    {
                        mapData[j, i].Type = oldMapData[j, i];
                    }
                    for (int j = cursorY + 1; j < sizeY; j++)
                    {
                        mapData[j, i].Type = oldMapData[j - 1, i];
                    }
                }
                if (playerY >= cursorY)
                {
                    playerY++;
                }
            }
            else
            {
                for (int i = 0; i < sizeY - 1; i++)
                {
                    for (int j = 0; j < sizeX; j++)
                    {
                        mapData[i, j].Type = oldMapData[i, j];
                    }
                }
            }
        }

        /// <summary>
        /// Removes the column under the cursor, but never shrinks the map below one column. Later
        /// columns slide left into its place.
        /// </summary>
        private void deleteXLine()
        {
            if (sizeX == 1)
            {
                return;
            }

            MapTipType[,] oldMapData = new MapTipType[sizeY, sizeX];
            for (int i = 0; i < sizeY; i++)
            {
                for (int j = 0; j < sizeX; j++)
                {
                    oldMapData[i, j] = mapData[i, j].Type;
                }
            }

            sizeX--;
            mapData = new MapTip[sizeY, sizeX];
            for (int i = 0; i < sizeY; i++)
            {
                for (int j = 0; j < sizeX; j++)
                {
                    mapData[i, j] = new MapTip(MapTipType.Floor);
                }
            }

            if (cursorX != sizeX)
            {
                for (int i = 0; i < sizeY; i++)
                {
                    for (int j = 0; j < cursorX; j++)
                    {
                        mapData[i, j].Type = oldMapData[i, j];
                    }
                    for (int j = cursorX; j < sizeX; j++)
                    {
                        mapData[i, j].Type = oldMapData[i, j + 1];
                    }
                }
            }
            else
            {
                // The cursor was on the removed last column, so the rest copies straight across
                // and the cursor steps left to stay inside the map.
                for (int i = 0; i < sizeY; i++)
                {
                    for (int j = 0; j < sizeX; j++)
                    {
                        mapData[i, j].Type = oldMapData[i, j];
                    }
                }
                cursorX--;
            }
            // A start right of the cursor shifts left with its cell. A start on the removed column
            // keeps its index. When the last column was removed and the cursor moved from 4 to 3,
            // a start at 4 becomes 3.
            if (cursorX < playerX)
            {
                playerX--;
            }
        }

        /// <summary>
        /// Works like deleteXLine on rows. The map keeps at least one row, and lower rows slide up.
        /// </summary>
        private void deleteYLine()
        {
            if (sizeY == 1)
            {
                return;
            }

            MapTipType[,] oldMapData = new MapTipType[sizeY, sizeX];
            for (int i = 0; i < sizeY; i++)
            {
                for (int j = 0; j < sizeX; j++)
                {
                    oldMapData[i, j] = mapData[i, j].Type;
                }
            }

            sizeY--;
            mapData = new MapTip[sizeY, sizeX];
            for (int i = 0; i < sizeY; i++)
            {
                for (int j = 0; j < sizeX; j++)
                {
                    mapData[i, j] = new MapTip(MapTipType.Floor);
                }
            }

            if (cursorY != sizeY)
            {
                for (int i = 0; i < sizeX; i++)
                {
                    for (int j = 0; j < cursorY; j++)
                    {
                        mapData[j, i].Type = oldMapData[j, i];
                    }
                    for (int j = cursorY; j < sizeY; j++)
                    {
                        mapData[j, i].Type = oldMapData[j + 1, i];
                    }
                }
            }
            else
            {
                for (int i = 0; i < sizeY; i++)
                {
                    for (int j = 0; j < sizeX; j++)
                    {
                        mapData[i, j].Type = oldMapData[i, j];
                    }
                }
                cursorY--;
            }
            if (cursorY < playerY)
            {
                playerY--;
            }
        }

        #region 出力

        /// <summary>
        /// FileMode.Create truncates any existing file. Each row line starts as null, and C#
        /// concatenation treats null as empty, so the first character starts the string.
        /// </summary>
        private void output()
        {
            using (FileStream fs = new FileStream(DataPath + stageFilename, FileMode.Create))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                // The header matches what loadStageData_Exist parses: width, height, condition
                // character and motif integer.
                sw.WriteLine(String.Format("{0},{1},{2},{3}", sizeX, sizeY, getClearConditionChar(), (int)motif));
                for (int i = 0; i < sizeY; i++)
                {
                    String line = null;
                    for (int j = 0; j < sizeX; j++)
                    {
                        line += getObjectChar(mapData[i, j].Type, j, i);
                    }
                    sw.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// The specific-block mode reuses the tile letters. The coordinates -9999 can never match
        /// the player, which is either -1 or a grid index, so 'P' is never returned here.
        /// </summary>
        private char getClearConditionChar()
        {
            switch (clearCondition)
            {
                case ClearCondition.DisappearAllBlocks:
                    return '0';
                case ClearCondition.ArriveGoal:
                    return '1';
                case ClearCondition.DisappearSpecificBlocks:
                    return getObjectChar(clearConditionBlockType, -9999, -9999);
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// The inverse of the loader's character table. The player cell is written as 'P' whatever
        /// its type, and the loader reads 'P' back as Floor. Any type not listed here throws.
        /// </summary>
        private char getObjectChar(MapTipType type, int x, int y)
        {
            if (x == playerX && y == playerY)
            {
                return 'P';
            }
            switch (type)
            {
                case MapTipType.Floor:
                    return '0';
                case MapTipType.Wall:
                    return '1';
                case MapTipType.Goal:
                    return 'G';
                case MapTipType.Hole:
                    return '#';
                case MapTipType.Red2:
                    return 'a';
                case MapTipType.Blue2:
                    return 'b';
                case MapTipType.Yellow2:
                    return 'c';
                case MapTipType.Green2:
                    return 'd';
                case MapTipType.Red3:
                    return 'A';
                case MapTipType.Blue3:
                    return 'B';
                case MapTipType.Yellow3:
                    return 'C';
                case MapTipType.Green3:
                    return 'D';
                case MapTipType.Red4:
                    return 'W';
                case MapTipType.Blue4:
                    return 'X';
                case MapTipType.Yellow4:
                    return 'Y';
                case MapTipType.Green4:
                    return 'Z';
                default:
                    throw new Exception();
            }
        }
        #endregion

        /// <summary>
        /// Draw order gives the layering: ground, then raised tiles and the player, then the frame
        /// over the map edges, then the side panel, then the cursor on top.
        /// </summary>
        public override void OnDraw(object context)
        {
            dgDevice.Clear(Color.Black);
            dgDevice.BeginScene();

            drawBlockFirst();
            drawBlockSecond();
            drawFrame();
            drawRightObject();
            drawCursor();

            dgDevice.EndScene();
            dgDevice.Present();
        }

        #region DrawOnDraw
        //引数のエリアを使って、マップ上に表示していいか決める
        private bool calcDrawXAndDrawCheck(int x, out int drawX)
        {
            // Screen x is (x - startX) * 32 + 16. For example, x = 5 with startX = 2 gives 112.
            // Cells are culled outside -48 to 480, and the frame hides any partly visible ones.
            drawX = x * 32 + 16 - startX * 32;
            if (drawX < -48 || drawX > 480)
            {
                return false;
            }
            return true;
        }
        //引数のエリアを使って、マップ上に表示していいか決める
        private bool calcDrawYAndDrawCheck(int y, out int drawY)
        {
            // The 23-pixel offset means raised sprites, drawn at drawY - 7, begin at y = 16, right
            // below the top frame.
            drawY = y * 32 + 23 - startY * 32;
            if (drawY < -48 || drawY > 480)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a tile type to the objectTexture region set in initTexture. Any other type returns
        /// -1.
        /// </summary>
        private int getRectangleNo(MapTipType type)
        {
            switch (type)
            {
                case MapTipType.Goal:
                    return 9;
                case MapTipType.Floor:
                    return 10;
                case MapTipType.Wall:
                    return 11;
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
                default:
                    return -1;
            }
        }

        /// <summary>
        /// The ground pass gives every visible cell its own tile if it is a Hole or Goal. Every
        /// other cell gets Floor, which sits underneath any wall or block drawn in the next pass.
        /// </summary>
        private void drawBlockFirst()
        {
            for (int drawY, i = 0; i < sizeY; i++)
            {
                if (calcDrawYAndDrawCheck(i, out drawY))
                {
                    for (int drawX, j = 0; j < sizeX; j++)
                    {
                        if (calcDrawXAndDrawCheck(j, out drawX))
                        {
                            int no;
                            if (mapData[i, j].Type == MapTipType.Hole)
                            {
                                no = getRectangleNo(MapTipType.Hole);
                            }
                            else if (mapData[i, j].Type == MapTipType.Goal)
                            {
                                no = getRectangleNo(MapTipType.Goal);
                            }
                            else
                            {
                                no = getRectangleNo(MapTipType.Floor);
                            }
                            dgDevice.DrawTexture(objectTexture, no, drawX, drawY, Color.White);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rows are drawn top to bottom, so each raised sprite overlaps the 7 pixels of the row
        /// above. The player marker is drawn after its cell's object so it appears on top.
        /// </summary>
        private void drawBlockSecond()
        {
            for (int drawY, i = 0; i < sizeY; i++)
            {
                if (calcDrawYAndDrawCheck(i, out drawY))
                {
                    for (int drawX, j = 0; j < sizeX; j++)
                    {
                        if (calcDrawXAndDrawCheck(j, out drawX))
                        {
                            int no = getRectangleNo(mapData[i, j].Type);
                            if (isWall(i, j))
                            {
                                dgDevice.DrawTexture(objectTexture, no, drawX, drawY-7, Color.White);
                            }
                            else if (isBlock(i, j))
                            {
                                dgDevice.DrawTexture(objectTexture, no, drawX, drawY-7, Color.White);
                            }
                            if (j == playerX && i == playerY)
                            {
                                dgDevice.DrawTexture(charaTexture, 0, drawX, drawY-7, Color.White);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A 16-pixel blue border around the 480x480 map area. It covers tiles at the edges that
        /// culling still lets through.
        /// </summary>
        private void drawFrame()
        {
            Color c = Color.Blue;
            dgDevice.DrawBox(0, 0, 480, 16, c);
            dgDevice.DrawBox(0, 0, 16, 480, c);
            dgDevice.DrawBox(0, 464, 480, 16, c);
            dgDevice.DrawBox(464, 0, 16, 480, c);
        }

        /// <summary>
        /// The panel starts at x = 480. It shows the selected tile at (500, 100) and the clear
        /// condition below it. In the specific-block mode, the block sprite is drawn first and
        /// label region 2 is laid over it at the same position.
        /// </summary>
        private void drawRightObject()
        {
            dgDevice.DrawBox(480, 0, 160, 480, Color.Blue);

            int no = getRectangleNo(selectType);
            dgDevice.DrawTexture(objectTexture, no, 500, 100, Color.White);

            switch (clearCondition)
            {
                case ClearCondition.ArriveGoal:
                    dgDevice.DrawTexture(rightObject, 0, 490, 240, Color.White);
                    break;
                case ClearCondition.DisappearAllBlocks:
                    dgDevice.DrawTexture(rightObject, 1, 490, 244, Color.White);
                    break;
                case ClearCondition.DisappearSpecificBlocks:
                    dgDevice.DrawTexture(objectTexture, getRectangleNo(clearConditionBlockType), 490, 240, Color.White);
                    dgDevice.DrawTexture(rightObject, 2, 490, 240, Color.White);
                    break;
            }
        }

        /// <summary>
        /// The visibility result is ignored because scrolling keeps the cursor inside the view. The
        /// box is 32x32 in semi-transparent red, with alpha 192, over the flat tile area.
        /// </summary>
        private void drawCursor()
        {
            int x;
            calcDrawXAndDrawCheck(cursorX, out x);
            int y;
            calcDrawYAndDrawCheck(cursorY, out y);

            dgDevice.DrawBox(x, y, 32, 32, Color.FromArgb(192, 255, 0, 0));
        }

        #endregion

        /// <summary>
        /// Nothing is kept here that needs restoring when the device is lost.
        /// </summary>
        public override void OnLost(object context)
        {
        }
    }
}
