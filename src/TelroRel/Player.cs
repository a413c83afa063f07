/*
 * The player is a map cell of type Player that also carries its grid position, an animation
 * counter and the way it is facing. It starts facing down with an animation count of zero.
 */
namespace TelroRel            //変数定義
{
    class Player : MapTip
    {
        private int x;                          //座標
        private int y;
        private int animationCount;             //アニメーションに使用
        private InputData direction;            //主人公が見ている方向
        public int X
        {
            get { return x; }
            set { x = value; }
        }
        public int Y
        {
            get { return y; }
            set { y = value; }
        }
        public int AnimationCount
        {
            get { return animationCount; }
            set { animationCount = value; }
        }
        public InputData Direction
        {
            get { return direction; }
            set { direction = value; }
        }
        public Player(int x, int y) :                           //コンストラクタ
            base(MapTipType.Player)
        {
            this.x = x;
            this.y = y;
            animationCount = 0;
            direction = InputData.Down;
        }
    }
}
