/*
 * Keeps one undo step: a full copy of the map before a move, plus the scroll position, the
 * player's position, animation count and direction, and the text of the move handled. The
 * constructor copies only the map. The caller must set all other fields through the properties,
 * and until then they keep their default values.
 */
namespace TelroRel                                //変数定義
{
    class UndoData
    {
        MapTip[,] mapTip;                           //Undo前の状態
        private int scrollX;                        //スクロール情報
        private int scrollY;
        private int playerX;                        //プレイヤーの情報
        private int playerY;
        private int playerAnimationCount;
        private InputData playerDirection;
        private string moveString;                  //処理した文字情報
        public MapTip[,] MapTip
        {
            get { return mapTip; }
            set { mapTip = value; }
        }
        public int ScrollX
        {
            get { return scrollX; }
            set { scrollX = value; }
        }
        public int ScrollY
        {
            get { return scrollY; }
            set { scrollY = value; }
        }
        public int PlayerX
        {
            get { return playerX; }
            set { playerX = value; }
        }
        public int PlayerY
        {
            get { return playerY; }
            set { playerY = value; }
        }
        public int PlayerAnimationCount
        {
            get { return playerAnimationCount; }
            set { playerAnimationCount = value; }
        }
        public InputData PlayerDirection
        {
            get { return playerDirection; }
            set { playerDirection = value; }
        }
        public string MoveString
        {
            get { return moveString; }
            set { moveString = value; }
        }
        public UndoData(MapTip[,] data,            //コンストラクタ
             int sizeY, int sizeX)
        {
            mapTip = new MapTip[sizeY, sizeX];
            for (int y = 0; y < sizeY; y++)
            {
                for (int x = 0; x < sizeX; x++)
                {
                    // Each cell is copied through the MapTip copy constructor, so later edits to
                    // the live map do not change this saved state. A Player stored in the grid
                    // comes back as a plain MapTip, so its extra fields are not kept here. The
                    // player's position and direction are kept in this class's own fields.
                    mapTip[y, x] = new MapTip(data[y, x]);
                }
            }
        }
    }
}
