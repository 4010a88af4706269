/*
 * Draws one frame of a sprite sheet whose rows are strips and whose columns are frames, and Update
 * advances the frame on every AnimateOnEveryNthCall-th call. Image and frame sizes are read from
 * the texture on the first Draw and cached. Draw raises AnimationStarting and AnimationEnding
 * while the current frame is the first or last, which Gate uses to drive state changes.
 * WriteBaseToXml and ReadBaseFromXml save the resource name and tint shared by the subclasses.
 */
using System;
using Pacman.DirectXFramework;
using SlimDX;
using SlimDX.Direct3D9;
using System.Drawing;
using System.Xml;

namespace Pacman.GameEngine
{
    public abstract class Sprite
    {
        #region Constructors

        public Sprite(Field parent, string resName)
        {
            this.ResName = resName;
            this.Parent = parent;
        }

        public Sprite(Field parent)
        {
            this.ResName = "";
            this.Parent = parent;
        }

        #endregion

        #region Methods

        public virtual void Draw(DirectXEngine engine, GraphicLibrary graphicLibrary, Vector3 location)
        {
            // Nothing is drawn until the texture exists and the frame and strip counts are known.
            if (graphicLibrary[ResName] != null && NumberOfFrames.HasValue && NumberOfStrips.HasValue)
            {
                // Raised on every draw while frame 0 is shown, not once per cycle.
                if (frame == 0 && AnimationStartingEvent != null)
                {
                    AnimationStartingEvent(this, new EventArgs());
                }

                if (!ImageSize.HasValue)
                {
                    using (Surface surface = graphicLibrary[ResName].GetSurfaceLevel(0))
                        this.ImageSize = new Size(surface.Description.Width, surface.Description.Height);
                }
                if (!frameSize.HasValue)
                {
                    // Cached after the first draw, so later changes to NumberOfFrames or
                    // NumberOfStrips do not resize the frames.
                    this.frameSize = new SizeF(
                        (float)ImageSize.Value.Width / NumberOfFrames.Value,
                        (float)ImageSize.Value.Height / NumberOfStrips.Value);
                }
                // A strip outside the sheet is skipped, while the end-of-animation check below
                // still runs.
                if (_Strip >= 0 && _Strip < NumberOfStrips)
                {
                    // Example: a 192×160 sheet with 6 frames and 5 strips gives 32×32 frames, and
                    // strip 2, frame 3 selects (96, 64, 32, 32).
                    Rectangle sourceRectangle = new Rectangle((int)(frame * frameSize.Value.Width), (int)(_Strip * frameSize.Value.Height),
                        (int)frameSize.Value.Width, (int)frameSize.Value.Height);
                    engine.Sprite.Draw(graphicLibrary[ResName], sourceRectangle, rotationCentar, location, ColorTint);
                }

                // A non-looping sprite stays on its last frame, so this fires on every later draw.
                if (frame == NumberOfFrames - 1 && AnimationEndingEvent != null)
                {
                    AnimationEndingEvent(this, new EventArgs());
                }
            }
        }

        public virtual void Update()
        {
            // Calls are counted from 1. With AnimateOnEveryNthCall at 5, calls 1 to 4 raise the
            // counter to 5 and the fifth call advances the frame, giving one step per five calls.
            if (this.updateCall >= AnimateOnEveryNthCall)
            {
                updateCall = 1;
                // NumberOfFrames.Value throws while the count is null, so it must be set before
                // the counter first reaches the threshold; Character sets it in Draw.
                if (frame >= NumberOfFrames.Value - 1)
                {
                    // Non-looping animations stop on the last frame.
                    if (this.loopAnimation)
                    {
                        frame = 0;
                    }
                }
                else
                {
                    frame++;
                }
            }
            else
            {
                this.updateCall++;
            }
        }

        #endregion

        #region Protected Methods

        protected XmlNode WriteBaseToXml(XmlDocument doc, string nodeName)
        {
            XmlNode output = doc.CreateElement(nodeName);

            output.AppendChild(doc.CreateElement("resname"));
            output.LastChild.InnerText = this.ResName;
            output.AppendChild(doc.CreateElement("colortint"));
            // The tint is stored as a signed ARGB integer, which ReadBaseFromXml parses back with
            // Color.FromArgb.
            output.LastChild.InnerText = this.ColorTint.ToArgb().ToString();
            
            return output;
        }

        protected void ReadBaseFromXml(XmlNode node)
        {
            // Unknown child elements are ignored, so subclasses can read their own elements from
            // the same node.
            foreach (XmlNode n in node.ChildNodes)
            {
                if (n.Name == "resname")
                {
                    this.ResName = n.InnerText;
                }
                else if (n.Name == "colortint")
                {
                    this.ColorTint = Color.FromArgb(int.Parse(n.InnerText));
                }
            }
        }

        #endregion

        #region Propeties

        private int _Strip = 0;

        public int Strip
        {
            get { return _Strip; }
            set
            {
                // Ignored until NumberOfStrips is set. Any assignment, even of the same value,
                // restarts the animation at frame zero.
                if (NumberOfStrips == null)
                {
                    return;
                }
                _Strip = value;
                frame = 0;
            }
        }

        /// <summary>
        /// Null while the sprite is not attached to a field.
        /// </summary>
        public Point? LocationInMaze
        {
            get
            {
                if (Parent != null)
                {
                    return new Point(Parent.X, Parent.Y);
                }
                return null;
            }
        }

        public Field Parent;
        
        public Color ColorTint = Color.White;

        public string ResName;

        public int? NumberOfFrames = null;      // Number of frames in on strip.

        public int? NumberOfStrips = null;      // Number of strips of frames.

        public Size? ImageSize = null;          // Image size.

        /// <summary>
        /// Derived in Draw from ImageSize, NumberOfFrames and NumberOfStrips; Character.HitBox
        /// returns null until it is set.
        /// </summary>
        protected SizeF? frameSize = null;      // Size of single sprite sheet frame.

        protected Vector3 rotationCentar = new Vector3(0, 0, 0);

        protected bool loopAnimation = true;

        protected int AnimateOnEveryNthCall = 10;              // Update animation each n-th time.

        private int updateCall = 1;

        private int frame = 0;                  // Only for animated sprites.

        #endregion

        #region Events

        private event EventHandler AnimationStartingEvent;

        public event EventHandler AnimationStarting
        {
            add
            {
                this.AnimationStartingEvent += value;
            }
            remove
            {
                this.AnimationStartingEvent -= value;
            }
        }

        private event EventHandler AnimationEndingEvent;

        public event EventHandler AnimationEnding
        {
            add
            {
                this.AnimationEndingEvent += value;
            }
            remove
            {
                this.AnimationEndingEvent -= value;
            }
        }
        
        #endregion
    }
}
