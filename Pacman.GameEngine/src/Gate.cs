/*
 * Implements a tile that animates between closed and open and derives its Traversability from that
 * state. Open and Close only start a transition, which plays the Opening or Closing strip. When
 * Sprite.Draw reports the last frame through AnimationEnding, the state advances to Open or Closed
 * and raises GateOpened or GateClosed. While Open the gate admits parked ghosts only, and in every
 * other state it admits nobody.
 */
using System;
using System.Xml;
using SlimDX;
using Pacman.DirectXFramework;

namespace Pacman.GameEngine
{
    public class Gate : Tile
    {
        #region Constructors

        public Gate(Field parent) : base(parent, "gate")
        {
            SetUpGate();
        }

        public Gate(Field parent, XmlNode node) : base(parent, node)
        {
            SetUpGate();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Written under the element name gate so that Field.ReadFromXml rebuilds a Gate. The gate
        /// state is not saved, so a loaded gate starts Closed.
        /// </summary>
        public override XmlNode WriteToXml(XmlDocument doc)
        {
            XmlNode output = WriteBaseToXml(doc, "gate");
            
            output.AppendChild(doc.CreateElement("traversability"));
            output.LastChild.InnerText = ((int)this.Traversability).ToString();
            return output;
        }

        private void SetUpGate()
        {
            // Uses three strips of six frames; the strip index is the numeric GateState value
            // assigned in the GateState setter.
            this.NumberOfStrips = 3;
            this.NumberOfFrames = 6;
            this.AnimationEnding += new EventHandler(Gate_AnimationEnding);
        }

        /// <summary>
        /// Sprite.Draw raises this on every draw while the last frame is shown. Only the two
        /// transitional states react, so repeated calls change nothing after the first.
        /// </summary>
        void Gate_AnimationEnding(object sender, EventArgs e)
        {
            if (this.GateState == GateState.Closing)
            {
                this.GateState = GateState.Closed;
            }
            else if (this.GateState == GateState.Opening)
            {
                this.GateState = GateState.Open;
            }
        }

        /// <summary>
        /// Opens gate.
        /// </summary>
        public void Open()
        {
            // Ignored unless the gate is fully closed, so a call during Closing does nothing.
            if (this.GateState == GateState.Closed)
            {
                this.GateState = GateState.Opening;
            }
        }

        /// <summary>
        /// Closes gate.
        /// </summary>
        public void Close()
        {
            if (this.GateState == GateState.Open)
            {
                this.GateState = GateState.Closing;
            }
        }

        /// <summary>
        /// Draws gate.
        /// </summary>
        public override void Draw(DirectXEngine engine, GraphicLibrary graphicLibrary, Vector3 location)
        {
            // Dividing Bounds.Width by Zoom converts the on-screen width back to unzoomed units; a
            // width of 32 at zoom 2 moves the gate 16 units left.
            location.X -= Parent.Bounds.Width * (1 / Parent.Parent.Zoom);       // Draw the gate left from the tile.
            base.Draw(engine, graphicLibrary, location);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Traversability is only assigned in the setter, so until the first state change it keeps
        /// the value the constructor or XML gave it.
        /// </summary>
        protected GateState _GateState = GateState.Closed;

        public GateState GateState
        {
            get { return _GateState; }
            set
            {
                _GateState = value;
                // Changing the strip restarts the animation at frame zero, so each state plays its
                // strip from the start.
                this.Strip = (int)_GateState;
                if (_GateState == GateState.Open && GateOpenedEvent != null)
                {
                    GateOpenedEvent(this, new EventArgs());
                }
                else if (_GateState == GateState.Closed && GateClosedEvent != null)
                {
                    GateClosedEvent(this, new EventArgs());
                }

                // Only a fully open gate lets parked ghosts through; every other state blocks
                // everyone.
                if (_GateState == GateState.Open)
                {
                    this.Traversability = Traversability.ParkedGhosts;
                }
                else
                {
                    this.Traversability = Traversability.None;
                }
            }
        }

        private event EventHandler GateOpenedEvent;

        public event EventHandler GateOpened
        {
            add
            {
                this.GateOpenedEvent += value;
            }
            remove
            {
                this.GateOpenedEvent -= value;
            }
        }

        private event EventHandler GateClosedEvent;

        public event EventHandler GateClosed
        {
            add
            {
                this.GateClosedEvent += value;
            }
            remove
            {
                this.GateClosedEvent -= value;
            }
        }
        
        #endregion
    }
}
