/*
 * Runs one scene at a time. Each DoFrame applies a pending switch, then moves and draws the
 * current scene. TransitScene only records the target, and Terminate ends all later frames.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace scn_tst.scene
{
    public class SceneController<SceneName>
    {
        private ISceneFactory<SceneName> factory_ = null;
        private SceneBase currentScene_ = null;
        private bool transitReserved_ = false;
        private bool terminated_ = false;
        private SceneName nextScene_;

        public void SetFactory(ISceneFactory<SceneName> f)
        {
            factory_ = f;
        }

        /// <summary>
        /// Returns false after Terminate, with no factory during a switch, or when no scene exists
        /// yet, which holds until the first TransitScene.
        /// </summary>
        public bool DoFrame(object context)
        {
            if (terminated_)
            {
                return false;
            }

            if (transitReserved_)
            {
                // Cleared before creating the next scene, so a TransitScene made from its
                // Initialize survives to the next frame.
                transitReserved_ = false;

                // Dispose current scene if needed.
                if (currentScene_ as IDisposable != null)
                {
                    (currentScene_ as IDisposable).Dispose();
                }

                // Create a next scene.
                SceneBase nextScene = null;
                if (factory_ != null)
                {
                    nextScene = factory_.create(nextScene_);
                    // The old scene has already been disposed, so its resources are released
                    // before the new one loads.
                    nextScene.Initialize(context);
                }
                else
                {
                    return false;
                }

                currentScene_ = nextScene;
            }

            // Main loop of the current scene
            if (currentScene_ == null)
            {
                return false;
            }
            currentScene_.OnMove(context);
            currentScene_.OnDraw(context);

            return true;
        }

        public void Terminate()
        {
            terminated_ = true;
        }

        public void TransitScene(SceneName n)
        {
            transitReserved_ = true;
            nextScene_ = n;
        }
    }
}
