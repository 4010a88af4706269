/*
 * Represents a static maze cell as a one-frame sprite whose Traversability tells Field which
 * characters may enter. It saves and loads that value as an integer next to the base sprite data,
 * and Gate reuses both paths under its own element name.
 */
using SlimDX;
using Pacman.DirectXFramework;
using SlimDX.Direct3D9;
using System.Xml;

namespace Pacman.GameEngine
{
    /// <summary>
    /// A field on which maze is consists of.
    /// </summary>
    public class Tile : Sprite
    {
        #region Constructors

        public Tile(Field parent, string resName)
            : base(parent, resName)
        {
            this.NumberOfStrips = 1;
            this.NumberOfFrames = 1;
        }

        /// <summary>
        /// Starts without a resource name; ReadFromXml supplies it along with the tint and
        /// traversability.
        /// </summary>
        public Tile(Field parent, XmlNode node)
            : base(parent)
        {
            this.NumberOfStrips = 1;
            this.NumberOfFrames = 1;
            ReadFromXml(node);
        }

        #endregion

        #region Methods
        
        public virtual XmlNode WriteToXml(XmlDocument doc)
        {
            XmlNode output = WriteBaseToXml(doc, "tile");

            output.AppendChild(doc.CreateElement("traversability"));
            output.LastChild.InnerText = ((int)this.Traversability).ToString();
            return output;
        }

        public void ReadFromXml(XmlNode node)
        {
            ReadBaseFromXml(node);
            foreach (XmlNode n in node.ChildNodes)
            {
                if (n.Name == "traversability")
                {
                    // The integer is cast without a range check, and non-numeric text throws
                    // FormatException.
                    this.Traversability = (Traversability)int.Parse(n.InnerText);
                }
            }
        }

        #endregion

        #region Properties

        public Traversability Traversability;
        
        #endregion
    }
}
