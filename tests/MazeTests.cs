/*
 * Checks the maze model apart from play: loading images into a GraphicLibrary from a folder tree,
 * saving and reloading a maze file, resizing and coordinate mapping, which fields let which
 * characters pass, and path finding. Whole sequences are compared where order matters, and sorted
 * ones where it does not, so both content and order are pinned down.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Pacman.GameEngine;
using Xunit;

namespace Pacman.Tests
{
    public class MazeTests
    {
        [Fact]
        public void GraphicLibrary_LoadsPngFilesOfTheFolderTree_AndReloadsWhenTheFolderChanges()
        {
            Ui.Run(() =>
            {
                // Two fresh temporary folders keep these files apart from any others. The first
                // has a subfolder to show that the library searches below its root.
                string first = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                string second = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(Path.Combine(first, "sub"));
                Directory.CreateDirectory(second);
                // One 30 by 20 image is saved four times: as PNG, as PNG with an upper-case
                // extension in the subfolder, as BMP, and as PNG in the second folder.
                using (Bitmap image = new Bitmap(30, 20))
                {
                    image.Save(Path.Combine(first, "wall.png"), ImageFormat.Png);
                    image.Save(Path.Combine(first, "sub", "pacman.PNG"), ImageFormat.Png);
                    image.Save(Path.Combine(first, "notes.bmp"), ImageFormat.Bmp);
                    image.Save(Path.Combine(second, "gate.png"), ImageFormat.Png);
                }

                // Names drop the folder and the extension, and the upper-case .PNG still counts.
                // The BMP is skipped, so the indexer gives null for notes.
                GraphicLibrary library = new GraphicLibrary(Ui.Game.Engine.GraphicDevice, first);
                Assert.Equal(new[] { "pacman", "wall" }, library.Names.OrderBy(n => n));
                Assert.Equal(30, library["pacman"].GetSurfaceLevel(0).Description.Width);
                Assert.Equal(20, library["pacman"].GetSurfaceLevel(0).Description.Height);
                Assert.Null(library["notes"]);

                // Setting a new root reloads the library: only gate is listed, and the first
                // folder's wall is gone.
                library.LibraryRootDirectory = second;
                Assert.Equal(new[] { "gate" }, library.Names);
                Assert.False(library.ResourceExists("wall"));
            });
        }

        [Fact]
        public void SaveMaze_ThenLoadMaze_GivesTheMazeBack()
        {
            Ui.Run(() =>
            {
                Maze maze = new Maze(new Point(0, 0));
                maze.LoadMaze(Path.Combine(Ui.BaseDirectory, "Mazes", "maze.xml"));
                // The gate is opened before saving. After loading, its traversability reads
                // ParkedGhosts, which matches what an open gate allows.
                maze.Gate.GateState = GateState.Open;
                string path = Path.GetTempFileName();
                maze.SaveMaze(path);

                Maze loaded = new Maze(new Point(0, 0));
                loaded.LoadMaze(path);
                Assert.Equal(maze.MazeSize, loaded.MazeSize);
                Assert.Equal(maze.SmallFoodCount, loaded.SmallFoodCount);
                Assert.Equal(maze.LargeFoodCount, loaded.LargeFoodCount);
                Assert.Equal(maze.WhereIsGate(), loaded.WhereIsGate());
                Assert.Equal(Traversability.ParkedGhosts, loaded.Gate.Traversability);
                Assert.Equal(maze.WhereIsPacman(), loaded.WhereIsPacman());
                // Ghosts are compared as name plus location, sorted, so their order in the list
                // does not matter.
                Assert.Equal(maze.Ghosts.Select(g => g.ResName + g.LocationInMaze).OrderBy(g => g), loaded.Ghosts.Select(g => g.ResName + g.LocationInMaze).OrderBy(g => g));
                // Every field's tile is compared: either both are null, or both have the same name
                // and traversability.
                for (int x = 0; x < maze.MazeSize.Width; x++)
                    for (int y = 0; y < maze.MazeSize.Height; y++)
                    {
                        Tile tile = maze[x, y].Tile, loadedTile = loaded[x, y].Tile;
                        Assert.Equal(tile == null, loadedTile == null);
                        if (tile != null) Assert.Equal(tile.ResName + tile.Traversability, loadedTile.ResName + loadedTile.Traversability);
                    }
            });
        }

        [Fact]
        public void MazeSize_KeepsOverlappingFields_AndCoordinatesMapToFields()
        {
            // An origin at 100, 50 and a zoom of 0.5 give fields 25 pixels across, as the bounds
            // below show.
            Maze maze = new Maze(new Point(100, 50)) { Zoom = 0.5f };
            // Growing from 4 to 6 columns keeps the same Field object at (3,2), and each new field
            // knows its own location. (6,0) lies outside, so the indexer gives null.
            maze.MazeSize = new Size(4, 3);
            Field kept = maze[3, 2];
            maze.MazeSize = new Size(6, 3);
            Assert.Same(kept, maze[3, 2]);
            Assert.Equal(new Point(5, 2), maze[5, 2].Location);
            Assert.Null(maze[6, 0]);

            // Field (3,2) starts at 100 + 3 × 25 = 175 across and 50 + 2 × 25 = 100 down. (199,
            // 124) is its last pixel: (199 − 100) / 25 = 3.96 and (124 − 50) / 25 = 2.96 round
            // down to 3 and 2. An x of 250 gives column 6, outside the maze.
            Assert.Equal(new Rectangle(175, 100, 25, 25), maze.FieldBounds(maze[3, 2]));
            Assert.Null(maze.FieldBounds(6, 0));
            Assert.Equal(new Point(3, 2), maze.CoordsToFieldCoords(199, 124));
            Assert.Null(maze.CoordsToFieldCoords(250, 60));

            // Wrapping in a 6 by 3 maze takes x −1 to 5 and y 3 to 0.
            int x = -1, y = 3;
            maze.WrapCoordinates(ref x, ref y);
            Assert.Equal(new Point(5, 0), new Point(x, y));
        }

        [Fact]
        public void Traversability_LetsOnlyParkedGhostsThroughTheHouseAndTheOpenGate()
        {
            // The top row holds a wall, the house, the gate and floor. The bottom row holds
            // Pacman, the parked ghost and the hunting ghost.
            Maze maze = Ui.Build("#HG ", "Pgh ");
            Field wall = maze[0, 0], house = maze[1, 0], gate = maze[2, 0], floor = maze[3, 0];
            Character pacman = maze.Pacman, parked = maze.Ghosts[0], hunting = maze.Ghosts[1];

            // With the gate closed, only the floor lets Pacman and the hunting ghost pass, while a
            // parked ghost may also enter the house.
            Assert.Equal(new[] { false, false, false, true }, new[] { wall, house, gate, floor }.Select(f => f.IsTraversableBy(pacman)));
            Assert.Equal(new[] { false, true, false, true }, new[] { wall, house, gate, floor }.Select(f => f.IsTraversableBy(parked)));
            Assert.Equal(new[] { false, false, false, true }, new[] { wall, house, gate, floor }.Select(f => f.IsTraversableBy(hunting)));

            // Opening the gate lets only the parked ghost through it.
            maze.Gate.GateState = GateState.Open;
            Assert.True(gate.IsTraversableBy(parked));
            Assert.False(gate.IsTraversableBy(hunting));
            Assert.False(gate.IsTraversableBy(pacman));
        }

        [Fact]
        public void CreatePathBetweenFields_EndsAtTheTarget_OrIsNullWhenThereIsNoWay()
        {
            // The wall row at row 2 and the wall at (4,3) force the route from (1,3) to (5,3) up
            // and over the top corridor.
            Maze maze = Ui.Build(
                "#######",
                "#     #",
                "# ### #",
                "#   # #",
                "#######");
            // The path leaves out the start field and ends with the target.
            var path = maze.CreatePathBetweenFields(maze[1, 3], maze[5, 3]);
            Assert.Equal(new[] { new Point(1, 2), new Point(1, 1), new Point(2, 1), new Point(3, 1), new Point(4, 1), new Point(5, 1), new Point(5, 2), new Point(5, 3) },
                path.Select(f => f.Location));

            // A start equal to the target gives null. Walling (5,1) cuts the only way down the
            // right column, so that also gives null.
            Assert.Null(maze.CreatePathBetweenFields(maze[1, 3], maze[1, 3]));
            maze[5, 1].Tile = new Tile(maze[5, 1], "wall");
            Assert.Null(maze.CreatePathBetweenFields(maze[1, 3], maze[5, 3]));
        }
    }
}
