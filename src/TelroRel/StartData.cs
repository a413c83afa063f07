/*
 * Records the map's cell types and the player's position at the start. These values can be read
 * later but not changed, because the class has only getters.
 */
using System;
namespace TelroRel                                //変数定義
{
    class StartData             //スタート時状態を保存しておく
    {
        private MapTipType[,] mapTipType;               //マップの種類
        private int playerX;                            //座標
        private int playerY;
        public MapTipType[,] MapTipType
        {
            get { return mapTipType; }
        }
        public int PlayerX
        {
            get { return playerX; }
        }
        public int PlayerY
        {
            get { return playerY; }
        }
        public StartData(MapTip[,] mapTip,             //コンストラクタ
              int sizeX, int sizeY, int playerX_, int playerY_)
        {
            // The array is indexed row first, [y, x], and mapTip must be at least sizeY by sizeX.
            // Only each cell's type is kept; its state, count and kick effect are dropped.
            mapTipType = new MapTipType[sizeY, sizeX];
            for (int y = 0; y < sizeY; y++)
            {
                for (int x = 0; x < sizeX; x++)
                {
                    mapTipType[y, x] = mapTip[y, x].Type;
                }
            }
            playerX = playerX_;
            playerY = playerY_;
        }
    }
}
