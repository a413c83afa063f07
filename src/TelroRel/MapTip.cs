/*
 * Describes one cell of the map: its type, its current state, a timer tied to that state and the
 * kick effect drawn on it. Setting State always restarts the timer, so any code that changes state
 * also starts a new timing run. The copy constructor builds a new KickEffect, so saved copies
 * never share an effect with the live map.
 */
using System;
namespace TelroRel            //変数定義
{
    class MapTip
    {
        private MapTipType type;        //マップの種類
        private MapTipState state;      //マップタイプの状態
        private int count;              //タイマー
        private KickEffect kickEffect;  //地面を殴ったエフェクト
        public MapTipType Type
        {
            get { return type; }
            set { type = value; }
        }
        public MapTipState State
        {
            get { return state; }
            set
            {
                // Assigning the same state again still resets the count to zero.
                state = value;
                count = 0;
                //変更がかかるたびにタイマーをリセット
            }
        }
        public int Count
        {
            get { return count; }
            set { count = value; }
        }
        public KickEffect KickEffect
        {
            get { return kickEffect; }
            set { kickEffect = value; }
        }
        public MapTip(MapTipType type)                          //コンストラクタ
        {
            this.type = type;
            state = MapTipState.Normal;
            count = 0;
            kickEffect = new KickEffect();
        }
        /// <summary>
        /// The data argument must not be null.
        /// </summary>
        public MapTip(MapTip data)                              //コピーコンストラクタ
        {
            type = data.type;
            state = data.state;
            count = data.count;
            // A shared effect here would let later changes to the live cell alter the copy.
            kickEffect = new KickEffect(data.KickEffect);
        }
    }
}
