using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using scn_tst.scene;
using TelroRel;
using Xunit;

namespace TelroRel.Tests
{
    /// <summary>
    /// The program as Program.Main joins it: a MainForm, Main.InitializeApplication, then frames
    /// through Main.MainLoop. Keys go to the form as KeyDown and KeyUp, a frame apart.
    /// </summary>
    class Game : IDisposable
    {
        public readonly MainForm Form;
        public readonly Main Main;

        public Game()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Form = new MainForm();
            Main = new Main();
            Assert.True(Main.InitializeApplication(Form));
            Form.Show();
            Form.Activate();
            Application.DoEvents();
        }

        public SceneContext Context { get { return (SceneContext)field(Main, "context"); } }
        public SceneController<PRIREDORScenes> Controller { get { return Context.SceneController; } }
        public SceneBase Scene { get { return (SceneBase)field(Controller, "currentScene_"); } }

        public void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Application.DoEvents();
                Main.MainLoop();
            }
        }

        public void Press(Keys key, int framesAfter = 1)
        {
            Down(key);
            Frames(1);
            Up(key);
            Frames(framesAfter);
        }

        /// <summary>Holds the key down for the given number of frames.</summary>
        public void Hold(Keys key, int frames)
        {
            Down(key);
            Frames(frames);
            Up(key);
        }

        /// <summary>Runs frames until the scene is of the given type, for at most a few seconds.</summary>
        public T WaitFor<T>() where T : SceneBase
        {
            for (int i = 0; i < 300 && !(Scene is T); i++)
            {
                Thread.Sleep(15);
                Frames(1);
            }
            return Assert.IsType<T>(Scene);
        }

        /// <summary>Writes a stage of the test's own to dat/ and opens it as StageSelect does.</summary>
        public MainScene OpenStage(string clear, int motif, params string[] rows)
        {
            File.WriteAllLines("dat/test.dat", new[] { rows[0].Length + "," + rows.Length + "," + clear + "," + motif }.Concat(rows));
            Context.StageFile = "test.dat";
            Context.StageNum = 1;
            Context.Difficulty = 0;
            Controller.TransitScene(PRIREDORScenes.Main);
            Frames(1);
            return Assert.IsType<MainScene>(Scene);
        }

        public void Down(Keys key) { raise("OnKeyDown", key); }
        public void Up(Keys key) { raise("OnKeyUp", key); }

        private void raise(string method, Keys key)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Form, new object[] { new KeyEventArgs(key) });
        }

        /// <summary>The last frame the Direct3D stand-in drew.</summary>
        public Bitmap Frame { get { return (Bitmap)field(Context.dgDevice.Device, "backBuffer"); } }

        public static object field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static T Get<T>(object o, string name)
        {
            return (T)field(o, name);
        }

        public void Dispose()
        {
            Main.Dispose();
            Form.Dispose();
            foreach (string written in new[] { "dat/test.dat", "dat/edit.dat", "dat/ya.dat" })
            {
                File.Delete(written);
            }
        }
    }
}
