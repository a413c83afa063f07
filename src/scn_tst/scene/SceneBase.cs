/*
 * Declares the four steps each scene must implement: initialize, move, draw and lost, each given
 * an untyped context object.
 */
using System;

namespace scn_tst.scene
{
    public abstract class SceneBase
    {
        public abstract void Initialize(Object context);
        public abstract void OnMove(Object context);
        public abstract void OnDraw(Object context);
        public abstract void OnLost(Object context);
    }
}
