/*
 * Creates the Direct3D, DirectSound and DirectInput devices for a form, bundles them with a scene
 * controller into one shared context, and then advances the game by one frame per call.
 * InitializeApplication must return true before MainLoop is used, because MainLoop reads the input
 * device, controller and context that it fills in. A device that fails to start shows an error box
 * and makes initialization return false, so later devices stay null. MainLoop polls input, offers
 * to quit on Escape, and otherwise hands the frame to the scene controller.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectSound;
using MyUtil;
using scn_tst.scene;

namespace TelroRel {
    public class Main : IDisposable {
        MainForm form;
        DGDevice dgdevice;

        Microsoft.DirectX.DirectSound.Device soundDevice;
        InputDevice inputDevice;
        SceneController<PRIREDORScenes> sceneController;

        SceneContext context;
        public bool InitializeApplication(MainForm form) {
            this.form = form;

            // Direct3D
            try {
                dgdevice = new DGDevice(this.form);
            }
            catch (Microsoft.DirectX.DirectXException ex) {
                MessageBox.Show(ex.ToString(), 
                    "Direct3Dの初期化に失敗しました。",
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
                // Returning here leaves the sound and input devices null, which Dispose must
                // tolerate because Program still disposes this object.
                return false;
            }

            // DirectSound
            try {
                soundDevice = new Microsoft.DirectX.DirectSound.Device();
                soundDevice.SetCooperativeLevel(
                    this.form,
                    Microsoft.DirectX.DirectSound.CooperativeLevel.Priority);
            }
            catch (Microsoft.DirectX.DirectXException ex) {
                MessageBox.Show(ex.ToString(),
                    "DirectSoundの初期化に失敗しました。",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return false;
            }

            // DirectInput
            try {
                inputDevice = new InputDevice();
                inputDevice.Init(this.form);
            }
            catch (Microsoft.DirectX.DirectXException ex) {
                MessageBox.Show(ex.ToString(),
                    "DirectInputの初期化に失敗しました。",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return false;
            }

            inputDevice.GetState();

            // シーンコントローラ
            sceneController = new SceneController<PRIREDORScenes>();
            sceneController.SetFactory(new PRIREDORSceneFactory());


            //--- ここから：ゲーム固有の初期化 //※※※※※※※※※※※

            context = new SceneContext();
            context.dgDevice = dgdevice;
            context.SoundDevice = soundDevice;
            context.InputDevice = inputDevice;
            // The same context instance is passed to every DoFrame call, so values scenes write
            // into it persist across frames and scene changes.
            context.SceneController = sceneController;

            // Title must be requested after the context is complete, since scenes read devices
            // from it. The -edit switch starts the stage editor instead.
            sceneController.TransitScene(Array.IndexOf(Environment.GetCommandLineArgs(), "-edit") > 0 ? PRIREDORScenes.Edit : PRIREDORScenes.Title);

            //--- ここまで：ゲーム固有の初期化ここまで //※※※※※※※

            return true;
        }
        /// <summary>
        /// メインループ
        /// </summary>
        public void MainLoop() {
            // Without focus the whole frame is skipped, so neither input nor scenes advance, even
            // though Program's timer keeps calling this method.
            if (!form.Focused) {
                return;
            }
            inputDevice.GetState();
            // The confirmation box appears only when Escape is reported pushed. Answering No falls
            // through and the frame still runs.
            if (inputDevice.IsPush(Key.Escape) &&
                MessageBox.Show("ゲームを終了しますか？"
                    , "GoGo 働け！ コーデリア！", MessageBoxButtons.YesNo
                    , MessageBoxIcon.Question) == DialogResult.Yes) {

                form.Close();
                // Returning prevents DoFrame from running on a form that is already closing.
                return;
            }

            //--- ここから：ゲーム固有の処理 //※※※※※※※※※※※※※※※※※※※※※※※

            bool ret = this.sceneController.DoFrame(context);
            // A false result from DoFrame is the way scenes end the game, since closing the form
            // ends Program's while (form.Created) loop.
            if (!ret) {
                form.Close();

            }

            //--- ここまで：ゲーム固有の処理ここまで //※※※※※※※※※※※※※※※※※※※
        }

        /// <summary>
        /// Only the sound device is released here. The null check covers the case where
        /// initialization failed before that device was created.
        /// </summary>
        public void Dispose() {
            //--ここから：ゲーム固有の終了処理 //※※※※※※※※※※※※※※
            if (soundDevice != null) {
                soundDevice.Dispose();
            }

            //--ここまで：ゲーム固有の終了処理ここまで //※※※※※※※※
        }
    }
}
