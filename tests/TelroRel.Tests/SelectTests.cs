/*
 * Walks the StageSelect scene from the title through its LevelSelect, StageSelect and Closing
 * states into MainScene and back, and tests the pack file writer and reader on their own. Every
 * scene test starts from atLevelSelect and then checks cursor and page positions by reading
 * private fields by name. The clear marks in cmap_ are checked through reflection, by looking up
 * isCleared on the field's runtime type. The pack tests create files in the working directory and
 * delete them at the end.
 */
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MyUtil;
using Xunit;

namespace TelroRel.Tests
{
    /// <summary>From the title through the level and stage select to a stage and back.</summary>
    public class SelectTests
    {
        private static int get(Game game, string name) { return Game.Get<int>(game.Scene, name); }
        private static string state(Game game) { return Game.field(game.Scene, "state_").ToString(); }

        private static Game atLevelSelect()
        {
            Game game = new Game();
            // The frame before Space gives the title scene a frame to start, and the frame after
            // it lets the change to StageSelect happen before the type check.
            game.Frames(1);
            game.Press(Keys.Space);
            game.Frames(1);
            Assert.IsType<StageSelect>(game.Scene);
            return game;
        }

        [Fact]
        public void AnyKeyOnTheTitleOpensTheLevelSelect()
        {
            using (Game game = atLevelSelect())
            {
                Assert.Equal("LevelSelect", state(game));
            }
        }

        [Fact]
        public void LevelCursorMovesOnTheGridAndOpensThatLevel()
        {
            using (Game game = atLevelSelect())
            {
                game.Press(Keys.Right);
                Assert.Equal(1, get(game, "selectedLevel_"));
                // Moving the cursor also starts the sbCursor sound buffer.
                Assert.True(Game.Get<Microsoft.DirectX.DirectSound.SecondaryBuffer>(game.Scene, "sbCursor").Status.Playing);
                game.Press(Keys.Down);
                // Down from 1 gives 3, so a row holds two levels. Right from 3 stays on 3: the
                // cursor stops at the end of the row instead of wrapping.
                Assert.Equal(3, get(game, "selectedLevel_"));
                game.Press(Keys.Right);
                Assert.Equal(3, get(game, "selectedLevel_"));
                game.Press(Keys.Left);
                game.Press(Keys.Up);
                // Left then Up goes from 3 to 2 to 0.
                Assert.Equal(0, get(game, "selectedLevel_"));
                game.Press(Keys.Down);
                game.Press(Keys.Z);
                Assert.Equal("StageSelect", state(game));
                // Down lands on level 2, and Z opens it with as many stages as dat/hard.sl has
                // lines.
                Assert.Equal(File.ReadAllLines("dat/hard.sl").Length, get(game, "maxStage_"));
            }
        }

        [Fact]
        public void StageGridPagesThenOpensTheChosenStage()
        {
            using (Game game = atLevelSelect())
            {
                game.Press(Keys.Return);
                Assert.Equal(22, get(game, "maxStage_"));
                for (int i = 0; i < 4; i++) game.Press(Keys.Down);
                // Four Downs leave the stage rows and reach block 1, where the page menu is.
                Assert.Equal(1, get(game, "cursorBlock_"));
                game.Press(Keys.Right);
                game.Press(Keys.Return);             // next page
                Assert.Equal(1, get(game, "currentPage_"));
                game.Press(Keys.Right);              // next page is greyed out: the cursor skips it
                Assert.Equal(2, get(game, "menuCursor_"));
                game.Press(Keys.Up);
                Assert.Equal(0, get(game, "cursorBlock_"));
                // On page 1, stageCursor 1 is the 22nd stage, which puts 20 stages on a page.
                Assert.Equal(1, get(game, "stageCursor_"));   // the last stage, the 22nd
                game.Press(Keys.Return);
                Assert.Equal("Closing", state(game));
                Assert.IsType<StageSelect>(game.Scene);    // until the decide sound has ended
                game.WaitFor<MainScene>();
                // Context then names easy22.dat, stage 22, at difficulty 0 for the first level.
                Assert.Equal("easy22.dat", game.Context.StageFile);
                Assert.Equal(22, game.Context.StageNum);
                Assert.Equal(0, game.Context.Difficulty);
            }
        }

        [Fact]
        public void MenuGoesBackAPageAndBackToTheLevels()
        {
            using (Game game = atLevelSelect())
            {
                game.Press(Keys.Return);
                for (int i = 0; i < 4; i++) game.Press(Keys.Down);
                game.Press(Keys.Left);
                // From the menu block, Left lands on menuCursor 0.
                Assert.Equal(0, get(game, "menuCursor_"));
                game.Press(Keys.Right);
                game.Press(Keys.Return);
                game.Press(Keys.Right);
                game.Press(Keys.Return);             // previous page
                Assert.Equal(0, get(game, "currentPage_"));
                game.Press(Keys.Return);             // back
                Assert.Equal("LevelSelect", state(game));
            }
        }

        [Fact]
        public void ClearingAStageMarksItAndTheMarkIsKept()
        {
            using (Game game = atLevelSelect())
            {
                game.Press(Keys.Return);
                game.Press(Keys.Return);
                game.WaitFor<MainScene>();
                game.Press(Keys.Right, 45);          // easy01: one kick clears it
                Assert.Equal("Clear", Game.field(game.Scene, "gameState").ToString());
                game.WaitFor<StageSelect>();         // when the fanfare has ended
                object marks = Game.field(game.Scene, "cmap_");
                // isCleared is looked up by name on whatever type cmap_ holds and called with a
                // stage file name; only easy01.dat has been cleared.
                Assert.True((bool)marks.GetType().GetMethod("isCleared").Invoke(marks, new object[] { "easy01.dat" }));
                Assert.False((bool)marks.GetType().GetMethod("isCleared").Invoke(marks, new object[] { "easy02.dat" }));
                // A new start reads the marks back from dat/ya.dat.
                game.Context.Difficulty = 0;
                // Setting Difficulty back to 0 and opening StageSelect through the controller
                // builds a fresh scene and a fresh cmap_.
                game.Controller.TransitScene(PRIREDORScenes.StageSelect);
                game.Frames(1);
                marks = Game.field(game.Scene, "cmap_");
                Assert.True((bool)marks.GetType().GetMethod("isCleared").Invoke(marks, new object[] { "easy01.dat" }));
            }
        }

        [Fact]
        public void UnPackFileFindsAnEntryAndAnswersNullForAnUnknownName()
        {
            string body = "5,1,0,0\r\nPa0a0\r\n";
            string line = @".\s.dat,{0}," + body.Length + "\r\n";
            // The header is name, offset and length. With a 10-digit placeholder it is 8 + 10 + 1
            // + 2 + 2 = 23 characters for the 16-character body. Adding 1 for the "?" byte gives
            // offset 24, counted from the start of the file.
            int offset = string.Format(line, "0000000000").Length + 1;
            // Padding 24 to ten digits keeps the header at 23 characters. Because all the text is
            // ASCII, the body starts exactly at byte 24.
            File.WriteAllText("pack.tmp", string.Format(line, offset.ToString().PadLeft(10, '0')) + "?" + body);
            UnPackFile pack = new UnPackFile();
            pack.UnPack("pack.tmp");
            using (StreamReader found = pack.GetStream(@".\s.dat"))
            {
                Assert.Equal(body, found.ReadToEnd());
            }
            // A name that is not in the header gives null instead of a stream.
            Assert.Null(pack.GetStream(@".\t.dat"));
            File.Delete("pack.tmp");
        }

        [Fact]
        public void PackFileKeepsEveryFileByteForByteBehindAJapaneseName()
        {
            // These arbitrary bytes are compared exactly after the round trip, so any text
            // decoding on the way would show up.
            byte[] binary = { 0x82, 0xFF, 0x00, 0x0A, 0x81 };
            File.WriteAllBytes("ステージ.bin", binary);
            File.WriteAllText("s.dat", "5,1,0,0\r\n");
            PackFile packer = new PackFile();
            packer.Push("ステージ.bin");
            packer.Push("s.dat");
            packer.Pack("pack.tmp");
            // Opening with FileShare.None throws while any other handle to s.dat is open, so this
            // line succeeds only if Pack released the file.
            new FileStream("s.dat", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();   // Pack has closed it
            UnPackFile pack = new UnPackFile();
            pack.UnPack("pack.tmp");
            using (StreamReader found = pack.GetStream("ステージ.bin"))
            {
                // The reader's BaseStream is cast to MemoryStream so the raw bytes can be compared
                // without reading them as text.
                Assert.Equal(binary, ((MemoryStream)found.BaseStream).ToArray());
            }
            using (StreamReader found = pack.GetStream("s.dat"))
            {
                Assert.Equal("5,1,0,0\r\n", found.ReadToEnd());
            }
            foreach (string written in new[] { "ステージ.bin", "s.dat", "pack.tmp" })
            {
                File.Delete(written);
            }
        }
    }
}
