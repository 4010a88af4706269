using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Pacman.GameEngine;

namespace Pacman.Example
{
    /// <summary>
    /// Hosts the Game control in a window: P starts and pauses the game, the arrow keys steer
    /// Pacman. The first argument names a maze file; the one that ships is the default.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form { Text = "Pacman", ClientSize = new Size(800, 600) };
            Game game = new Game { Dock = DockStyle.Fill };
            form.Controls.Add(game);

            game.Maze.LoadMaze(args.Length > 0 ? args[0] : Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Mazes", "maze.xml"));
            game.Maze.PacmansDeath += (sender, e) => game.Maze.CreateNewPacman();
            game.StartEngine();

            Application.Run(form);
        }
    }
}
