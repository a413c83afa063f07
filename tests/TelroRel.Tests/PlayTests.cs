/*
 * Drives MainScene through the Game harness: each test opens a small stage from row strings, feeds
 * keys for a set number of frames, and then reads the scene's private fields by name (mapData,
 * player, gameState, undoStack, scrollX) to check the result. The helpers below call Game.Get or
 * Game.field on every use, so each assertion sees the scene as it stands after the last Press or
 * Frames. The frame counts carry the timing the tests depend on: a walked tile takes 6 frames and
 * a dashed one 4. One Game is reused across several OpenStage calls, each starting a fresh stage.
 */
using System.Collections;
using System.Windows.Forms;
using Xunit;

namespace TelroRel.Tests
{
    /// <summary>Playing a stage: MainScene as the SceneController runs it, keys through the form.</summary>
    public class PlayTests
    {
        private static MapTip[,] map(Game game) { return Game.Get<MapTip[,]>(game.Scene, "mapData"); }
        private static Player player(Game game) { return Game.Get<Player>(game.Scene, "player"); }
        private static string state(Game game) { return Game.field(game.Scene, "gameState").ToString(); }

        /// <summary>The tile dx, dy away from the player.</summary>
        private static MapTipType at(Game game, int dx, int dy)
        {
            // mapData is indexed row first, [Y, X]. With dx = 1 and dy = 0 this is the tile right
            // of the player; an offset past the map edge throws IndexOutOfRangeException rather
            // than returning a type.
            return map(game)[player(game).Y + dy, player(game).X + dx].Type;
        }

        private static int count(Game game, MapTipType type)
        {
            int n = 0;
            // foreach over a two-dimensional array visits every element, so this counts matching
            // tiles over the whole map, not one row.
            foreach (MapTip tip in map(game)) if (tip.Type == type) n++;
            return n;
        }

        [Fact]
        public void WalkDashAndKickAPairAway()
        {
            using (Game game = new Game())
            {
                game.OpenStage("0", 0, "P00a0a0");
                int x = player(game).X;
                game.Press(Keys.Right, 5);
                // Five frames of Right end with the player exactly one tile further, not zero and
                // not two.
                Assert.Equal(x + 1, player(game).X);
                // Dashing takes 4 frames a tile instead of 6.
                game.Down(Keys.Space);
                game.Press(Keys.Right, 3);
                game.Up(Keys.Space);
                // With Space held, three frames of Right already give a second tile, which walking
                // at 6 frames a tile would not.
                Assert.Equal(x + 2, player(game).X);
                // Walking into the block kicks it one tile, next to its twin: both vanish.
                game.Press(Keys.Right, 12);
                // In "P00a0a0" the player has reached x + 2 and the block began at x + 3; twelve
                // more frames of Right move the block, and the player stays put.
                Assert.Equal(x + 2, player(game).X);
                // The kicked block now sits at x + 4, right beside the second block at x + 5, and
                // is already marked Disappear.
                Assert.Equal(MapTipState.Disappear, map(game)[player(game).Y, x + 4].State);
                game.Frames(33);
                // After 33 more frames the vanish has run its course, no Red2 tile is left, and
                // the stage is cleared.
                Assert.Equal(0, count(game, MapTipType.Red2));
                Assert.Equal("Clear", state(game));
            }
        }

        [Fact]
        public void OnlyABlockWithFloorOrHoleBeyondIsKicked()
        {
            using (Game game = new Game())
            {
                game.OpenStage("0", 0, "0100", "0a10", "0Pa#", "0b00", "0b00");
                int x = player(game).X;
                // The player stands in the second column of the third row; Up faces the block at
                // (1,1) with the tile at (1,0) beyond it, and Down faces a block with another
                // block behind it.
                game.Press(Keys.Up, 12);       // a wall beyond
                Assert.Equal(MapTipType.Red2, at(game, 0, -1));
                game.Press(Keys.Down, 12);     // a block beyond
                Assert.Equal(MapTipType.Blue2, at(game, 0, 1));
                // Neither blocked kick put anything on the undo stack, so a kick that fails leaves
                // no undo entry.
                Assert.Empty(Game.Get<Stack>(game.Scene, "undoStack"));
                game.Press(Keys.Right, 40);    // a hole beyond: the block falls and fills it
                Assert.Equal(0, count(game, MapTipType.Hole));
                // Of the two red blocks, only the one above the player still counts as Red2; the
                // one that filled the hole is now neither Red2 nor Hole.
                Assert.Equal(1, count(game, MapTipType.Red2));
                game.Press(Keys.Right, 8);
                game.Press(Keys.Right, 8);
                // Two 8-frame steps then take the player over the filled hole to x + 2, so the
                // filled tile can be walked on.
                Assert.Equal(x + 2, player(game).X);
            }
        }

        [Fact]
        public void AGroupVanishesAtTwoThreeOrFourBySize()
        {
            using (Game game = new Game())
            {
                game.OpenStage("0", 0, "PA0A0", "00000");
                game.Press(Keys.Right, 50);
                // Kicking the first A from column 1 to column 2 leaves it touching only the A at
                // column 3: a group of two, which is too small for Red3, so both stay.
                Assert.Equal(2, count(game, MapTipType.Red3));
                game.OpenStage("0", 0, "PA0A0", "00A00");
                game.Press(Keys.Right, 50);
                // Here the A below column 2 makes the group three, and all of them go.
                Assert.Equal(0, count(game, MapTipType.Red3));
                game.OpenStage("0", 0, "PW0W0", "00W00");
                game.Press(Keys.Right, 50);
                // Red4 works the same way one size up: three W blocks stay, and the extra W in
                // "00WW0" makes four, which vanish.
                Assert.Equal(3, count(game, MapTipType.Red4));
                game.OpenStage("0", 0, "PW0W0", "00WW0");
                game.Press(Keys.Right, 50);
                Assert.Equal(0, count(game, MapTipType.Red4));
                // Only blocks of one colour and size join: a blue pair beside the red does not count.
                game.OpenStage("0", 0, "Pa0b0", "00a00");
                game.Press(Keys.Right, 50);
                Assert.Equal(0, count(game, MapTipType.Red2));
                // The landed red touches the red below it and the blue beside it; the red pair
                // vanishes and the blue is left.
                Assert.Equal(1, count(game, MapTipType.Blue2));
            }
        }

        [Fact]
        public void EachClearConditionIsMetOnItsOwnTerms()
        {
            using (Game game = new Game())
            {
                game.OpenStage("1", 2, "Pa0aG");
                game.Press(Keys.Right, 50);
                // In "Pa0aG" the block at 1 is kicked to 2, next to the one at 3, and the pair
                // vanishes while the player is still at 0.
                Assert.Equal("Normal", state(game));   // blocks gone, goal not reached
                game.Press(Keys.Right, 8);
                game.Press(Keys.Right, 8);
                game.Press(Keys.Right, 8);
                Assert.Equal("Normal", state(game));
                game.Press(Keys.Right, 8);
                // The player needs four 8-frame steps to go from 0 to G at 4, and the state turns
                // Clear only on the fourth.
                Assert.Equal("Clear", state(game));
                game.OpenStage("a", 3, "Pa0a0", "b0000");
                game.Press(Keys.Right, 50);
                Assert.Equal("Clear", state(game));    // the red ones are gone, the blue one stays
                game.OpenStage("A", 1, "Pa0a0", "A0000");
                game.Press(Keys.Right, 50);
                Assert.Equal("Normal", state(game));   // a middle red is left
            }
        }

        [Fact]
        public void UndoTakesBackUpToTenKicks()
        {
            using (Game game = new Game())
            {
                game.OpenStage("0", 0, "Pa000000000000");
                int x = player(game).X;
                for (int i = 0; i < 11; i++)
                {
                    game.Press(Keys.Right, 12);   // kick
                    game.Press(Keys.Right, 8);    // step after it
                }
                // Each round kicks the block one tile and then steps once, so eleven rounds push
                // it from x + 1 to x + 12.
                Assert.Equal(MapTipType.Red2, map(game)[player(game).Y, x + 12].Type);
                for (int i = 0; i < 11; i++)
                {
                    game.Press(Keys.B);
                }
                // The oldest of the eleven is gone: the last undo brings back the second kick's start.
                Assert.Equal(MapTipType.Red2, map(game)[player(game).Y, x + 2].Type);
                // Ten undos bring back the state from the start of the second kick, with the block
                // at x + 2 and the player at x + 1. The stack is then empty, so the eleventh B
                // press changes nothing.
                Assert.Equal(x + 1, player(game).X);
                Assert.Empty(Game.Get<Stack>(game.Scene, "undoStack"));
            }
        }

        [Fact]
        public void MenuContinuesRestartsAndGoesToStageSelect()
        {
            using (Game game = new Game())
            {
                game.OpenStage("0", 0, "Pa0a00", "0b0000");
                int x = player(game).X;
                // Stepping down to the second row first makes the later Right reach the blue block
                // instead of the red pair.
                game.Press(Keys.Down, 8);
                game.Press(Keys.X);
                Assert.Equal("Menu", state(game));
                game.Press(Keys.Return);              // Continue
                Assert.Equal("Normal", state(game));
                game.Press(Keys.Right, 50);           // kicks the blue one
                game.Press(Keys.X);
                game.Press(Keys.Down);
                // The menu opens with Continue selected, so one Down selects ReStart.
                game.Press(Keys.Return);              // ReStart
                Assert.Equal("Normal", state(game));
                // ReStart reloads the stage: the player is back on the top row at the start
                // column, both blocks are where they began, and the undo stack is empty.
                Assert.Equal(x, player(game).X);
                Assert.Equal(MapTipType.Red2, at(game, 1, 0));
                Assert.Equal(MapTipType.Blue2, at(game, 1, 1));
                Assert.Empty(Game.Get<Stack>(game.Scene, "undoStack"));
                game.Press(Keys.X);
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                // Two Downs from Continue reach StageSelect, which replaces the scene instead of
                // changing gameState.
                game.Press(Keys.Return);              // StageSelect
                Assert.IsType<StageSelect>(game.Scene);
            }
        }

        [Fact]
        public void HelpOpensAndClosesWithH()
        {
            using (Game game = new Game())
            {
                game.OpenStage("0", 0, "Pa0a0");
                game.Press(Keys.H);
                Assert.Equal("Help", state(game));
                game.Press(Keys.Right, 20);
                // While Help is open, 20 frames of Right neither move the player nor kick, so the
                // red block is still beside the player.
                Assert.Equal(MapTipType.Red2, at(game, 1, 0));
                game.Press(Keys.H);
                Assert.Equal("Normal", state(game));
            }
        }

        [Fact]
        public void LookAroundScrollsALargeMapAndReturns()
        {
            using (Game game = new Game())
            {
                game.OpenStage("1", 2, "P00000000000000000", "00000000000000000G");
                game.Press(Keys.C);
                Assert.Equal("Scroll", state(game));
                game.Hold(Keys.Right, 5);
                // This stage is 18 tiles wide, wider than the 14 that allow looking around, and
                // holding Right for 5 frames brings scrollX to 40.
                Assert.Equal(40, Game.Get<int>(game.Scene, "scrollX"));
                game.Press(Keys.C);
                Assert.Equal("Normal", state(game));
                // Leaving Scroll puts scrollX back to 0.
                Assert.Equal(0, Game.Get<int>(game.Scene, "scrollX"));
                // A map of 14 tiles or less has nothing to look at.
                game.OpenStage("1", 2, "P000G");
                game.Press(Keys.C);
                Assert.Equal("Normal", state(game));
            }
        }
    }
}
