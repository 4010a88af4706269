using System.Drawing;

namespace Pacman.GameEngine
{
    public class Ghost : Character
    {
        public override MovingDirection MovingDirection
        {
            get { return _MovingDirection; }
            set
            {
                _MovingDirection = value;
                // Scared ghosts keep the scared strip regardless of direction, so a turn must not
                // overwrite it.
                if (_GhostState != GhostState.Scared)
                    Strip = (int) _MovingDirection;
            }
        }

        /// <summary>
        /// Writing this field directly skips the strip update done by the GhostState setter.
        /// </summary>
        public GhostState _GhostState;
        public GhostState GhostState
        {
            get { return _GhostState; }
            set
            {
                _GhostState = value;
                // Strip 5 is the scared look; leaving Scared restores the strip matching the
                // current direction.
                if (_GhostState == GhostState.Scared)
                    Strip = 5;
                else
                    Strip = (int) _MovingDirection;
            }
        }

        private bool parkingOut;

        /// <summary>
        /// A temporary field to keep the moving pattern of the ghosts less predictible
        /// </summary>
        private int stepsToNextPathCreation;

        /// <summary>
        /// The path the ghost follows while hunting
        /// </summary>
        public System.Collections.Generic.List<Field> huntingPath = new System.Collections.Generic.List<Field>();

        private Field _ReservedField;
        public Field ReservedField
        {
            get { return _ReservedField; }
            set
            {
                // Reassigning the same field is a no-op, so the reservation is not cleared and
                // re-set.
                if (_ReservedField != value)
                {
                    // free current reservation if there is any
                    if (_ReservedField != null)
                        _ReservedField.ReservedBy = null;

                    // The old field is released before the new one is taken, so a field is never
                    // left reserved by this ghost after it moves on.
                    _ReservedField = value;

                    // reserve the new field if it is not null
                    if (_ReservedField != null)
                        _ReservedField.ReservedBy = this;
                }
            }
        }


        public Ghost(Field parent, string resName) : base(parent, resName)
        {
            // just in case it has not been set in the resource file for the current ResName
            NumberOfStrips = 6;
            // Set after the base constructor so these values win over whatever the resource gave.
            Speed = 1.3f;
        }

        public Ghost(Field parent, System.Xml.XmlNode node) : this(parent, "")
        {
            // The saved state is read first, then strip count and speed are forced again so a
            // saved file cannot change them.
            ReadBaseFromXml(node);

            // just in case it has not been set in the resource file for the current ResName
            NumberOfStrips = 6;
            Speed = 1.3f;
        }

        public override System.Xml.XmlNode WriteToXml(System.Xml.XmlDocument doc)
        {
            return WriteBaseToXml(doc, "ghost");
        }

        /// <summary>
        /// Moves a ghost to/towards the field specified by the coordinates provided in the argument if possible.
        /// </summary>
        /// <param name="fieldCoords">The field to move to.</param>
        private void TryGoTowardsField(Point fieldCoords)
        {
            if (LocationInMaze == null)
                return;

            // Axes are tried in a fixed order, horizontal before vertical, and only the first open
            // direction is taken, so the move is greedy and can stall against walls.
            if (fieldCoords.X > LocationInMaze.Value.X && Parent.CanIGoThere(this, MovingDirection.Right))
                GoRight();
            else if (fieldCoords.X < LocationInMaze.Value.X && Parent.CanIGoThere(this, MovingDirection.Left))
                GoLeft();
            else if (fieldCoords.Y > LocationInMaze.Value.Y && Parent.CanIGoThere(this, MovingDirection.Down))
                GoDown();
            else if (fieldCoords.Y < LocationInMaze.Value.Y && Parent.CanIGoThere(this, MovingDirection.Up))
                GoUp();

            // Without this the ghost keeps sliding along an axis it has already matched with the
            // target.
            StopDancingAroundTargetField(fieldCoords);
        }

        /// <summary>
        /// Moves a ghost away from the field specified by the coordinates provided in the argument if possible.
        /// </summary>
        /// <param name="fieldCoords">The field to move away from.</param>
        private void TryGoAwayFromField(Point fieldCoords)
        {
            if (LocationInMaze == null)
                return;

            // Mirror of TryGoTowardsField: each comparison is inverted so the chosen direction
            // increases the distance.
            if (fieldCoords.X < LocationInMaze.Value.X && Parent.CanIGoThere(this, MovingDirection.Right))
                GoRight();
            else if (fieldCoords.X > LocationInMaze.Value.X && Parent.CanIGoThere(this, MovingDirection.Left))
                GoLeft();
            else if (fieldCoords.Y < LocationInMaze.Value.Y && Parent.CanIGoThere(this, MovingDirection.Down))
                GoDown();
            else if (fieldCoords.Y > LocationInMaze.Value.Y && Parent.CanIGoThere(this, MovingDirection.Up))
                GoUp();
        }

        /// <summary>
        /// When a ghost is in the same line as another character (be it x or y axis), it goes back and forth while searching for a tunnel,
        /// used to stop this behavior if necessary
        /// </summary>
        /// <param name="fieldCoords">The target field.</param>
        private void StopDancingAroundTargetField(Point fieldCoords)
        {
            if (LocationInMaze == null)
                return;
            // Stop only when the ghost is moving along the axis already aligned with the target;
            // movement on the other axis is kept.
            if (fieldCoords.X == LocationInMaze.Value.X &&
                (MovingDirection == MovingDirection.Left || MovingDirection == MovingDirection.Right))
                Stop();
            if (fieldCoords.Y == LocationInMaze.Value.Y &&
                (MovingDirection == MovingDirection.Up || MovingDirection == MovingDirection.Down))
                Stop();
        }

        public override void Update()
        {
            base.Update();

            // hit-test ghost and pacman
            try
            {
                // A scared ghost dies on contact; otherwise Pacman dies.
                if (Parent.Parent.Pacman != null && HitTestWith(Parent.Parent.Pacman))
                {
                    if (GhostState == GhostState.Scared)
                    {
                        // The dead ghost leaves the maze: it gives up its field reservation and
                        // has nothing more to reserve.
                        ReservedField = null;
                        Kill();
                        return;
                    }
                    else
                        Parent.Parent.Pacman.Kill();
                }

                //
                // reservation of fields
                //

                if (MovingDirection != MovingDirection.Stopped)  // if the ghost is moving, it should reserve the next field
                {
                    // The neighbour is reserved only when the move is allowed; when it is blocked
                    // the previous reservation stays.
                    if (Parent.CanIGoThere(this, MovingDirection))
                        ReservedField = Parent.GetNeighbour(MovingDirection);
                }
                else
                    ReservedField = null;
            }
            catch (System.Exception)
            {
            }
        }

        public override void OnHittingCenterOfTheField()
        {
            // Reaching the centre of a field releases that field's reservation, whoever holds it.
            Parent.ReservedBy = null;

            // the ghost in Hunting state tries to track Pacman
            if (GhostState == GhostState.Hunting)
            {
                Point? pacmansFieldCoordinates = Parent.Parent.WhereIsPacman();

                // if Pacman is in the Maze (not respawning)
                if (pacmansFieldCoordinates != null)
                {
                    if (LocationInMaze != null)
                    {
                        // create a path from ghosts's current position to a Pacman's
                        if (stepsToNextPathCreation <= 0)
                        {
                            // in most cases the ghost will try to track pacman, but sometimes it will decide to get away from him for a little while
                            if (Game.Random.Next(3) > 0)
                            {
                                Field fieldWithPacmanOnIt = Parent.Parent[pacmansFieldCoordinates.Value.X, pacmansFieldCoordinates.Value.Y];
                                huntingPath = Parent.Parent.CreatePathBetweenFields(Parent, fieldWithPacmanOnIt);
                            }
                            else
                            {
                                // find a path that will take the ghost away from pacman a bit
                                var freeTraversableField = Parent.Parent.FindMeAFreeTraversableField(Parent, 10);
                                // Wanders towards a free traversable field found from the current
                                // field, with 10 passed as the search argument.
                                huntingPath = Parent.Parent.CreatePathBetweenFields(Parent, freeTraversableField);
                            }

                            // randomize the next step moment within [10, 14]
                            stepsToNextPathCreation = Game.Random.Next(5) + 10;
                        }
                        else
                        {
                            stepsToNextPathCreation--;
                        }

                        // skip the current field if the path starts with it
                        if (huntingPath != null && huntingPath.Count > 0 && huntingPath[0] == Parent)
                        {
                            huntingPath.RemoveAt(0);
                        }
                        // go towards the field on the hunt path
                        if (huntingPath != null && huntingPath.Count > 0)
                        {
                            // Only the first path step is steered towards; the rest of the path is
                            // consumed on later centre hits.
                            TryGoTowardsField(huntingPath[0].Location);
                        }
                    }
                }
            }
            // the ghost flees from pacman if the power food is active
            else if (GhostState == GhostState.Scared)
            {
                Point? pacmansFieldCoordinates = Parent.Parent.WhereIsPacman();
                if (pacmansFieldCoordinates != null)
                {
                    if (LocationInMaze != null)
                    {
                        TryGoAwayFromField(pacmansFieldCoordinates.Value);
                    }
                }
            }
            // the parked ghost heads for the gate, passes it and starts hunting
            else if (GhostState == GhostState.Parked)
            {
                // This needs two centre hits: one sets the flag on the gate, the next, past it,
                // closes the gate and starts hunting.
                if (parkingOut)
                {
                    // on the next center hit after the gate, close the gate and start hunting
                    Parent.Parent.Gate.Close();
                    parkingOut = false;
                    GhostState = GhostState.Hunting;

                }
                else if (Parent.Tile is Gate)
                {
                    // on reaching the gate, raise the parkingOut flag
                    parkingOut = true;
                }
                else
                {
                    // route to the gate if not there
                    Point? gatePosition = Parent.Parent.WhereIsGate();
                    if (gatePosition != null)
                        TryGoTowardsField(gatePosition.Value);
                }
            }

            // The base call runs after the state logic so that it sees the direction chosen here.
            base.OnHittingCenterOfTheField();
        }


        public static string[] GhostNames = new string[] { "blue_ghost", "cyan_ghost", "green_ghost", "purple_ghost", "red_ghost" };


        public override void Kill()
        {
            // The maze is told before the base kill runs.
            Parent.Parent.ReportGhostsDeath();
            base.Kill();
        }
    }
}
