/*
 * Holds the mutable state that Main passes to the scene controller on every frame. Main sets the
 * devices and controller during initialization, and any code holding the context can read or
 * overwrite the stage file, difficulty, stage number and VoxID. Every property is a plain get and
 * set with no validation. Reference members stay null and ints stay 0 until they are assigned.
 */
using Microsoft.DirectX.DirectSound;

namespace TelroRel {
    class SceneContext {
        private MyUtil.DGDevice dgdevice_;
        private Microsoft.DirectX.DirectSound.Device soundDevice_;
        private MyUtil.InputDevice inputDevice_;
        private int voxid_;

        private scn_tst.scene.SceneController<PRIREDORScenes> sceneController_;

        // 2009/6/10
        private string stageFile_;

        // 2009/6/12
        private int difficulty;
        private int stageNum;
				
        public MyUtil.DGDevice dgDevice {
            get { return dgdevice_; }
            set { dgdevice_ = value; }
        }
        
        public Device SoundDevice {
            get { return soundDevice_; }
            set { soundDevice_ = value; }
        }

        public MyUtil.InputDevice InputDevice {
            get { return inputDevice_; }
            set { inputDevice_ = value; }
        }

        public int VoxID {
            get { return voxid_; }
            set { voxid_ = value; }
        }

        // 2009/6/10
        public string StageFile {
            get { return stageFile_; }
            set { stageFile_ = value; }
        }

        /// <summary>
        /// 難易度
        /// </summary>
        public int Difficulty {
            get { return difficulty; }
            set { difficulty = value; }
        }
        /// <summary>
        /// ステージ番号
        /// </summary>
        public int StageNum {
            get { return stageNum; }
            set { stageNum = value; }
        }

        /// <summary>
        /// This exposes the same controller that Main calls DoFrame on each frame.
        /// </summary>
        public scn_tst.scene.SceneController<PRIREDORScenes> SceneController {
            get { return sceneController_; }
            set { sceneController_ = value; }
        }
    }
}
