/*
 * Repeatedly opens the maze's gate and doubles the wait each time, giving 2000 ms, then 4000, then
 * 8000 and so on. Setting reset keeps the timer running.
 */
using System.Xml;

namespace Pacman.GameEngine
{
    public class GateOpenTimer : EventTimer
    {
        #region Constructors

        public GateOpenTimer(Maze maze)
        {
            this.Name = "gateopentimer";
            this.maze = maze;
            Period = 2000;
        }

        public GateOpenTimer(Maze maze, XmlNode node) : base(node)
        {
            this.Name = "gateopentimer";
            this.maze = maze;
            // This fixed period overrides any period read from the XML node.
            Period = 2000;
        }

        #endregion

        #region Methods

        public override void OnTimeMethod(ref bool reset)
        {
            if (maze != null && maze.Gate != null)
            {
                maze.Gate.Open();
            }
            this.Period = this.Period * 2;
            reset = true;
        }

        #endregion

        #region Properties

        private Maze maze;
        
        #endregion
    }
}
