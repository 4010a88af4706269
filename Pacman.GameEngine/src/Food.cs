/*
 * Food pieces are sprites that save themselves to XML. Each kind fixes its resource name and frame
 * count, and the constructor taking an XML node first runs the plain constructor and then reads
 * the saved base state over it.
 */
using Pacman.DirectXFramework;

namespace Pacman.GameEngine
{
    public abstract class Food : Sprite
    {
        public Food(Field parent, string resName) : base(parent, resName)
        {
            // just in case it has not been set in the resource file for the current ResName
            NumberOfStrips = 1;
        }

        public abstract System.Xml.XmlNode WriteToXml(System.Xml.XmlDocument doc);
    }


    public class SmallFood : Food
    {
        public SmallFood(Field parent) : base(parent, "small_food")
        {
            NumberOfFrames = 1;
        }

        /// <summary>
        /// Chaining to this(parent) sets the resource and frame count first, so ReadBaseFromXml
        /// runs last and its values win.
        /// </summary>
        public SmallFood(Field parent, System.Xml.XmlNode node) : this(parent)
        {
            ReadBaseFromXml(node);
        }

        public override System.Xml.XmlNode WriteToXml(System.Xml.XmlDocument doc)
        {
            return WriteBaseToXml(doc, "smallfood");
        }

        /// <summary>
        /// Empty override: a small food skips the base Sprite update entirely.
        /// </summary>
        public override void Update() { }
    }


    public class LargeFood : Food
    {
        public LargeFood(Field parent) : base(parent, "large_food")
        {
            NumberOfFrames = 6;
        }

        public LargeFood(Field parent, System.Xml.XmlNode node) : this(parent)
        {
            ReadBaseFromXml(node);
        }

        public override System.Xml.XmlNode WriteToXml(System.Xml.XmlDocument doc)
        {
            return WriteBaseToXml(doc, "largefood");
        }
    }
}
