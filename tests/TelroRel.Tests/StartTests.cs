/*
 * Checks start-up and the main form: the title scene's first frames and fade-in, DrawTexture
 * leaving the caller's vertex array as it was, the Escape confirmation box, and the BGM and SE
 * volume menus with their saved file. The volume tests click menu items found by menu index and
 * level index. They read the static MainForm.BGMVolume and SEVolume and ask Vox for the volume
 * each scene set on its sound IDs.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TelroRel.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartMakesTheTitleAndDrawsItFadedIn()
        {
            using (Game game = new Game())
            {
                game.Frames(1);
                Assert.IsType<TitleScene>(game.Scene);
                Color first = game.Frame.GetPixel(320, 200);
                // Sleeping 250 ms, longer than the fade, means the next frame shows the finished
                // background colour, which must differ from the first frame's.
                System.Threading.Thread.Sleep(250);
                game.Frames(1);
                // The background fades in from black over 200 ms; the menu strip's 24 pixels stay clear.
                Assert.Equal(Color.FromArgb(0x20, 0x30, 0x50).ToArgb(), game.Frame.GetPixel(320, 200).ToArgb());
                Assert.NotEqual(first.ToArgb(), game.Frame.GetPixel(320, 200).ToArgb());
                // y = 10 lies inside the 24-pixel menu strip, so that pixel stays black.
                Assert.Equal(Color.Black.ToArgb(), game.Frame.GetPixel(320, 10).ToArgb());
            }
        }

        [Fact]
        public void DrawingAVertexArrayTwiceLeavesItWhereItWas()
        {
            using (Game game = new Game())
            {
                MyUtil.DGTexture texture = new MyUtil.DGTexture("image/font.png");
                Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[] vertices =
                    new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[4];
                // Only the last two vertices get Y = 10, so drawing the same array twice shows
                // whether DrawTexture changed it in place.
                vertices[2].Y = vertices[3].Y = 10;
                game.Context.dgDevice.DrawTexture(texture, vertices);
                game.Context.dgDevice.DrawTexture(texture, vertices);
                Assert.Equal(0, vertices[0].Y);
                Assert.Equal(10, vertices[3].Y);
            }
        }

        [Fact]
        public void EscapeAsksAndOnlyYesClosesTheWindow()
        {
            using (Game game = new Game())
            {
                game.Frames(1);
                // The answer is set up before the key, because the box that opens during Press has
                // to be answered while it is open.
                answer(DialogResult.No);
                game.Press(Keys.Escape);
                Assert.True(game.Form.Created);
                game.Frames(1);
                // After No the form still exists and gets focus back on the next frame.
                Assert.True(game.Form.Focused);     // the game goes on
                answer(DialogResult.Yes);
                game.Press(Keys.Escape);
                Assert.False(game.Form.Created);
            }
        }

        /// <summary>Answers the next message box once it is open.</summary>
        private static void answer(DialogResult result)
        {
            // A Windows Forms timer ticks on the UI thread, so it can reach the box. It checks
            // every 100 ms until a form other than MainForm is open, then disposes itself so it
            // answers only once. Setting DialogResult closes the box.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is MainForm));
                if (box == null) return;
                timer.Dispose();
                box.DialogResult = result;
            };
            timer.Start();
        }

        [Fact]
        public void VolumeChosenInTheMenuIsSavedAndReadBack()
        {
            // The relative dat/ paths here and inside MainForm resolve against the folder that
            // holds the test binaries.
            System.Environment.CurrentDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            File.Delete("dat/volume.dat");
            using (MainForm form = new MainForm())
            {
                // With volume.dat deleted, the form starts at the default BGM level of 3.
                Assert.Equal(3, MainForm.BGMVolume);
                item(form, 0, 5).PerformClick();
                item(form, 1, 0).PerformClick();
                Assert.Equal(5, MainForm.BGMVolume);
                Assert.Equal(0, MainForm.SEVolume);
                // Choosing level 5 unchecks the level 3 item that was checked before.
                Assert.False(item(form, 0, 3).Checked);
                form.SaveVolume();
            }
            using (MainForm form = new MainForm())
            {
                // A second form reads back what SaveVolume wrote and checks the matching items.
                Assert.Equal(5, MainForm.BGMVolume);
                Assert.Equal(0, MainForm.SEVolume);
                Assert.True(item(form, 0, 5).Checked);
                Assert.True(item(form, 1, 0).Checked);
            }
            File.Delete("dat/volume.dat");
            // Deleting the file and building one more form resets the static volumes from a
            // missing file, as at the start of the test.
            new MainForm().Dispose();
        }

        [Fact]
        public void EachSceneSendsTheBGMVolumeInThePlayersRange()
        {
            using (Game game = new Game())
            {
                game.Frames(1);
                item(game.Form, 0, 5).PerformClick();
                game.Frames(1);
                Assert.Equal(0, Vox.GetVolume(Game.Get<int>(game.Scene, "voxBGM")));   // full
                item(game.Form, 0, 0).PerformClick();
                game.Frames(1);
                Assert.Equal(-10000, Vox.GetVolume(Game.Get<int>(game.Scene, "voxBGM")));   // silent
                game.Press(Keys.Space);
                // The setting holds across the scene change that Space causes and into MainScene,
                // where both bgmID and fanfareID get it.
                Assert.Equal(-10000, Vox.GetVolume(Game.Get<int>(game.Scene, "voxBGM")));
                game.OpenStage("0", 0, "Pa0a0");
                Assert.Equal(-10000, Vox.GetVolume(Game.Get<int>(game.Scene, "bgmID")));
                Assert.Equal(-10000, Vox.GetVolume(Game.Get<int>(game.Scene, "fanfareID")));
            }
        }

        private static ToolStripMenuItem item(MainForm form, int menu, int volume)
        {
            // menu picks a top item of the strip (0 for BGM and 1 for SE in these tests), and
            // volume picks a drop-down entry, so the index is the level.
            return (ToolStripMenuItem)((ToolStripMenuItem)form.MainMenuStrip.Items[menu]).DropDownItems[volume];
        }
    }
}
