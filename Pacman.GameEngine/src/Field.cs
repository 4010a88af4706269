/*
 * Models one cell of the maze grid, holding at most one Tile, one Food and a list of Characters,
 * and reports every addition or removal of these to the owning Maze. Update advances the tile,
 * food and characters. It then hands any character that has moved half a field past the centre to
 * the neighbouring cell, which GetNeighbour finds using the maze's coordinate wrapping.
 * Traversability queries combine the tile's Traversability with the kind of character and, for
 * ghosts, the maze's fit check. WriteToXml and ReadFromXml save and rebuild the whole cell,
 * choosing classes by element name.
 */
using System;
using SlimDX;
using System.Collections.Generic;
using System.Drawing;
using Pacman.DirectXFramework;
using System.Xml;

namespace Pacman.GameEngine
{
    /// <summary>
    /// Represents a field in a game maze.
    /// </summary>
    public class Field
    {
        #region Constructors

        public Field(Maze parent, int X, int Y)
        {
            this.Parent = parent;
            this.X = X;
            this.Y = Y;
        }

        public Field(Maze parent, XmlNode node)
        {
            this.Parent = parent;
            ReadFromXml(node);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Draws the tile, the food and then the characters, all at the same location.
        /// </summary>
        public void Draw(DirectXEngine engine, GraphicLibrary graphicLibrary, Vector3 location)
        {
            if (this.Tile != null)
            {
                this.Tile.Draw(engine, graphicLibrary, location);
            }

            if (this.Food != null)
            {
                this.Food.Draw(engine, graphicLibrary, location);
            }

            foreach (Character c in Characters)
            {
                c.Draw(engine, graphicLibrary, location);
            }
        }

        public void Update()
        {
            if (this.Tile != null)
            {
                this.Tile.Update();
            }

            if (this.Food != null)
            {
                this.Food.Update();
            }

            // Iterates backwards because a character's Update can remove it from this list, for
            // example through Kill, and backward indices stay valid after a removal.
            for (int i = Characters.Count - 1; i >= 0; i--)
            {
                Characters[i].Update();
            }

            // This second pass runs after every character has moved. A character whose offset has
            // reached half a field in its direction of travel is handed to the neighbour. Example:
            // with a field height of 16, a character moving Down at offset Y 8 or more is shifted
            // and arrives near Y −8 on the field below. Backward iteration again survives
            // TryShiftCharacter removing the character.
            for (int i = Characters.Count - 1; i >= 0; i--)
            {
                if (Characters[i].PositionOffset.Y >= Parent.FieldSize.Height / 2 && Characters[i].MovingDirection == MovingDirection.Down)
                {
                    TryShiftCharacter(Characters[i], MovingDirection.Down);
                }
                else if (-Characters[i].PositionOffset.Y >= Parent.FieldSize.Height / 2 && Characters[i].MovingDirection == MovingDirection.Up)
                {
                    TryShiftCharacter(Characters[i], MovingDirection.Up);
                }
                else if (Characters[i].PositionOffset.X >= Parent.FieldSize.Width / 2 && Characters[i].MovingDirection == MovingDirection.Right)
                {
                    TryShiftCharacter(Characters[i], MovingDirection.Right);
                }
                else if (-Characters[i].PositionOffset.X >= Parent.FieldSize.Width / 2 && Characters[i].MovingDirection == MovingDirection.Left)
                {
                    TryShiftCharacter(Characters[i], MovingDirection.Left);
                }
            }
        }

        /// <summary>
        /// On success the character moves between the lists and its offset is negated, so it
        /// continues from the opposite edge of the new field. Otherwise it stops at this field's
        /// centre.
        /// </summary>
        protected void TryShiftCharacter(Character c, MovingDirection direction)
        {
            Field neighbour = GetNeighbour(direction);
            if (neighbour != null && neighbour.IsTraversableBy(c))
            {
                // Removing first clears c.Parent and then AddCharacter sets it to the neighbour,
                // so the maze sees a removal followed by an addition.
                this.RemoveCharacter(c);
                neighbour.AddCharacter(c);
                c.PositionOffset.X = -c.PositionOffset.X;
                c.PositionOffset.Y = -c.PositionOffset.Y;
            }
            else
            {
                c.MovingDirection = MovingDirection.Stopped;
                c.PositionOffset = new PointF();
            }
        }

        /// <summary>
        /// Stopped, or any value not in the switch, leaves the coordinates unchanged and returns
        /// this field's own position. The maze wraps the coordinates before the lookup, and callers
        /// such as TryShiftCharacter still check the result for null.
        /// </summary>
        public Field GetNeighbour(MovingDirection direction)
        {
            int futureX = X;
            int futureY = Y;
            switch (direction)
            {
                case MovingDirection.Up:
                    futureY--;
                    break;
                case MovingDirection.Left:
                    futureX--;
                    break;
                case MovingDirection.Right:
                    futureX++;
                    break;
                case MovingDirection.Down:
                    futureY++;
                    break;
            }
            Parent.WrapCoordinates(ref futureX, ref futureY);
            return Parent[futureX, futureY];
        }

        /// <summary>
        /// Returns the 3×3 block around this field, including the field itself, without wrapping.
        /// Cells for which the maze returns null are skipped, so fewer than nine can come back.
        /// </summary>
        public Field[] GatherSurroundingFields()
        {
            List<Field> surroundingFields = new List<Field>();
            for (int x = this.X - 1; x <= this.X + 1; x++)
            {
                for (int y = this.Y - 1; y <= this.Y + 1; y++)
                {
                    if (Parent[x, y] != null)
                    {
                        surroundingFields.Add(Parent[x, y]);
                    }
                }
            }
            return surroundingFields.ToArray();
        }

        /// <summary>
        /// Checks only the four orthogonal neighbours, in the order left, up, right, down, without
        /// wrapping. It keeps those passable by anyone, which includes fields without a tile.
        /// </summary>
        public Field[] GatherSurroundingFieldsCharactersCanGo()
        {
            List<Field> surroundingFields = new List<Field>();
            if (Parent[this.X - 1, Y] != null && Parent[this.X - 1, Y].IsTraversableByAnyone())
            {
                surroundingFields.Add(Parent[this.X - 1, Y]);
            }
            if (Parent[this.X, Y - 1] != null && Parent[this.X, Y - 1].IsTraversableByAnyone())
            {
                surroundingFields.Add(Parent[this.X, Y - 1]);
            }
            if (Parent[this.X + 1, Y] != null && Parent[this.X + 1, Y].IsTraversableByAnyone())
            {
                surroundingFields.Add(Parent[this.X + 1, Y]);
            }
            if (Parent[this.X, Y + 1] != null && Parent[this.X, Y + 1].IsTraversableByAnyone())
            {
                surroundingFields.Add(Parent[this.X, Y + 1]);
            } 
            return surroundingFields.ToArray();
        }

        /// <summary>
        /// Writes information about the field to an XmlNode.
        /// </summary>
        /// <param name="doc">An Xml document the node belongs to.</param>
        /// <returns>Created XmlNode.</returns>
        public XmlNode WriteToXml(XmlDocument doc)
        {
            // Children are written as tile, then food, then characters, using the element names
            // ReadFromXml recognises.
            XmlNode root = doc.CreateElement("field");
            XmlAttribute att = doc.CreateAttribute("X");
            att.Value = this.X.ToString();
            root.Attributes.Append(att);
            att = doc.CreateAttribute("Y");
            att.Value = this.Y.ToString();
            root.Attributes.Append(att);

            if (this.Tile != null)
            {
                root.AppendChild(this.Tile.WriteToXml(doc));
            }

            if (this.Food != null)
            {
                root.AppendChild(this.Food.WriteToXml(doc));
            }

            foreach (Character c in Characters)
            {
                root.AppendChild(c.WriteToXml(doc));
            }

            return root;
        }

        /// <summary>
        /// Reads information about the field from an XmlNode.
        /// </summary>
        public void ReadFromXml(XmlNode node)
        {
            // Clearing first reports the old tile, food and characters to the maze before the
            // node's content replaces them.
            Tile = null;
            Food = null;
            ClearCharacters();
            // A missing X or Y attribute throws because the indexer yields null, and non-numeric
            // values throw FormatException.
            this.X = int.Parse(node.Attributes["X"].Value);
            this.Y = int.Parse(node.Attributes["Y"].Value);
            // Child elements are matched by name and unknown names are ignored. A later tile or
            // food element replaces an earlier one.
            foreach (XmlNode n in node.ChildNodes)
            {
                if (n.Name == "tile")
                {
                    Tile = new Tile(this, n);
                }
                else if (n.Name == "gate")
                {
                    Tile = new Gate(this, n);
                }
                else if (n.Name == "smallfood")
                {
                    Food = new SmallFood(this, n);
                }
                else if (n.Name == "largefood")
                {
                    Food = new LargeFood(this, n);
                }
                else if (n.Name == "pacman")
                {
                    AddCharacter(new Pacman(this, n));
                }
                else if (n.Name == "ghost")
                {
                    AddCharacter(new Ghost(this, n));
                }
            }
        }

        /// <summary>
        /// Indicates whether anyone can traverse this field.
        /// </summary>
        public bool IsTraversableByAnyone()
        {
            // A field without a tile counts as open.
            if (this.Tile == null || this.Tile.Traversability == Traversability.Anyone)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates whether specified character can travers this field.
        /// </summary>
        public bool IsTraversableBy(Character c)
        {
            // Without a tile the field is open to every character. With a tile, only Pacman and
            // Ghost can pass, so any other Character subclass is refused.
            if (this.Tile != null)
            {
                if (c is Pacman)
                {
                    if (this.Tile.Traversability == Traversability.Pacman || this.Tile.Traversability == Traversability.Anyone)
                    {
                        return true;
                    }
                }
                else if (c is Ghost)
                {
                    // Ghosts pass ParkedGhosts tiles only while parked, which lets parked ghosts
                    // leave through an open gate.
                    if ((this.Tile.Traversability == Traversability.ParkedGhosts && (c as Ghost).GhostState == GhostState.Parked)
                        || this.Tile.Traversability == Traversability.Anyone)
                    {
                        return true;
                    }
                }

                return false;
            }
            else
            {
                return true;
            }
        }

        public bool CanIGoThere(Character who, MovingDirection where)
        {
            Field f = GetNeighbour(where);

            // A ghost that fits in its current field is refused a target field where it would not
            // fit, before traversability is checked. Otherwise the neighbour must exist and be
            // passable for this character.
            if (who is Ghost && Parent.CanGhostFitThere(who.Parent, who as Ghost) && !Parent.CanGhostFitThere(f, who as Ghost))
            {
                return false;
            }
            else if (f != null && f.IsTraversableBy(who))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds character to this field.
        /// </summary>
        public void AddCharacter(Character c)
        {
            // There is no duplicate check, so adding the same character twice lists it and reports
            // it twice.
            Characters.Add(c);
            c.Parent = this;
            Parent.ReportAddedCharacter(c);
        }

        /// <summary>
        /// Removes character from this field.
        /// </summary>
        public void RemoveCharacter(Character c)
        {
            // The maze is notified even when c was not in this list.
            if (Characters.Contains(c))
            {
                Characters.Remove(c);
                c.Parent = null;
            }
            Parent.ReportRemovedCharacter(c);
        }

        /// <summary>
        /// Removes all characters from the field.
        /// </summary>
        public void ClearCharacters()
        {
            // The characters' Parent references are left as they were; each character is reported
            // removed and then the list is cleared.
            foreach (Character c in Characters)
            {
                Parent.ReportRemovedCharacter(c);
            }
            Characters.Clear();
        }

        /// <summary>
        /// Gets character from a specified index.
        /// </summary>
        public Character GetCharacter(int index)
        {
            // Out-of-range indices return null instead of throwing.
            if (index >= 0 && index < Characters.Count)
            {
                return Characters[index];
            }
            return null;
        }

        /// <summary>
        /// Get number of ghosts staying on the field.
        /// </summary>
        /// <param name="filterOut">Ghost you don't want to count.</param>
        public int NumberOfGhosts(Ghost filterOut)
        {
            // Passing null for filterOut counts every ghost.
            int n = 0;
            foreach (Character c in Characters)
            {
                if (c is Ghost && c != filterOut)
                {
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Determines if a specific character is being hosted by the field.
        /// </summary>
        public bool IsHostingCharacter(Character c)
        {
            return this.Characters.Contains(c);
        }

        /// <summary>
        /// Determines if pacman is being hosted by the field.
        /// </summary>
        public bool IsHostingPacman()
        {
            // Depends on the maze's current Pacman reference and returns false when that character
            // is not in this field.
            return IsHostingCharacter(Parent.Pacman);
        }

        #endregion

        #region Properties

        public Maze Parent;

        public int X;

        public int Y;

        private Tile _Tile = null;

        public Tile Tile
        {
            get { return _Tile; }
            set
            {
                // Only changes between no tile and a tile are reported; swapping one tile for
                // another reports nothing.
                if (_Tile == null && value != null)
                {
                    Parent.ReportAddedTile(value);
                }
                else if (_Tile != null && value == null)
                {
                    Parent.ReportRemovedTile(_Tile);
                }
                _Tile = value;
            }
        }

        private Food _Food = null;

        public Food Food
        {
            get { return _Food; }
            set
            {
                // Every change is reported: the old food as removed, then the new food as added.
                if (_Food != null)
                {
                    Parent.ReportedRemovedFood(_Food);
                }
                if (value != null)
                {
                    Parent.ReportedAddedFood(value);
                }
                _Food = value;
            }
        }
        
        /// <summary>
        /// Changed through AddCharacter, RemoveCharacter and ClearCharacters, which also notify the
        /// maze.
        /// </summary>
        protected List<Character> Characters = new List<Character>();

        public Ghost ReservedBy = null;     // Reserved by ghost that's comming right to it.

        public Point Location
        {
            get { return new Point(X, Y); }
            set
            {
                this.X = value.X;
                this.Y = value.Y;
            }
        }

        /// <summary>
        /// Screen rectangle of the field as computed by the maze; Character.HitBox and Gate.Draw
        /// use it.
        /// </summary>
        public Rectangle Bounds
        {
            get { return Parent.FieldBounds(this); }
        }
        
        #endregion
    }
}
