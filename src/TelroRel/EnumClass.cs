/*
 * Declares the named constants the game shares: play states, four-way input with a None value, map
 * tile kinds and their per-tile motion states, sound effects, stage themes, clear conditions, kick
 * effect sizes and the scene list. Each enum keeps default numbering from zero.
 */
using scn_tst.scene;

namespace TelroRel
{
    enum GameState
    {
        Normal,//ゲーム中
        Clear,//クリアしたとき
        Scroll,//ステージ切り替え時のスクロール中
        Menu,//メニュー画面　
        Help//ヘルプ表示用
    }

    enum InputData//キー入力
    {
        Left,
        Right,
        Up,
        Down,
        None
    }

    enum MapTipType//マップチップステータス
    {
        Floor,
        Wall,
        Red2,
        Blue2,
        Yellow2,
        Green2,
        Red3,
        Blue3,
        Yellow3,
        Green3,
        Red4,
        Blue4,
        Yellow4,
        Green4,
        Hole,
        Goal,
        Floor2,
        Wall0,
        Wall2,
        Wall3,
        Wall4,
        Wall5,
        Wall6,
        Wall7,
        Wall8,
        Wall9,
        Player,
    }

    enum SE
    {
        Walk,
        Kick,
        Move1,
        Move2,
        Move3,
        Disappear1,
        Disappear2,
        Disappear3,
        Undo,
        Fall,
        Dash,
        Menu,
        MenuSelect,

        /// <summary>
        /// Kept after every real effect so its value, 13, equals how many effects precede it; new
        /// effects belong above it.
        /// </summary>
        SENum,//SEの数
    }

    enum Motif
    {
        Japan,
        Europe,
        Jazz,
        Future
    }

    enum ClearCondition
    {
        DisappearAllBlocks,
        ArriveGoal,
        DisappearSpecificBlocks
    }

    enum MapTipState
    {
        Normal,
        MoveLeft,
        MoveRight,
        MoveUp,
        MoveDown,
        Disappear,
        Fall,
        Kick
    }

    enum KickEffectSize
    {
        Small,
        Normal,
        Big
    }

    /// <summary>
    /// The only public enum here, so public generic code can take it as a scene name type.
    /// </summary>
    public enum PRIREDORScenes
    {
        Title,
        StageSelect,
        Main,
        Edit,
    }
}
