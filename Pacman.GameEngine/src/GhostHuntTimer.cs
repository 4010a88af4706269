/*
 * Ends the maze's ghost hunt once, 15000 ms after Start. The timer is created stopped, and because
 * reset is left false it stops again after firing.
 */
using System.Xml;

namespace Pacman.GameEngine
{
    public class GhostHuntTimer : EventTimer
    {
        #region Constructors

        public GhostHuntTimer(Maze maze)
        {
            this.Name = "ghosthunttimer";
            this.maze = maze;
            Stop();
            Period = 15000;
        }

        public GhostHuntTimer(Maze maze, XmlNode node) : base(node)
        {
            this.Name = "ghosthunttimer";
            this.maze = maze;
            Stop();
            // The period read from XML is replaced by the fixed 15000 ms.
            Period = 15000;
        }

        #endregion

        #region Methods

        public override void OnTimeMethod(ref bool reset)
        {
            if (maze != null)
            {
                maze.EndGhostHunt();
            }
        }

        #endregion

        #region Properties

        private Maze maze;

        #endregion
    }
}
