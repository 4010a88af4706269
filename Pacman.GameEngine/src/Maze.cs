using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Pacman.DirectXFramework;
using Pacman.GameEngine;
using SlimDX;

namespace Pacman.GameEngine
{
    public class Maze
    {
        #region Pacman.GameEngine.Maze > Constants

        /// <summary>
        /// The value of the default size of the maze in fields.
        /// </summary>
        public static readonly Size DefaultMazeSize = new Size(28, 31);
        /// <summary>
        /// The value of the default size of one field in pixels.
        /// </summary>
        public static readonly Size DefaultFieldSize = new Size(50, 50);

        #endregion

        #region Pacman.GameEngine.Maze > Properties

        /// <summary>
        /// Gets or sets a value indicating whether the maze is visible. Getting this value will check if 'MazeState' is not 'Hidden'. Setting this value to 'true' will switch on visibility as well 
        /// also unhide the maze, setting this value to 'false' will hide the maze.
        /// </summary>
        public bool Visible
        {
            get
            {
                return MazeState != MazeState.Hidden;
            }

            set
            {
                // Setting true on a maze that is already Active leaves it Active and does not
                // demote it to Visible.
                if (value && MazeState == MazeState.Hidden) MazeState = MazeState.Visible;
                else if (!value) MazeState = MazeState.Hidden;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the maze is active. Getting this value will check if 'MazeState' equals 'Active'. Setting this value to 'true' will switch on visibility as well 
        /// also activate the maze, setting this value to 'false' will make the maze inactive but still visible.
        /// </summary>
        public bool Active
        {
            get
            {
                return MazeState == MazeState.Active;
            }

            set
            {
                // Setting false only demotes an Active maze to Visible. A Hidden maze stays
                // Hidden.
                if (MazeState == MazeState.Active && !value) MazeState = MazeState.Visible;
                else if (value) MazeState = MazeState.Active;
            }
        }

        private Size _MazeSize = DefaultMazeSize;
        /// <summary>
        /// Gets or sets the size of the maze in fields.
        /// </summary>
        public Size MazeSize
        {
            get
            {
                return _MazeSize;
            }

            set
            {
                // Resizing keeps every existing field that still fits inside the new size and
                // creates fresh fields for the new cells. Going from 28x31 to 30x31, for example,
                // keeps columns 0 to 27 and adds columns 28 and 29.
                Field[,] newFields = new Field[value.Width, value.Height];
                for (int x = 0; x < value.Width; x++)
                {
                    for (int y = 0; y < value.Height; y++)
                    {
                        // The existing Fields array is read with the old _MazeSize bounds. For
                        // this reason _MazeSize must be updated only after the new array has been
                        // filled.
                        if (x < _MazeSize.Width && y < _MazeSize.Height) newFields[x, y] = Fields[x, y];
                        else newFields[x, y] = new Field(this, x, y);
                    }
                }

                Fields = newFields;
                _MazeSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the field at the location defined by <c>X</c> and <c>Y</c> parameters. In order to get a value, the <c>X</c> and <c>Y</c> parameters
        /// must be valid. That means they must be greater or equal than 0 and less than <c>MazeSize</c> value for the according axis. If the condition for the parameters is not satisfied,
        /// this method always returns null (or is ignored if trying to set the value). If <c>Fields</c> is <c>null</c>, the getter returns <c>null</c>. 
        /// </summary>
        /// <param name="X">The parameter which defines the field's index on the x axis.</param>
        /// <param name="Y">The parameter which defines the field's index on the y axis.</param>
        /// <returns>The <c>Field</c> instance at the location (<c>X</c>,<c>Y</c>) or <c>null</c></returns>
        public Field this[int X, int Y]
        {
            get
            {
                if (X >= 0 && X < MazeSize.Width && Y >= 0 && Y < MazeSize.Height && Fields != null) return Fields[X, Y];
                else return null;
            }

            // Writes outside the maze are ignored without any error.
            set
            {
                if (X >= 0 && X < MazeSize.Width && Y >= 0 && Y < MazeSize.Height) Fields[X, Y] = value;
            }
        }

        /// <summary>
        /// Gets the rectangle which defines the boundaries of this maze according to its location, <c>Zoom</c>, <c>MazeSize</c> and <c>FieldSize</c>.
        /// <c>TransformedBounds</c> also uses the <c>Zoom</c> factor to transform the rectangle. 
        /// </summary>
        public Rectangle TransformedBounds
        {
            get
            {
                return new Rectangle(Location, new Size((int)(Zoom * FieldSize.Width * MazeSize.Width), (int)(Zoom * MazeSize.Height * FieldSize.Height)));
            }
        }

        /// <summary>
        /// Gets the rectangle which defines the boundaries of this maze according to its location, <c>MazeSize</c> and <c>FieldSize</c>.
        /// </summary>
        public Rectangle ActualBounds
        {
            get
            {
                return new Rectangle(Location, new Size(FieldSize.Width * MazeSize.Width, MazeSize.Height * FieldSize.Height));
            }
        }
        #endregion

        #region Pacman.GameEngine.Maze > Variables

        public float Zoom = 0.5f;
        public MazeState MazeState = MazeState.Visible;


        public Field[,] Fields;
        public Size FieldSize = DefaultFieldSize;
        public Point Location = new Point();


        public List<Ghost> Ghosts = new List<Ghost>();
        public GateOpenTimer GateOpenTimer;
        public GhostHuntTimer GhostHuntTimer;
        public GhostRenewTimer GhostRenewTimer;
        public Gate Gate;
        public Pacman Pacman;
        public int SmallFoodCount;
        public int LargeFoodCount;

        #endregion

        #region Pacman.GameEngine.Maze > Methods


        /// <summary>
        /// The Maze class constructor.
        /// </summary>
        public Maze(Point location)
        {
            MazeState = MazeState.Visible;
            Location = location;

            // The field array must exist before ClearMaze, which fills every cell with a blank
            // field.
            Fields = new Field[MazeSize.Width, MazeSize.Height];
            ClearMaze();

            GateOpenTimer = new GateOpenTimer(this);
            GhostHuntTimer = new GhostHuntTimer(this);
            GhostRenewTimer = new GhostRenewTimer(this);

        }

        /// <summary>
        /// In the maze players can go through one side of the maze and appear on the opposite side.
        /// This way the maze is surrounded by 'walls'. This method, given the coordinates of an object, determines the index of the opposite field that the object can appear on. 
        /// If the object isn't outside the maze the coordinates stay the same.
        /// </summary>
        /// <param name="X">x-axis coordinate of an object (is an object inside the maze or not). When the method is called, this argument contains x-axis index of field where the opposite field index resides.</param>
        /// <param name="Y">y-axis coordinate of an object (is an object inside the maze or not). When the method is called, this argument contains y-axis index of field where the opposite field index resides.</param>
        public void WrapCoordinates(ref int X, ref int Y)
        {
            while (X < 0) X += MazeSize.Width;
            while (X >= MazeSize.Width) X -= MazeSize.Width;

            while (Y < 0) Y += MazeSize.Height;
            while (Y >= MazeSize.Height) Y -= MazeSize.Height;
        }

        #region Pacman.GameEngine.Maze > Methods > Serving the maze

        /// <summary>
        /// Loads the contents of the maze from an xml file on a specific location.
        /// </summary>
        /// <param name="xmlPath">The path of the xml file.</param>
        public void LoadMaze(string xmlPath)
        {
            try
            {
                MazeState = MazeState.Visible;

                // Loading Xml file.
                XmlDocument doc = new XmlDocument();
                // With no resolver set, external resources such as DTDs and entities referenced by
                // the file are not fetched.
                doc.XmlResolver = null;
                doc.Load(xmlPath);

                foreach (XmlNode node in doc.ChildNodes)
                {
                    if (node.Name == "maze")
                    {
                        // Initializing Maze dimensions.
                        int mazeWidth = int.Parse(node.Attributes["width"].Value);
                        int mazeHeight = int.Parse(node.Attributes["height"].Value);
                        // MazeSize keeps the old fields that overlap the new size, so ClearMaze
                        // must follow it. ClearMaze replaces them and resets Gate, Pacman, Ghosts
                        // and the food counts before the file's fields are added.
                        MazeSize = new Size(mazeWidth, mazeHeight);
                        ClearMaze();

                        // Importing and adding fields and characters into the maze.
                        foreach (XmlNode fieldNode in node.ChildNodes)
                        {
                            if (fieldNode.Name == "field")
                            {
                                Field f = new Field(this, fieldNode);
                                // Each field is placed by its own X and Y as read from the XML. A
                                // field outside the declared width and height throws, and the
                                // catch reports it as a load failure.
                                Fields[f.X, f.Y] = f;
                            }
                            else if (fieldNode.Name == "gateopentimer") GateOpenTimer = new GateOpenTimer(this, fieldNode);
                            else if (fieldNode.Name == "ghosthunttimer") GhostHuntTimer = new GhostHuntTimer(this, fieldNode);
                        }
                    }
                }
            }
            catch (Exception e) { MessageBox.Show(string.Format("Couldn't load the maze from file {0}.\nMESSAGE: {1}", xmlPath, e.Message), "Xml error"); }
        }

        /// <summary>
        /// Saves all the data concerning the maze form an xml file on a specific location. To create the xml file a new XmlDocument instance is created.
        /// </summary>
        /// <param name="xmlPath">The path of the xml file.</param>
        public void SaveMaze(string xmlPath)
        {
            try
            {
                // Creating new Xml document.
                XmlDocument doc = new XmlDocument();
                // The element appended next becomes doc.LastChild, and every later append targets
                // that element.
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", "yes"));
                doc.AppendChild(doc.CreateElement("maze"));

                // Setting main maze dimension.
                XmlAttribute attribute = doc.CreateAttribute("width");
                attribute.Value = MazeSize.Width.ToString();
                doc.LastChild.Attributes.Append(attribute);
                attribute = doc.CreateAttribute("height");
                attribute.Value = MazeSize.Height.ToString();
                doc.LastChild.Attributes.Append(attribute);

                // Saving timers.
                if (GateOpenTimer != null) doc.LastChild.AppendChild(GateOpenTimer.WriteToXml(doc));
                if (GhostHuntTimer != null) doc.LastChild.AppendChild(GhostHuntTimer.WriteToXml(doc));

                // Exporting and adding fields and characters into the document.
                for (int x = 0; x < MazeSize.Width; x++)
                {
                    for (int y = 0; y < MazeSize.Height; y++)
                    {
                        // Fields are written column by column. Every cell must hold a field,
                        // because a null cell throws and the save is reported as failed.
                        doc.LastChild.AppendChild(Fields[x, y].WriteToXml(doc));
                    }
                }

                // Writing to xml file.
                doc.Save(xmlPath);
            }
            catch (Exception e) { MessageBox.Show(string.Format("Couldn't save the maze to file {0}.\nMESSAGE: {1}", xmlPath, e.Message), "Xml error"); }
        }

        /// <summary>
        /// Clears all the contents of the maze. 
        /// </summary>
        public void ClearMaze()
        {
            // Initializing the maze and filling it with blank fields.
            for (int x = 0; x < MazeSize.Width; x++) for (int y = 0; y < MazeSize.Height; y++) Fields[x, y] = new Field(this, x, y);
            // Gate, Pacman, ghosts and food counts are tracked through the Report methods as
            // fields gain content. They are reset here because the new blank fields hold none of
            // these.
            Gate = null;
            Pacman = null;
            Ghosts.Clear();
            SmallFoodCount = 0;
            LargeFoodCount = 0;
        }

        #endregion

        #region Pacman.GameEngine.Maze > Methods > Playing with the maze

        /// <summary>
        /// Draws the visual component of the maze.
        /// </summary>
        /// <param name="engine">The instance of the <c>DirectXEngine</c>.</param>
        /// <param name="graphicLibrary">The instance of the <c>GraphicLibrary</c> which keeps the visual component of all game objects (fields, tiles etc.).</param>
        public void Draw(DirectXEngine engine, GraphicLibrary graphicLibrary)
        {
            if (MazeState != MazeState.Hidden)
            {
                // The previous transform is restored after drawing, so this maze's zoom does not
                // carry over to other sprites.
                Matrix previousTransformation = engine.Sprite.Transform;
                engine.Sprite.Transform = Matrix.Scaling(Zoom, Zoom, Zoom);

                for (int x = 0; x < MazeSize.Width; x++)
                {
                    for (int y = 0; y < MazeSize.Height; y++)
                    {
                        // The sprite transform scales everything by Zoom, so the location is
                        // multiplied by 1/Zoom to keep the maze at Location in unscaled pixels.
                        // With Zoom 0.5 and Location.X 100, a field at x 2 is drawn at 200 + 2 *
                        // 50 = 300 in sprite space, which appears on screen at 150.
                        Fields[x, y].Draw(engine, graphicLibrary, new Vector3(Location.X * (1/Zoom) + x * FieldSize.Width, Location.Y * (1 / Zoom) + y * FieldSize.Height, 0));
                    }
                }

                // Restores the value of the transformation.
                engine.Sprite.Transform = previousTransformation;
            }
        }

        /// <summary>
        /// This is the maze processor. While the maze is active it updates the timers and then every field in the maze once.
        /// </summary>
        public void Update()
        {
            if (MazeState == MazeState.Active)
            {
                // The timers run before the fields are updated, so any state change a timer makes
                // takes effect in the same frame.
                if (GateOpenTimer != null) GateOpenTimer.Update();
                if (GhostHuntTimer != null) GhostHuntTimer.Update();
                if (GhostRenewTimer != null) GhostRenewTimer.Update();

                for (int x = 0; x < MazeSize.Width; x++)
                    for (int y = 0; y < MazeSize.Height; y++)
                        Fields[x, y].Update();
            }
        }
        #endregion

        #region Pacman.GameEngine.Maze > Methods > Determining fields coords

        public Rectangle FieldBounds(Field field)
        {
            // The cast throws when the field's coordinates lie outside the maze, because the
            // overload then returns null.
            return (Rectangle)FieldBounds(field.X, field.Y);
        }

        public Rectangle? FieldBounds(int X, int Y)
        {
            if (X < 0 || X >= MazeSize.Width || Y < 0 || Y >= MazeSize.Height) return null;
            // The result is in screen pixels. With Zoom 0.5, a 50x50 field size and Location (0,
            // 0), field (3, 2) covers x 75 to 100 and y 50 to 75.
            return new Rectangle(Location.X + (int)(Zoom * X * FieldSize.Width), Location.Y + (int)(Zoom * Y * FieldSize.Height), (int)(Zoom * FieldSize.Width), (int)(Zoom * FieldSize.Height));
        }
        /// <summary>
        /// Gets the instance of the Field class at the location defined by the given coordinates. 
        /// </summary>
        /// <param name="X">X coordinate on the receiver.</param>
        /// <param name="Y">Y coordinate on the receiver.</param>
        /// <returns>The instance of the Field class at the given coordinates.</returns>
        public Field CoordsToField(int X, int Y)
        {
            Point? p = CoordsToFieldCoords(X, Y);
            if (p != null) return this[((Point)p).X, ((Point)p).Y];
            return null;
        }

        /// <summary>
        /// Gets the coordinates of the field as a <c>Point</c> at the location defined by the given coordinates. The <c>Point.X</c> is the 
        /// field's index on the x axis, <c>Point.Y</c> is the field's index on the y axis. If the point at the given coordinates is beyond 
        /// maze boundaries, this method returns <c>null</c>.
        /// </summary>
        /// <param name="X">X coordinate on the receiver.</param>
        /// <param name="Y">Y coordinate on the receiver.</param>
        /// <returns>The coordinates of the field as a <c>Point</c> at the given coordinates or <c>null</c> if the given point is beyond maze boundaries.</returns>
        public Point? CoordsToFieldCoords(int X, int Y)
        {
            // Derive the rough indexes along the axis, rounded down so that points left of or above
            // the maze give negative ones, then check for indexes
            int x = (int)Math.Floor((X - Location.X) / (Zoom * FieldSize.Width));
            int y = (int)Math.Floor((Y - Location.Y) / (Zoom * FieldSize.Height));

            Field f = this[x, y];

            if (f != null) return new Point(f.X, f.Y);
            return null;
        }

        /// <summary>
        /// Gets the instance of the Rectangle class at the location defined as field boundaries of the field at the specific coordinates.
        /// </summary>
        /// <param name="X">x-axis coordinate at the location.</param>
        /// <param name="Y">y-axis coordinate at the location.</param>
        /// <returns>The instance of the Rectangle class which defines the field boundaries or <c>null</c> if the given coordinates are not within maze boundaries.</returns>
        public Rectangle? CoordsToFieldBounds(int X, int Y)
        {
            Point? p = CoordsToFieldCoords(X, Y);
            if (p != null) return FieldBounds(((Point)p).X, ((Point)p).Y);
            return null;
        }
        #endregion

        #region Pacman.GameEngine.Maze > Methods > Reporting back.

        /// <summary>
        /// This method is executed from fields and can notify the maze when a new <c>Tile</c> instance has been added to the field.
        ///  </summary>
        /// <param name="t">The instance of the tile which was added.</param>
        internal void ReportAddedTile(Tile t)
        {
            if (t is Gate) Gate = t as Gate;
        }

        internal void ReportRemovedTile(Tile t)
        {
            if (t is Gate) Gate = null;
        }

        /// <summary>
        /// This method is executed from fields and can notify the maze when a new <c>Character</c> instance has been added to the field.
        ///  </summary>
        /// <param name="c">The character which was added to the field.</param>
        internal void ReportAddedCharacter(Character c)
        {
            // Only one Pacman is tracked. Adding a second one replaces the reference to the first.
            if (c is Pacman) Pacman = c as Pacman;
            else if (c is Ghost && !Ghosts.Contains(c as Ghost)) Ghosts.Add(c as Ghost);
        }

        internal void ReportRemovedCharacter(Character c)
        {
            if (c is Pacman) Pacman = null;
            else if (c is Ghost && Ghosts.Contains(c as Ghost)) Ghosts.Remove(c as Ghost);
        }

        /// <summary>
        /// This method is executed from fields and can notify the maze when a new <c>Food</c> instance has been added to the field.
        ///  </summary>
        /// <param name="f">The food which was added to the field.</param>
        internal void ReportedAddedFood(Food f)
        {
            if (f is SmallFood) SmallFoodCount++;
            else if (f is LargeFood) LargeFoodCount++;
        }

        internal void ReportedRemovedFood(Food f)
        {
            // The counts never go below zero, even if more removals are reported than additions.
            if (f is SmallFood && SmallFoodCount > 0) SmallFoodCount--;
            else if (f is LargeFood && LargeFoodCount > 0) LargeFoodCount--;
        }
        #endregion

        #region Pacman.GameEngine.Maze > Methods > Querrying the maze.

        /// <summary>
        /// Finds out where Pacman is in the maze. If Pacman is outside the maze it returns <c>null</c>.
        /// </summary>
        /// <returns>The coordinates of the Pacman field.</returns>
        public Point? WhereIsPacman()
        {
            if (Pacman != null) return Pacman.LocationInMaze;
            return null;
        }

        public Point? WhereIsGate()
        {
            if (Gate != null) return Gate.LocationInMaze;
            return null;
        }

        public bool CanGhostFitThere(Field where, Ghost whichGhost)
        {
            foreach (Field f in where.GatherSurroundingFields())
                if ((f.ReservedBy != null && f.ReservedBy != whichGhost) || f.NumberOfGhosts(whichGhost) > 0) return false;
            return true;
        }

        public Field FindMeAFreeTraversableField(Field refField, float minDistance)
        {
            List<Field> possibleFields = new List<Field>();
            for (int x = 0; x < MazeSize.Width; x++)
                for (int y = 0; y < MazeSize.Height; y++)
                    if (this[x, y].IsTraversableByAnyone())
                        if (refField == null || (refField != null && DistanceBetweenFields(refField, this[x, y]) >= minDistance)) possibleFields.Add(this[x, y]);
            if (possibleFields.Count == 0) return null;
            // A field is picked at random among the candidates. The result is null when none
            // qualify.
            return possibleFields[Game.Random.Next(possibleFields.Count)];
        }

        public Field FindMeAFreeGhostParkingField()
        {
            List<Field> possibleFields = new List<Field>();
            for (int x = 0; x < MazeSize.Width; x++)
                for (int y = 0; y < MazeSize.Height; y++)
                    if (this[x, y].Tile != null && this[x, y].Tile.Traversability == Traversability.ParkedGhosts && CanGhostFitThere(this[x, y], null)) possibleFields.Add(this[x, y]);
            if (possibleFields.Count == 0) return null;
            return possibleFields[Game.Random.Next(possibleFields.Count)];
        }

        /// <summary>
        /// Returns null when no route is found. It also returns null when start equals target,
        /// because the first call returns true before shortestPath is ever set.
        /// </summary>
        public List<Field> CreatePathBetweenFields(Field start, Field target)
        {

            List<Field> path = new List<Field>();
            Field[] shortestPath = null;
            List<Field> processedFields = new List<Field>();
            if (ThreadPathThroughField(this[start.X, start.Y], this[start.X, start.Y], target, ref path, ref shortestPath, ref processedFields, 0) && shortestPath != null) return new List<Field>(shortestPath); else return null;
        }

        /// <summary>
        /// Depth-first search that records in shortestPath the shortest route found so far. The
        /// route excludes the start field and ends with the target. The result can still be longer
        /// than the true shortest path, because processedFields keeps every field explored by an
        /// earlier branch and these fields are never searched again.
        /// </summary>
        private bool ThreadPathThroughField(Field field, Field comingFrom, Field target, ref List<Field> path, ref Field[] shortestPath, ref List<Field> processedFields, int stepCounter)
        {
            if (field == target) return true;
            // Recursion stops once the path is at least twice the maze's width plus height, once
            // it cannot beat the best path already found, or after more than 500000 steps. With
            // the default 28x31 maze the length limit is (28 + 31) * 2 = 118 fields.
            if (path.Count > (MazeSize.Width + MazeSize.Height) * 2 || (shortestPath != null && path.Count >= shortestPath.Length - 1  || stepCounter > 500000)) return false;

            bool solutionFound = false;
            Field[] surrounding = field.GatherSurroundingFieldsCharactersCanGo();

            // Neighbours are tried nearest-to-target first, so a short route is likely found
            // early, and the length limit against shortestPath then cuts off the longer branches.
            SortByClosenesToField(ref surrounding, target);

            foreach (Field f in surrounding)
            {
                if (f != comingFrom && !path.Contains(f) && !processedFields.Contains(f) && f.IsTraversableByAnyone())
                {
                    path.Add(f);
                    if (ThreadPathThroughField(f, field, target, ref path, ref shortestPath, ref processedFields, ++stepCounter))
                    {
                        solutionFound = true;
                        // Only a path whose last field is the target is stored, and only when it
                        // is shorter than the one already kept. ToArray takes a copy because path
                        // keeps changing as the search goes on.
                        if (path[path.Count - 1] == target)
                            if (shortestPath == null || shortestPath.Length > path.Count) shortestPath = path.ToArray();
                    };
                    // A field is marked as processed after its whole subtree has been searched, so
                    // no later branch of this search can enter it.
                    processedFields.Add(f);
                    path.Remove(f);
                }
            }
            return solutionFound;
        }

        private double DistanceBetweenFields(Field f1, Field f2)
        {
            return Math.Sqrt(Math.Pow(f1.X - f2.X, 2) + Math.Pow(f1.Y - f2.Y, 2));
        }

        private void SortByClosenesToField(ref Field[] fields, Field target)
        {
            Field temp;
            for (int i = 0; i < fields.Length - 1; i++)
                for (int j = i + 1; j < fields.Length; j++)
                    if (DistanceBetweenFields(fields[i], target) > DistanceBetweenFields(fields[j], target))
                    {
                        temp = fields[i];
                        fields[i] = fields[j];
                        fields[j] = temp;
                    }

        }


        #endregion

        #region Pacman.GameEngine.Maze > Methods > Other

        public void StartGhostHunt()
        {
            // GhostHuntTimer must not be null here, although LoadMaze may replace it. Only hunting
            // ghosts become scared; parked ghosts keep their state.
            GhostHuntTimer.Start();
            foreach (Ghost g in Ghosts)
                if (g.GhostState == GhostState.Hunting) g.GhostState = GhostState.Scared;
        }

        public void EndGhostHunt()
        {
            foreach (Ghost g in Ghosts)
                if (g.GhostState == GhostState.Scared) g.GhostState = GhostState.Hunting;
        }

        public void CreateNewPacman()
        {
            Field f = FindMeAFreeTraversableField(null, 0);
            if (f != null) f.AddCharacter(new PacmansBirth(f));
        }

        public void CreateNewGhost()
        {
            Field f = FindMeAFreeGhostParkingField();
            if (f != null)
            {
                string name = Ghost.GhostNames[Game.Random.Next(Ghost.GhostNames.Length)];
                f.AddCharacter(new GhostsBirth(f, name));
                // Each new ghost halves the gate period. With integer division, repeated halving
                // eventually reaches zero.
                GateOpenTimer.Period /= 2;
            }
        }

        public void ReportPacmansDeath()
        {
            if (PacmansDeath != null) PacmansDeath(this, new EventArgs());
        }

        public void ReportGhostsDeath()
        {
            if (GhostsDeath != null) GhostsDeath(this, new EventArgs());
            // The renew timer is started after the event handlers run, whatever they do.
            GhostRenewTimer.Start();
        }

        #endregion

        #region Pacman.GameEngine.Maze > Delegates > Events

        public event EventHandler PacmansDeath;
        public event EventHandler GhostsDeath;

        #endregion

        #endregion
    }

    /// <summary>
    /// Gate states used in <c>Gate</c>. For more info, see <see cref="Pacman.GameEngine.Gate"/>.
    /// </summary>
    public enum GateState { Closed, Opening, Closing, Open }

    /// <summary>
    /// Ghost states used in <c>Ghost</c>. For more info, see <see cref="Pacman.GameEngine.Ghost"/>.
    /// </summary>
    public enum GhostState { Parked, Hunting, Scared }

    /// <summary>
    /// Maze states used in <c>Maze</c>. For more info, see <see cref="Pacman.GameEngine.Maze"/>.
    /// </summary>
    public enum MazeState { Active, Visible, Hidden }
    /// <summary>
    /// Moving directions used by characters.
    /// </summary>
    public enum MovingDirection { Stopped, Up, Right, Down, Left }

    /// <summary>
    /// Traversability of a field, defining who can go through it.
    /// </summary>
    public enum Traversability { None, ParkedGhosts, Pacman, Anyone }
}
