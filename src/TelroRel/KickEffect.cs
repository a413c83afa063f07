/*
 * Holds the state of one kick effect on a map cell: whether it is active, a counter for how long
 * until it ends, which way it spreads and how large it is. A new effect starts inactive, with a
 * count of zero, no direction and normal size. The copy constructor copies all four fields, so a
 * copied cell gets its own separate effect object.
 */
using System.Windows.Forms;
namespace TelroRel                                //変数定義
{
    class KickEffect
    {
        private bool inEffect;                          //敵が吹っ飛んでるか
        private int count;                              //効果が終了するまでの時間
        private InputData direction;                    //どっち向きにエフェクトを広げるか
        private KickEffectSize size;                    //効果の大きさ
        public bool InEffect
        {
            get { return inEffect; }
            set { inEffect = value; }
        }
        public int Count
        {
            get { return count; }
            set { count = value; }
        }
        public InputData Direction
        {
            get { return direction; }
            set { direction = value; }
        }
         public KickEffectSize Size
        {
            get { return size; }
            set { size = value; }
        }
        public KickEffect()                                 //コンストラクタ
        {
            inEffect = false;
            count = 0;
            direction = InputData.None;
            size = KickEffectSize.Normal;
        }
        /// <summary>
        /// The data argument must not be null, since its fields are read directly.
        /// </summary>
        public KickEffect(KickEffect data)                  //コピーコンストラクタ
        {
            inEffect = data.inEffect;
            count = data.count;
            direction = data.direction;
            size = data.size;
        }
    }
}
