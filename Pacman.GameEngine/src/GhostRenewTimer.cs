/*
 * Creates a new ghost after a random delay of 5000 to 14999 ms from Start, then stops because
 * reset is false.
 */
using System;

namespace Pacman.GameEngine
{
    public class GhostRenewTimer : EventTimer
    {
        #region Constructors

        public GhostRenewTimer(Maze maze)
        {
            this.maze = maze;
            Stop();
            Period = 0;
        }

        #endregion

        #region Methods

        public override void OnTimeMethod(ref bool reset)
        {
            if (maze != null)
            {
                maze.CreateNewGhost();
            }
            reset = false;
        }

        /// <summary>
        /// Calling Start while the timer is already running creates a ghost at once. Each call then
        /// draws a new delay and restarts the count.
        /// </summary>
        public override void Start()
        {
            if (Active && maze != null)
            {
                maze.CreateNewGhost();
            }
            Period = Game.Random.Next(10000) + 5000;
            base.Start();
        }

        #endregion

        #region Properties

        private Maze maze;

        #endregion
    }
}
