/*
 * Builds scenes by name and runs the title scene, which fades the background in over 200 ms and
 * then pulses a three-part message over looping music. OnMove advances the fade, polls every key
 * and follows MainForm's volume. OnDraw renders using the opacities OnMove left behind. Any pushed
 * key asks the controller for stage select, whose switch calls Dispose.
 */
using System;
using System.Drawing;
using Microsoft.DirectX.DirectInput;
using scn_tst.scene;
using MyUtil;

namespace TelroRel
{
	public class PRIREDORSceneFactory : ISceneFactory<PRIREDORScenes>
	{
		public PRIREDORSceneFactory()
		{

		}

		/// <summary>
		/// Each listed name gets a new instance; any other name yields null.
		/// </summary>
		public SceneBase create(PRIREDORScenes name)
		{
			switch (name)
			{
				case PRIREDORScenes.Title:
					return new TitleScene();
				case PRIREDORScenes.StageSelect:
					return new StageSelect();
				case PRIREDORScenes.Main:
					return new MainScene();
                case PRIREDORScenes.Edit:
                    return new EditScene();
            }
			return null;
		}
	}
	
	public class TitleScene : scn_tst.scene.SceneBase, IDisposable
	{
		/// <summary>
		/// Region indices into one texture: the background is the left 640x480, and the message
		/// pieces sit stacked in the strip from x 640.
		/// </summary>
		private enum TextureRegion
		{
			Bg,
			msgPress,
			msgAny,
			msgKey
		};
		private DGTexture texture;
		private int voxBGM;
		private int bgmVolume;

        private enum StateType { Start, Normal, End };
        /// <summary>
        /// Defaults to Start, so the fade-in begins on the first frame.
        /// </summary>
        private StateType state_;
        private int startTime_;
        private float globalOpacity;
        private float msgOpacity = 1.0f;

		public TitleScene()
		{
		}

		public override void Initialize(object context)
		{
			texture = new DGTexture(@"./image/title.png", Color.FromArgb(0, 0, 0, 0), 4);
			texture.SetArea((int)TextureRegion.Bg, 0, 0, 640, 480);
			texture.SetArea((int)TextureRegion.msgPress, 640, 0, 110, 65);
            texture.SetArea((int)TextureRegion.msgAny, 640, 80, 85, 55);
            texture.SetArea((int)TextureRegion.msgKey, 640, 140, 107, 58);

            voxBGM = Vox.Load(@"./sound/bossa.ogg");
            Vox.SetLoop(voxBGM, 9999);
			Vox.Play(voxBGM);

            // Taken after loading, so the fade is timed from the end of setup.
            startTime_ = System.Environment.TickCount;
			bgmVolume = MainForm.BGMVolume;
            setVolume();
		}

		public void Dispose()
		{
			Vox.Pause(voxBGM);
			Vox.Delete(voxBGM);
			texture.Dispose();
		}

		private void setVolume()
		{
			// The player takes -10000 (silent) to 0, so a setting of 3 sends -4000 and 5 sends 0.
			Vox.SetVolume(voxBGM, bgmVolume*2000 - 10000);
		}

		private void checkVolume()
		{
            if (bgmVolume != MainForm.BGMVolume)
            {
		        bgmVolume = MainForm.BGMVolume;
                setVolume();
            }
		}

		public override void OnMove(object context)
		{
			SceneContext c = (SceneContext)context;

			// Polls key codes 0..255. Extra keys just re-reserve the same switch, which the
			// controller applies next frame, so this frame still moves and draws.
			for (int i=0; i<256; i++)
			{
				if (c.InputDevice.IsPush((Key)i))
				{
					c.SceneController.TransitScene(PRIREDORScenes.StageSelect);
				}
			}

            int t = System.Environment.TickCount;
            switch (state_)
            {
                case StateType.Start:
                    // At 100 ms the opacity is 0.5. Past 200 ms it locks to 1 and the timer
                    // restarts, so the pulse starts from zero.
                    if (t - startTime_ > 200)
                    {
                        globalOpacity = 1.0f;
                        state_ = StateType.Normal;
                        startTime_ = t;
                    }
                    else
                    {
                        globalOpacity = ((float)(t - startTime_) / 200);
                    }
                    break;
                case StateType.Normal:
                    // Period of about 1500 ms: 0 ms gives 1.4, clamped to 1, and 750 ms gives 0.4,
                    // the lowest value.
                    msgOpacity = (float)((Math.Cos((t - startTime_) * 0.004188666666666667) + 1) * 0.5) + 0.4f;
                    msgOpacity = Math.Min(1.0f, msgOpacity);
                    break;
                case StateType.End:
                    break;
            }

			checkVolume();
		}

		public override void OnDraw(object context)
		{
			SceneContext c = (SceneContext)context;
			c.dgDevice.Clear(Color.Black);
			c.dgDevice.BeginScene();
			c.dgDevice.DrawTexture(texture,(int)TextureRegion.Bg, 0, 0, Color.FromArgb((int)(255*globalOpacity),255,255,255));
			// One shared colour, scaled by the fade-in, so the three pieces pulse together.
			Color msgColor = Color.FromArgb((int)(255 * globalOpacity * msgOpacity), 255, 255, 255);
			c.dgDevice.DrawTexture(texture, (int)TextureRegion.msgPress, 160, 355, msgColor);
			c.dgDevice.DrawTexture(texture, (int)TextureRegion.msgAny, 278, 373, msgColor);
			c.dgDevice.DrawTexture(texture, (int)TextureRegion.msgKey, 370, 370, msgColor);
			c.dgDevice.EndScene();
			c.dgDevice.Present();
		}

		public override void OnLost(object context)
		{
		}
	}
}
