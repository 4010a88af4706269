/*
 * Plays small mazes built from text rows and checks movement, eating, the ghost hunt, the gate,
 * deaths, births, and the key handling of the shipped maze. In each layout a character's column
 * and row are its field coordinates, as the assertions read them; # is a wall and a space is
 * floor. Each test advances the maze with Ui.Step or Ui.RunUntil. It then asserts on the state the
 * maze exposes: counts, character and gate states, timer periods, and the animation objects it
 * holds.
 */
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Pacman.GameEngine;
using Xunit;

namespace Pacman.Tests
{
    public class GameplayTests
    {
        [Fact]
        public void Pacman_CrossesFields_ReversesAtOnce_TurnsAtCentres_StopsAtWalls_AndWraps()
        {
            Ui.Run(() =>
            {
                // Pacman starts at (2,1) in a corridor whose ends at x 0 and x 4 have no wall. The
                // only way off the corridor is the gap below at (2,2), which is closed at the
                // bottom.
                Maze maze = Ui.Build(
                    "#####",
                    "  P  ",
                    "## ##",
                    "#####");
                Character pacman = maze.Pacman;

                pacman.GoRight();
                // Going right from (2,1) must reach (3,1), the field before the open end.
                Assert.True(Ui.RunUntil(maze, () => pacman.LocationInMaze == new Point(3, 1)));

                // A reversal takes effect on the very next step, while Pacman is still between
                // field centres. So the direction reads Left and the offset is not zero.
                pacman.GoLeft();
                Ui.Step(maze);
                Assert.Equal(MovingDirection.Left, pacman.MovingDirection);
                Assert.NotEqual(0, pacman.PositionOffset.X);

                // Down is only taken at a field centre. The turn happens at (2,1), the gap's
                // column, and Pacman then stops at (2,2) above the bottom wall, centred with a
                // zero offset.
                pacman.GoDown();
                Assert.True(Ui.RunUntil(maze, () => pacman.MovingDirection == MovingDirection.Down));
                Assert.Equal(new Point(2, 1), pacman.LocationInMaze);
                Assert.True(Ui.RunUntil(maze, () => pacman.MovingDirection == MovingDirection.Stopped));
                Assert.Equal(new Point(2, 2), pacman.LocationInMaze);
                Assert.Equal(PointF.Empty, pacman.PositionOffset);

                // Back at (2,1), the wall above stops Pacman. Going left then passes x 0 and comes
                // out at x 4, the other end of the row.
                pacman.GoUp();
                Assert.True(Ui.RunUntil(maze, () => pacman.LocationInMaze == new Point(2, 1) && pacman.MovingDirection == MovingDirection.Stopped));
                pacman.GoLeft();
                Assert.True(Ui.RunUntil(maze, () => pacman.LocationInMaze == new Point(4, 1)));
            });
        }

        [Fact]
        public void Eating_RemovesFood_AndLargeFoodScaresHuntingGhostsUntilTheHuntEnds()
        {
            Ui.Run(() =>
            {
                // Small food at (2,1) and large food at (3,1) lie in Pacman's path, and the
                // hunting ghost waits at (7,1) at the far end.
                Maze maze = Ui.Build(
                    "#########",
                    "#P.o   h#",
                    "#########");
                Character pacman = maze.Pacman;
                Ghost ghost = maze.Ghosts[0];
                // A short hunt period lets the test wait for the hunt to end.
                maze.GhostHuntTimer.Period = 1000;

                pacman.GoRight();
                // Once the large food is gone, both food fields are empty and the ghost has turned
                // Scared.
                Assert.True(Ui.RunUntil(maze, () => maze.LargeFoodCount == 0));
                Assert.Equal(0, maze.SmallFoodCount);
                Assert.Null(maze[2, 1].Food);
                Assert.Null(maze[3, 1].Food);
                Assert.Equal(GhostState.Scared, ghost.GhostState);

                // With Pacman halted, the test waits for the ghost to move right and then to
                // return to Hunting, which leaves the hunt timer inactive.
                pacman.Stop();
                Assert.True(Ui.RunUntil(maze, () => ghost.MovingDirection == MovingDirection.Right));
                Assert.True(Ui.RunUntil(maze, () => ghost.GhostState == GhostState.Hunting));
                Assert.False(maze.GhostHuntTimer.Active);
            });
        }

        [Fact]
        public void GateOpenTimer_OpensTheGate_AndAParkedGhostLeavesTheHouseToHuntPacman()
        {
            Ui.Run(() =>
            {
                // The gate at (3,2) stands between the floor row and the parked ghost at (3,3).
                Maze maze = Ui.Build(
                    "#######",
                    "#P    #",
                    "###G###",
                    "###g###",
                    "#######");
                Ghost ghost = maze.Ghosts[0];
                // With a 20 ms period and a 25 ms sleep the timer is due, so one step starts
                // opening the gate. The period then reads 40, twice the one that fired.
                maze.GateOpenTimer.Period = 20;
                Thread.Sleep(25);
                Ui.Step(maze);
                Assert.Equal(GateState.Opening, maze.Gate.GateState);
                Assert.Equal(40, maze.GateOpenTimer.Period);
                // A long period keeps the timer from firing again while the rest of the sequence
                // is watched.
                maze.GateOpenTimer.Period = 60000;

                // The ghost stays Parked until the gate is fully Open and turns Hunting as it
                // leaves; the gate then closes behind it. The ghost next heads for (2,1), beside
                // Pacman at (1,1).
                Assert.True(Ui.RunUntil(maze, () => maze.Gate.GateState == GateState.Open));
                Assert.Equal(GhostState.Parked, ghost.GhostState);
                Assert.True(Ui.RunUntil(maze, () => ghost.GhostState == GhostState.Hunting));
                Assert.Equal(GateState.Closing, maze.Gate.GateState);
                Assert.True(Ui.RunUntil(maze, () => maze.Gate.GateState == GateState.Closed));
                Assert.True(Ui.RunUntil(maze, () => ghost.LocationInMaze == new Point(2, 1)));
            });
        }

        [Fact]
        public void HuntingGhost_KillsPacman_WhoIsBornAgainThroughCreateNewPacman()
        {
            Ui.Run(() =>
            {
                // The hunting ghost at (2,1) is next to Pacman at (1,1), so a single step kills
                // Pacman. Row 3 is a separate floor where he is born again.
                Maze maze = Ui.Build(
                    "#######",
                    "#Ph####",
                    "#######",
                    "#     #",
                    "#######");
                int deaths = 0;
                // The handler counts the death and asks for a new Pacman, as the example program
                // does.
                maze.PacmansDeath += (s, e) => { deaths++; maze.CreateNewPacman(); };

                // After the step Pacman is gone and a PacmansDeath object holds his field. Its
                // tint fades before the PacmansDeath event is raised, and the object is detached
                // afterwards.
                Ui.Step(maze);
                Assert.Null(maze.Pacman);
                PacmansDeath death = Ui.Find<PacmansDeath>(maze);
                Assert.Equal(new Point(1, 1), death.LocationInMaze);
                Assert.True(Ui.RunUntil(maze, () => death.ColorTint.A < 255));
                Assert.True(Ui.RunUntil(maze, () => deaths == 1));
                Assert.Null(death.Parent);

                // The birth appears at (5,3) on the lower floor and then gives way to a live
                // Pacman on the same field.
                PacmansBirth birth = Ui.Find<PacmansBirth>(maze);
                Assert.Equal(new Point(5, 3), birth.LocationInMaze);
                Assert.True(Ui.RunUntil(maze, () => maze.Pacman != null));
                Assert.Equal(new Point(5, 3), maze.WhereIsPacman());
                Assert.Null(Ui.Find<PacmansBirth>(maze));
            });
        }

        [Fact]
        public void Pacman_KillsAScaredGhost_AndGhostRenewTimerBringsANewOneIntoTheHouse()
        {
            Ui.Run(() =>
            {
                // Pacman at (1,1) is beside the ghost at (2,1), and the house field at (3,3) is
                // where a renewed ghost is born.
                Maze maze = Ui.Build(
                    "#######",
                    "#Ph####",
                    "#######",
                    "###H###",
                    "#######");
                int deaths = 0;
                maze.GhostsDeath += (s, e) => deaths++;
                // Starting the hunt scares the ghost, so the step where the two meet kills the
                // ghost instead of Pacman.
                maze.StartGhostHunt();
                // The period is kept so the test can check that a ghost's rebirth halves it.
                int gatePeriod = maze.GateOpenTimer.Period;

                Ui.Step(maze);
                Assert.Equal(1, deaths);
                Assert.Empty(maze.Ghosts);
                Assert.True(maze.GhostRenewTimer.Active);

                // A 1 ms renew period makes the birth come at once. It appears at the house and
                // halves the gate period, then a Parked ghost takes its place on that field.
                maze.GhostRenewTimer.Period = 1;
                Assert.True(Ui.RunUntil(maze, () => Ui.Find<GhostsBirth>(maze) != null));
                Assert.Equal(new Point(3, 3), Ui.Find<GhostsBirth>(maze).LocationInMaze);
                Assert.Equal(gatePeriod / 2, maze.GateOpenTimer.Period);
                Assert.True(Ui.RunUntil(maze, () => maze.Ghosts.Count == 1));
                Assert.Equal(new Point(3, 3), maze.Ghosts[0].LocationInMaze);
                Assert.Equal(GhostState.Parked, maze.Ghosts[0].GhostState);
            });
        }

        [Fact]
        public void GameKeys_SteerPacmanInTheShippedMaze_AndPTogglesPause()
        {
            Ui.Run(() =>
            {
                KeyGame game = Ui.Game;
                // The shipped maze holds two ghosts and stays inactive until P is pressed.
                game.Maze.LoadMaze(Path.Combine(Ui.BaseDirectory, "Mazes", "maze.xml"));
                Assert.Equal(2, game.Maze.Ghosts.Count);
                Assert.False(game.Maze.Active);

                game.Press(Keys.P);
                Assert.True(game.Maze.Active);
                // Each arrow key must set a requested direction whose name matches the key's name.
                foreach (Keys key in new[] { Keys.Up, Keys.Left, Keys.Down, Keys.Right })
                {
                    game.Press(key);
                    Assert.Equal(key.ToString(), game.Maze.Pacman.RequestedDirection.ToString());
                }
                // Movement is shown by Pacman leaving (9,10). A second P makes the maze inactive
                // while keeping it visible.
                Assert.True(Ui.RunUntil(game.Maze, () => game.Maze.WhereIsPacman() != new Point(9, 10)));
                game.Press(Keys.P);
                Assert.False(game.Maze.Active);
                Assert.True(game.Maze.Visible);
            });
        }
    }
}
