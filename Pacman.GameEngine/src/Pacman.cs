/*
 * Defines the player character, with five strips and a speed of 1.5 per update. It eats food at
 * field centres and leaves a PacmansDeath sprite in its place when killed.
 */
using System.Xml;

namespace Pacman.GameEngine
{
    public class Pacman : Character
    {
        #region Constructors

        public Pacman(Field parent) : base(parent, "pacman")
        {
            this.NumberOfStrips = 5;
            this.Speed = 1.5f;
        }

        public Pacman(Field parent, XmlNode node) : this(parent)
        {
            ReadBaseFromXml(node);
            this.NumberOfStrips = 5;
            this.Speed = 1.5f;
        }

        #endregion

        #region Methods

        public override XmlNode WriteToXml(XmlDocument doc)
        {
            return WriteBaseToXml(doc, "pacman");
        }

        /// <summary>
        /// Runs on every update near the centre, after the base movement logic. Large food also
        /// starts the ghost hunt, and clearing Food reports a removal to the maze only when food
        /// was there.
        /// </summary>
        public override void OnHittingCenterOfTheField()
        {
            base.OnHittingCenterOfTheField();

            if (Parent.Food is LargeFood)
            {
                Parent.Parent.StartGhostHunt();
            }
            Parent.Food = null;
        }

        public override void Kill()
        {
            // The death sprite is added at the same offset before Pacman is removed, because
            // base.Kill clears this.Parent.
            PacmansDeath pd = new PacmansDeath(this.Parent);
            pd.PositionOffset = this.PositionOffset;
            Parent.AddCharacter(pd);
            base.Kill();
        }

        #endregion

        #region Properties

        public override MovingDirection MovingDirection
        {
            get { return base.MovingDirection; }
            set
            {
                base.MovingDirection = value;
                // The animation advances every 10th update while stopped and every 5th while
                // moving.
                if (MovingDirection == MovingDirection.Stopped)
                {
                    this.AnimateOnEveryNthCall = 10;
                }
                else
                {
                    this.AnimateOnEveryNthCall = 5;
                }
            }
        }
        
        #endregion
    }
}
