/*
 * Drives the stage editor through the Game harness. Each test opens EditScene by setting
 * Context.StageFile and moving to PRIREDORScenes.Edit, presses keys one frame at a time, then
 * checks the editor's private fields through reflection or reads the lines that W wrote to
 * dat/edit.dat. A null StageFile opens a new 5 by 5 stage, and "edit.dat" reopens the stage last
 * saved. Each test makes its own Game, whose Dispose deletes dat/edit.dat afterwards.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace TelroRel.Tests
{
    /// <summary>The stage editor, as the -edit start opens it, and its test play.</summary>
    public class EditTests
    {
        /// <summary>
        /// One frame runs after TransitScene so that Main.MainLoop carries out the switch before
        /// the scene's type is checked; the returned EditScene is the one the later key presses act
        /// on.
        /// </summary>
        private static EditScene openEditor(Game game, string stageFile)
        {
            game.Context.StageFile = stageFile;
            game.Controller.TransitScene(PRIREDORScenes.Edit);
            game.Frames(1);
            return Assert.IsType<EditScene>(game.Scene);
        }

        /// <summary>
        /// These read fields by name through reflection, so a renamed field in EditScene fails here
        /// at run time, not at compile time.
        /// </summary>
        private static int get(Game game, string name) { return Game.Get<int>(game.Scene, name); }
        private static MapTip[,] map(Game game) { return Game.Get<MapTip[,]>(game.Scene, "mapData"); }

        /// <summary>
        /// Delete goes down a frame before the key and comes up only after the key's release and
        /// one more frame, so the key's push is seen with Delete held; this is how the tests remove
        /// a line instead of inserting one.
        /// </summary>
        private static void withDelete(Game game, Keys key)
        {
            game.Down(Keys.Delete);
            game.Frames(1);
            game.Press(key);
            game.Up(Keys.Delete);
        }

        [Fact]
        public void KeysDrawAStageThatWSaves()
        {
            using (Game game = new Game())
            {
                openEditor(game, null);
                game.Press(Keys.P);
                game.Press(Keys.Right);
                game.Press(Keys.X);
                game.Press(Keys.X);
                game.Press(Keys.Return);         // a small red block
                game.Hold(Keys.Down, 10);        // a held key repeats: two rows down
                game.Press(Keys.Z);
                game.Press(Keys.Space);          // a wall
                game.Press(Keys.C);              // clear: reach the goal
                game.Press(Keys.T);              // motif: Europe
                game.Press(Keys.W);
                // The first line holds width, height, clear condition and motif, as Game.OpenStage
                // writes them; below it is the grid, with P the start at 0,0, a the block placed
                // to its right, and 1 the wall two rows under that block.
                Assert.Equal(new[] { "5,5,1,1", "Pa000", "00000", "01000", "00000", "00000" }, File.ReadAllLines("dat/edit.dat"));
            }
        }

        [Fact]
        public void TestPlayGoesToTheStageAndBack()
        {
            using (Game game = new Game())
            {
                openEditor(game, null);
                game.Press(Keys.P);
                game.Press(Keys.Right);
                game.Press(Keys.X);
                game.Press(Keys.X);
                // The first Return puts Red2 at 0,1; after two more Rights the second puts the
                // same type at 0,3.
                game.Press(Keys.Return);
                game.Press(Keys.Right);
                game.Press(Keys.Right);
                game.Press(Keys.Return);
                game.Press(Keys.F5);
                Assert.IsType<MainScene>(game.Scene);
                Assert.Equal(-1, Game.Get<int>(game.Scene, "stageLevel"));
                game.Press(Keys.F2);
                Assert.IsType<EditScene>(game.Scene);
                Assert.Equal(MapTipType.Red2, map(game)[0, 3].Type);   // read back from dat/edit.dat
                game.Press(Keys.F5);
                game.Press(Keys.Right, 45);      // clears it
                game.WaitFor<EditScene>();
                // After a cleared test play the editor comes back by itself, holding the saved
                // stage, with the block at 0,1 included.
                Assert.Equal(MapTipType.Red2, map(game)[0, 1].Type);
                game.Press(Keys.F2);
                // F2 pressed in the editor itself, not during a test play, leaves for StageSelect.
                Assert.IsType<StageSelect>(game.Scene);
            }
        }

        [Fact]
        public void InsertingAndRemovingLinesKeepsTheStartOnItsTile()
        {
            using (Game game = new Game())
            {
                openEditor(game, null);
                game.Press(Keys.Right);
                game.Press(Keys.Right);
                game.Press(Keys.Down);
                game.Press(Keys.P);              // start at 2,1
                game.Press(Keys.Left);
                game.Press(Keys.Up);
                game.Press(Keys.A);              // a column at the cursor
                // The column goes in at cursor x 1, left of the start at x 2, so the 5-wide stage
                // becomes 6 wide and the start moves to x 3.
                Assert.Equal(6, get(game, "sizeX"));
                Assert.Equal(3, get(game, "playerX"));
                game.Down(Keys.RShiftKey);
                game.Press(Keys.A);              // appended at the right edge
                game.Press(Keys.S);              // and at the bottom
                game.Up(Keys.RShiftKey);
                Assert.Equal(7, get(game, "sizeX"));
                Assert.Equal(6, get(game, "sizeY"));
                Assert.Equal(3, get(game, "playerX"));
                Assert.Equal(1, get(game, "playerY"));
                // The row goes in at cursor y 0, above the start, so playerY goes from 1 to 2 and
                // the stage grows from 6 to 7 rows.
                game.Press(Keys.S);              // a row at the cursor
                Assert.Equal(2, get(game, "playerY"));
                withDelete(game, Keys.A);
                withDelete(game, Keys.S);
                // Removing the cursor's column and row leaves 7 by 7 less one each, 6 by 6, and
                // puts the start back at 2,1.
                Assert.Equal(6, get(game, "sizeX"));
                Assert.Equal(6, get(game, "sizeY"));
                Assert.Equal(2, get(game, "playerX"));
                Assert.Equal(1, get(game, "playerY"));
            }
        }

        [Fact]
        public void RemovingStopsAtOneRowAndOneColumn()
        {
            using (Game game = new Game())
            {
                openEditor(game, null);
                // Six rounds would remove more rows and columns than the 5 by 5 stage has; the
                // asserts expect removal to stop at 1 by 1.
                for (int i = 0; i < 6; i++)
                {
                    withDelete(game, Keys.S);
                    withDelete(game, Keys.A);
                }
                Assert.Equal(1, get(game, "sizeX"));
                Assert.Equal(1, get(game, "sizeY"));
            }
        }

        [Fact]
        public void TileAndClearConditionCyclesWrap()
        {
            using (Game game = new Game())
            {
                openEditor(game, null);
                // Z steps the selected tile type back and X steps it forward; from the starting
                // type, Z goes round to Goal, and X then returns to Floor.
                game.Press(Keys.Z);
                Assert.Equal(MapTipType.Goal, Game.field(game.Scene, "selectType"));
                game.Press(Keys.X);
                Assert.Equal(MapTipType.Floor, Game.field(game.Scene, "selectType"));
                game.Press(Keys.V);
                Assert.Equal(ClearCondition.DisappearSpecificBlocks, Game.field(game.Scene, "clearCondition"));
                Assert.Equal(MapTipType.Green4, Game.field(game.Scene, "clearConditionBlockType"));
                game.Press(Keys.C);
                Assert.Equal(ClearCondition.DisappearAllBlocks, Game.field(game.Scene, "clearCondition"));
                game.Press(Keys.C);
                game.Press(Keys.C);
                Assert.Equal(MapTipType.Red2, Game.field(game.Scene, "clearConditionBlockType"));
                game.Press(Keys.V);
                Assert.Equal(ClearCondition.ArriveGoal, Game.field(game.Scene, "clearCondition"));
            }
        }

        [Fact]
        public void AStageSavedWithoutAStartLoadsWithoutOne()
        {
            using (Game game = new Game())
            {
                openEditor(game, null);
                game.Press(Keys.W);
                // A new stage has no start, so the saved file has no P; reopening that file and
                // saving it again must keep it without one.
                openEditor(game, "edit.dat");
                game.Press(Keys.W);
                Assert.Equal(-1, get(game, "playerX"));
                Assert.Equal("00000", File.ReadAllLines("dat/edit.dat")[1]);
            }
        }

        [Fact]
        public void SaveThenLoadGivesTheSameStage()
        {
            using (Game game = new Game())
            {
                openEditor(game, null);
                game.Down(Keys.RShiftKey);
                // With shift held, A adds a column at the right edge, so each row has 6 cells for
                // the loop below.
                game.Press(Keys.A);
                game.Up(Keys.RShiftKey);
                // Each X moves on to the next tile type before Return places it; after the sixth
                // cell of a row the cursor goes down and five Lefts bring it back to column 0, so
                // the 15 cells fill two rows and half of a third.
                for (int i = 0; i < 15; i++)
                {
                    game.Press(Keys.X);          // every kind of tile, one a cell
                    game.Press(Keys.Return);
                    game.Press(i % 6 == 5 ? Keys.Down : Keys.Right);
                    if (i % 6 == 5) for (int j = 0; j < 5; j++) game.Press(Keys.Left);
                }
                game.Press(Keys.P);
                game.Press(Keys.V);
                game.Press(Keys.T);
                game.Press(Keys.T);
                game.Press(Keys.T);
                game.Press(Keys.W);
                MapTip[,] saved = map(game);
                int x = get(game, "playerX"), y = get(game, "playerY");
                openEditor(game, "edit.dat");
                // Only the width is compared directly; the loops take their bounds from the saved
                // array, so a loaded map with fewer rows fails on its index.
                Assert.Equal(saved.GetLength(1), get(game, "sizeX"));
                for (int i = 0; i < saved.GetLength(0); i++)
                    for (int j = 0; j < saved.GetLength(1); j++)
                        Assert.Equal(i == y && j == x ? MapTipType.Floor : saved[i, j].Type, map(game)[i, j].Type);
                Assert.Equal(x, get(game, "playerX"));
                Assert.Equal(y, get(game, "playerY"));
                Assert.Equal(MapTipType.Green4, Game.field(game.Scene, "clearConditionBlockType"));
                Assert.Equal(Motif.Future, Game.field(game.Scene, "motif"));
            }
        }
    }
}
