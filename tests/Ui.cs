using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Pacman.GameEngine;
using SlimDX.Direct3D9;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pacman.Tests
{
    /// <summary>
    /// Runs every test body on one thread, which owns the one shown form with its Game control.
    /// The engine subscribes to Application.Idle for good, so the tests share a single engine.
    /// </summary>
    public static class Ui
    {
        public static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        public static Form Form;
        public static KeyGame Game;

        private static readonly BlockingCollection<Action> work = StartThread();

        private static BlockingCollection<Action> StartThread()
        {
            BlockingCollection<Action> queue = new BlockingCollection<Action>();
            Thread thread = new Thread(() => { foreach (Action action in queue.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return queue;
        }

        public static void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        if (Game == null) Setup();
                        action();
                    }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null) error.Throw();
        }

        private static void Setup()
        {
            Form = new Form { ClientSize = new Size(400, 300) };
            Game = new KeyGame { Dock = DockStyle.Fill };
            Game.GraphicLibrary.LibraryRootDirectory = Path.Combine(BaseDirectory, "Res");
            Form.Controls.Add(Game);
            Form.Show();
            Game.Engine.Initialize();
            Pacman.GameEngine.Game.Random = new LastRandom();
        }

        /// <summary>
        /// Runs the message loop, and so the engine's idle loop, until done or the time is up.
        /// </summary>
        public static bool Pump(Func<bool> done, int milliseconds)
        {
            Stopwatch time = Stopwatch.StartNew();
            using (Form pump = new Form { ShowInTaskbar = false, Size = new Size(10, 10) })
            using (System.Windows.Forms.Timer check = new System.Windows.Forms.Timer { Interval = 10 })
            {
                check.Tick += (s, e) => { if (done() || time.ElapsedMilliseconds > milliseconds) pump.Close(); };
                check.Start();
                Application.Run(pump);
            }
            return done();
        }

        /// <summary>
        /// Builds an active maze: '#' wall, 'H' ghost house, 'G' gate, '.' small food, 'o' large
        /// food, 'P' Pacman, 'g' a parked ghost in the house, 'h' a hunting ghost, ' ' floor.
        /// </summary>
        public static Maze Build(params string[] rows)
        {
            Maze maze = new Maze(new Point(0, 0));
            maze.MazeSize = new Size(rows[0].Length, rows.Length);
            maze.ClearMaze();
            for (int y = 0; y < rows.Length; y++)
                for (int x = 0; x < rows[y].Length; x++)
                {
                    Field f = maze[x, y];
                    char c = rows[y][x];
                    if (c == '#') f.Tile = new Tile(f, "wall");
                    else if (c == 'H' || c == 'g') f.Tile = new Tile(f, "ghost_house") { Traversability = Traversability.ParkedGhosts };
                    else if (c == 'G') f.Tile = new Gate(f);
                    else if (c == '.') f.Food = new SmallFood(f);
                    else if (c == 'o') f.Food = new LargeFood(f);
                    else if (c == 'P') f.AddCharacter(new Pacman.GameEngine.Pacman(f));
                    if (c == 'g' || c == 'h') f.AddCharacter(new Ghost(f, "red_ghost") { GhostState = c == 'g' ? GhostState.Parked : GhostState.Hunting });
                }
            maze.Active = true;
            return maze;
        }

        /// <summary>
        /// One pass of the game as the Game control runs it: the maze drawn through the engine,
        /// then updated.
        /// </summary>
        public static void Step(Maze maze)
        {
            Game.Engine.Sprite.Begin(SpriteFlags.AlphaBlend);
            maze.Draw(Game.Engine, Game.GraphicLibrary);
            Game.Engine.Sprite.End();
            maze.Update();
        }

        public static bool RunUntil(Maze maze, Func<bool> done, int milliseconds = 5000)
        {
            Stopwatch time = Stopwatch.StartNew();
            while (!done() && time.ElapsedMilliseconds < milliseconds) Step(maze);
            return done();
        }

        public static T Find<T>(Maze maze) where T : Character
        {
            for (int x = 0; x < maze.MazeSize.Width; x++)
                for (int y = 0; y < maze.MazeSize.Height; y++)
                    for (int i = 0; maze[x, y].GetCharacter(i) != null; i++)
                        if (maze[x, y].GetCharacter(i) is T) return (T)maze[x, y].GetCharacter(i);
            return null;
        }
    }

    public class KeyGame : Game
    {
        public void Press(Keys key)
        {
            OnPreviewKeyDown(new PreviewKeyDownEventArgs(key));
        }
    }

    /// <summary>
    /// Makes the game's random choices repeatable: ghosts always track Pacman, and a free field
    /// is always the last one found.
    /// </summary>
    public class LastRandom : Random
    {
        public override int Next(int maxValue)
        {
            return maxValue - 1;
        }
    }
}
