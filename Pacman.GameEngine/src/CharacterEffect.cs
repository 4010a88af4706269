using System.Drawing;
using System.Xml;
using SlimDX.Direct3D9;
using System;
using SlimDX;

namespace Pacman.GameEngine
{
    /// <summary>
    /// Used for graphical effects, creates a character that appears to maze on place
    /// and can be removed by the fadeout animation on its course.
    /// Serves to hide death of a character and birth after respawning.
    /// </summary>
    public abstract class CharacterEffect : Character
    {
        // the A R G B values, they change over time
        protected int A = 255;
        /// <summary>
        /// All channels start opaque white; subclasses reduce them as Counter grows.
        /// </summary>
        protected int R = 255;
        protected int G = 255;
        protected int B = 255;

        /// <summary>
        /// The current state of the effect
        /// </summary>
        protected bool Fading;

        /// <summary>
        /// Holds the count of fading frames done, at the 255-th
        /// The effect ceases to exist
        /// </summary>
        protected int Counter;

        public CharacterEffect(Field parent, string resName) : base(parent, resName)
        {
            // The animation plays once; its end event starts the fade.
            loopAnimation = false;
            AnimationEnding += CharacterEffect_AnimationEnding;
            EffectStart();
        }

        private void CharacterEffect_AnimationEnding(object sender, System.EventArgs e)
        {
            Fading = true;
        }

        /// <summary>
        /// Updates the transparency of the effect
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (Fading)
            {
                Counter++;
                // Counter is capped at 255 so colour values computed from it stay within the 0 to
                // 255 range that Color.FromArgb accepts.
                if (Counter >= 255)
                {
                    EffectEnd();
                    // The effect removes itself only after EffectEnd has run, so the follow-up
                    // character is added first.
                    Parent.RemoveCharacter(this);
                    Counter = 255;
                    Fading = false;
                }
                UpdateColors();
                // B and G are passed in each other's position, so a subclass's B lands in the
                // green channel and its G in the blue channel.
                ColorTint = Color.FromArgb(A, R, B, G);
            }
        }

        public override XmlNode WriteToXml(XmlDocument doc)
        {
            // Effects are transient, so they write a placeholder comment node instead of any
            // state.
            return doc.CreateComment("Dummy line.");
        }


        #region Virtual methods
        /// <summary>
        /// On effect load
        /// </summary>
        protected virtual void EffectStart() { }

        /// <summary>
        /// On effect removal
        /// </summary>
        protected virtual void EffectEnd() { }

        /// <summary>
        /// Updates the graphical effect
        /// </summary>
        protected virtual void UpdateColors() { }

        #endregion
    }
}

namespace Pacman.GameEngine
{
    public class PacmansDeath : CharacterEffect
    {
        public PacmansDeath(Field parent) : base(parent, "pacmans_death")
        {
            NumberOfFrames = 10;
            NumberOfStrips = 1;
        }

        protected override void UpdateColors()
        {
            base.UpdateColors();
            // Alpha, blue and green fall together while red stays at 255, so the sprite fades out
            // through red. At Counter 100: A = B = G = 155.
            A = 255 - Counter;
            B = 255 - Counter;
            G = 255 - Counter;

        }

        /// <summary>
        /// Reports the death to the maze once the effect has faded out
        /// </summary>
        protected override void EffectEnd()
        {
            Parent.Parent.ReportPacmansDeath();
        }
    }
}

namespace Pacman.GameEngine
{
    public class PacmansBirth : CharacterEffect
    {
        // the saved state the new pacman is read from, if any
        private XmlNode node;

        public PacmansBirth(Field parent) : base(parent, "pacman")
        {
            NumberOfFrames = 10;
            NumberOfStrips = 5;
        }

        public PacmansBirth(Field parent, XmlNode node) : base(parent, "pacman")
        {
            this.node = node;
            ReadBaseFromXml(node);

            NumberOfFrames = 10;
            NumberOfStrips = 5;
        }


        protected override void EffectStart()
        {
            // start with 0 alpha
            ColorTint = Color.FromArgb(0, 0, 0, 0);
        }


        protected override void EffectEnd()
        {
            // A fresh Pacman is added when no saved state exists; otherwise it is rebuilt from the
            // saved node.
            if (this.node == null)
                Parent.AddCharacter(new Pacman(Parent));
            else
                Parent.AddCharacter(new Pacman(Parent, node));
        }

        protected override void UpdateColors()
        {
            base.UpdateColors();
            // Alpha rises with Counter, fading in over 255 updates.
            A = Counter;
        }
    }
}

namespace Pacman.GameEngine
{
    public class GhostsBirth : CharacterEffect
    {
        // the saved state the new ghost is read from, if any
        private XmlNode node;

        public GhostsBirth(Field parent, string resName) : base(parent, resName)
        {
            NumberOfFrames = 9;
            NumberOfStrips = 5;

            // Fading starts at once, so the fade-in begins without waiting for the animation to
            // end.
            Fading = true;
        }

        public GhostsBirth(Field parent, XmlNode node) : base(parent, "")
        {
            this.node = node;
            // An empty resource name is passed to the base constructor, and ReadBaseFromXml then
            // supplies the state from the node.
            ReadBaseFromXml(node);

            NumberOfFrames = 9;
            NumberOfStrips = 5;

            Fading = true;
        }


        protected override void EffectStart()
        {
            // start with 0 alpha
            ColorTint = Color.FromArgb(0, 0, 0, 0);
        }

        protected override void EffectEnd()
        {
            // add new ghost to field, after the birth ends
            if (this.node == null)
                Parent.AddCharacter(new Ghost(Parent, ResName));
            else
                Parent.AddCharacter(new Ghost(Parent, node));
        }

        protected override void UpdateColors()
        {
            base.UpdateColors();
            A = Counter;
        }
    }
}
