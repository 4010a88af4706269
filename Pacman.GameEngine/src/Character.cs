/*
 * Gives maze sprites grid movement: each character sits in one Field and keeps a PositionOffset
 * from that field's centre, which Update advances by Speed per call in MovingDirection. GoUp and
 * its siblings only record a RequestedDirection. The turn is applied in Update, or when the offset
 * reaches the centre, where OnHittingCenterOfTheField asks the field whether the next cell is
 * passable. Field.Update moves the character to a neighbouring field once it crosses half a field,
 * and HitBox turns the same offset into screen space for HitTestWith.
 */
using SlimDX;
using Pacman.DirectXFramework;
using SlimDX.Direct3D9;
using System.Drawing;
using System.Xml;

namespace Pacman.GameEngine
{
    public abstract class Character : Sprite
    {
        #region Constructors

        public Character(Field parent, string resName) : base(parent, resName)
        {
            
        }

        #endregion

        #region Methods

        public void GoUp()
        {
            RequestedDirection = MovingDirection.Up;
        }

        public void GoDown()
        {
            RequestedDirection = MovingDirection.Down;
        }

        public void GoLeft()
        {
            RequestedDirection = MovingDirection.Left;
        }

        public void GoRight()
        {
            RequestedDirection = MovingDirection.Right;
        }

        public void Stop()
        {
            RequestedDirection = MovingDirection.Stopped;
        }

        public override void Draw(DirectXEngine engine, GraphicLibrary graphicLibrary, Vector3 location)
        {
            // Nothing is drawn until a subclass sets NumberOfStrips, because the frame count below
            // depends on it.
            if (!NumberOfStrips.HasValue)
            {
                return;
            }
            if (!ImageSize.HasValue)
            {
                using (Surface surface = graphicLibrary[ResName].GetSurfaceLevel(0))
                    this.ImageSize = new Size(surface.Description.Width, surface.Description.Height);
            }
            // The frame count assumes square frames, so the sheet width is divided by the height
            // of one strip. For a 192×160 sheet with 5 strips, each strip is 32 high, giving
            // 192/32 = 6 frames.
            if (!NumberOfFrames.HasValue)
            {
                NumberOfFrames = (int)(ImageSize.Value.Width / ((float)ImageSize.Value.Height / NumberOfStrips.Value));
            }
            // The draw position is moved by PositionOffset and back by one field size, the same
            // shift HitBox applies.
            base.Draw(engine, graphicLibrary, new Vector3(location.X + this.PositionOffset.X - Parent.Parent.FieldSize.Width, location.Y + this.PositionOffset.Y - Parent.Parent.FieldSize.Height, location.Z));
        }

        public override void Update()
        {
            base.Update();

            // The character moves before any turn is considered, so each step is finished in the
            // old direction.
            switch (this.MovingDirection)
            {
                case MovingDirection.Left:
                    this.PositionOffset.X -= Speed;
                    break;
                case MovingDirection.Right:
                    this.PositionOffset.X += Speed;
                    break;
                case MovingDirection.Up:
                    this.PositionOffset.Y -= Speed;
                    break;
                case MovingDirection.Down:
                    this.PositionOffset.Y += Speed;
                    break;
            }

            // A change of direction away from the centre is taken at once only when neither
            // direction has numeric value zero and both values have the same parity. Which pairs
            // qualify depends on how MovingDirection numbers its members.
            if (RequestedDirection != MovingDirection && ((int)RequestedDirection * (int)MovingDirection != 0) && (((int)RequestedDirection + (int)MovingDirection) % 2 == 0))
            {
                MovingDirection = RequestedDirection;
            }

            // The ±Speed window is two steps wide, so one call lands inside it as the character
            // steps across the centre along one axis. A character stopped at offset zero hits it
            // on every call.
            if (this.PositionOffset.X >= -Speed && this.PositionOffset.X <= Speed && this.PositionOffset.Y >= -Speed && this.PositionOffset.Y <= Speed)
            {
                OnHittingCenterOfTheField();
            }
        }

        /// <summary>
        /// A passable request that differs from the current direction snaps the character to the
        /// exact centre and then turns it, so the new axis starts from zero. A blocked request
        /// stops the character and clears the request. A passable request equal to the current
        /// direction leaves movement unchanged.
        /// </summary>
        public virtual void OnHittingCenterOfTheField()
        {
            if (Parent.CanIGoThere(this, RequestedDirection))
            {
                if (RequestedDirection != MovingDirection)
                {
                    PositionOffset = new PointF();            // We have to center.
                    MovingDirection = RequestedDirection;
                }
            }
            else
            {
                PositionOffset = new PointF();
                MovingDirection = MovingDirection.Stopped;
                RequestedDirection = MovingDirection.Stopped;
            }
        }

        /// <summary>
        /// Returns false when either character has no hit box yet, which is the case until its
        /// first Draw computes frameSize.
        /// </summary>
        public bool HitTestWith(Character c)
        {
            if (c != null && c.HitBox != null && HitBox != null)
            {
                return c.HitBox.Value.IntersectsWith(HitBox.Value);
            }

            return false;
        }

        /// <summary>
        /// Only detaches the character from its field; subclasses add effects before calling this.
        /// </summary>
        public virtual void Kill()
        {
            Parent.RemoveCharacter(this);
        }

        #endregion

        #region Properties

        protected MovingDirection _MovingDirection = MovingDirection.Stopped;
        /// <summary>
        /// Setting the direction also selects the sprite-sheet strip with the same numeric value,
        /// and the Strip setter restarts the frame at zero.
        /// </summary>
        public virtual MovingDirection MovingDirection      // Direction, in which character is currently moving.
        {
            get { return _MovingDirection; }
            set
            {
                _MovingDirection = value;
                Strip = (int)_MovingDirection;
            }
        }

        public MovingDirection RequestedDirection;          // Direction in which the character wants to move.

        /// <summary>
        /// The box is half the zoomed frame in each dimension, centred in the frame and placed the
        /// way Draw places the sprite. Example: a 32×32 frame at zoom 2 gives a 32×32 box inset by
        /// (64−32)/2 = 16 on each side, plus one pixel.
        /// </summary>
        public RectangleF? HitBox       // Rectangle, which defines area dedicated to test hitting specific character.
        {
            get
            {
                if (!frameSize.HasValue)
                {
                    return null;
                }

                Rectangle parentBounds = Parent.Bounds;
                float width = frameSize.Value.Width * Parent.Parent.Zoom / 2, height = frameSize.Value.Height * Parent.Parent.Zoom / 2;
                float offsetX = (frameSize.Value.Width * Parent.Parent.Zoom - width) / 2, offsetY = (frameSize.Value.Height * Parent.Parent.Zoom - height) / 2;

                return new RectangleF(
                    parentBounds.Left + (PositionOffset.X - Parent.Parent.FieldSize.Width) * Parent.Parent.Zoom + offsetX + 1,
                    parentBounds.Top + (PositionOffset.Y - Parent.Parent.FieldSize.Height) * Parent.Parent.Zoom + offsetY + 1,
                    width,
                    height
                    );
            }
        }

        /// <summary>
        /// Offset from the centre of Parent in unzoomed units; Field.Update negates it when it
        /// hands the character to a neighbour.
        /// </summary>
        public PointF PositionOffset = new PointF(0, 0);

        /// <summary>
        /// Distance added to PositionOffset on each Update.
        /// </summary>
        public float Speed = 1;

        #endregion

        #region Abstract Methods
        
        public abstract XmlNode WriteToXml(XmlDocument doc);

        #endregion
    }
}
