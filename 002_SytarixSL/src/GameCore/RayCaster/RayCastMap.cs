/*
 * Stores a grid of RayCastCell squares, each 64 units wide, with named textures and the objects in
 * the world, and keeps each object filed in the cell its position falls into. Positions map to
 * cells by shifting the integer coordinates right by six, so x 130 lands in column 2. RemoveObject
 * only queues a removal, and PrepareForUpdate carries it out and starts a new visibility pass,
 * which SetCellVisible and IsCellVisible compare against. MoveObject tests each axis against
 * neighbouring floor heights.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Sytarix.SL.GameCore.RayCaster
{
    public class RayCastMap
    {
        private RayCastCell[,] _map;
        private Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private LinkedList<RayCastObject> _objects = new LinkedList<RayCastObject>();
        /// <summary>
        /// Objects waiting for PrepareForUpdate or RemoveAllObjects; until then they remain in
        /// _objects and in their cells.
        /// </summary>
        private LinkedList<RayCastObject> _removedObjects = new LinkedList<RayCastObject>();

        /// <summary>
        /// Advanced once per PrepareForUpdate; a cell counts as visible only when its stamp equals
        /// this value, so advancing it hides every cell without touching any of them.
        /// </summary>
        private int _visibleCounter;
        private RayCastObject _player;

        public RayCastMap(int rows, int columns)
        {
            Rows = rows;
            Columns = columns;
            _map = new RayCastCell[Rows, Columns];

            // For a 10 by 10 map this gives 640 by 640 units, so MaxViewDistance becomes
            // (int)905.09 + 1 = 906.
            int height = Rows * 64;
            int width = Columns * 64;

            // Set the distance to the corners +1
            MaxViewDistance = (int)Math.Sqrt(width * width + height * height) + 1;

            for (int row = 0; row < Rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    _map[row, column] = new RayCastCell() { FloorHeight = 0, Row = row, Column = column };
                }
            }

            // Make a new player
            Player = new RayCastObject() { CharacterHeight = 32, Map = this };
        }

        public event EventHandler<RayCastObjectEventArgs> ObjectAdded;
        public event EventHandler<RayCastObjectEventArgs> ObjectRemoved;

        protected virtual void OnObjectAdded(RayCastObjectEventArgs e)
        {
            if (ObjectAdded != null)
                ObjectAdded(this, e);
        }

        protected virtual void OnObjectRemoved(RayCastObjectEventArgs e)
        {
            if (ObjectRemoved != null)
                ObjectRemoved(this, e);
        }

        /// <summary>
        /// Each live object goes through RemoveObjectInternal and raises ObjectRemoved, and the
        /// queue is then dropped so that no object is removed a second time.
        /// </summary>
        public void RemoveAllObjects()
        {
            while (_objects.Count > 0)
            {
                RemoveObjectInternal(_objects.First.Value);
            }

            _removedObjects.Clear();
        }

        /// <summary>
        /// The position must lie inside the map, otherwise GetCell throws
        /// ArgumentOutOfRangeException after the object has already been appended and given this
        /// map.
        /// </summary>
        public void AddObject(RayCastObject gameObject)
        {
            _objects.AddLast(gameObject);
            gameObject.Map = this;

            // Assign the object to a cell in the map.
            gameObject.Cell = GetCell((int)gameObject.Position.Y >> 6, (int)gameObject.Position.X >> 6);
            gameObject.Cell.AddObject(gameObject);

            gameObject.PositionChanged += new EventHandler(gameObject_PositionChanged);
            OnObjectAdded(new RayCastObjectEventArgs(gameObject));
        }

        /// <summary>
        /// Refiles the sender when its new position falls in another cell; a position outside the
        /// map makes GetCell throw here.
        /// </summary>
        void gameObject_PositionChanged(object sender, EventArgs e)
        {
            RayCastObject gameObject = sender as RayCastObject;

            // Does this belong to a new cell?
            RayCastCell cellForObject = GetCell((int)gameObject.Position.Y >> 6, (int)gameObject.Position.X >> 6);
            if (gameObject.Cell != cellForObject)
            {
                // Clean up the old one
                if (gameObject.Cell != null)
                    gameObject.Cell.RemoveObject(gameObject);

                // Assign the new one
                cellForObject.AddObject(gameObject);
                gameObject.Cell = cellForObject;
            }
        }

        /// <summary>
        /// Only queues the object: it keeps its cell, stays in Objects and keeps its
        /// PositionChanged handler until PrepareForUpdate runs. Queuing it twice raises
        /// ObjectRemoved twice.
        /// </summary>
        public void RemoveObject(RayCastObject gameObject)
        {
            _removedObjects.AddLast(gameObject);
        }

        private void RemoveObjectInternal(RayCastObject gameObject)
        {
            _objects.Remove(gameObject);
            if (gameObject.Cell != null)
                gameObject.Cell.RemoveObject(gameObject);

            gameObject.Map = null;
            gameObject.PositionChanged -= new EventHandler(gameObject_PositionChanged);

            OnObjectRemoved(new RayCastObjectEventArgs(gameObject));
        }

        public RayCastObject Player
        {
            get
            {
                return _player;
            }
            set
            {
                // A different player queues the old one for removal and adds the new one at once,
                // so both appear in Objects until the next PrepareForUpdate.
                if (_player != value)
                {
                    if (_player != null)
                        RemoveObject(_player);

                    _player = value;
                    _player.Map = this;
                    AddObject(_player);
                }
            }
        }

        public LinkedList<RayCastObject> Objects
        {
            get
            {
                return _objects;
            }
        }

        /// <summary>
        /// Advancing the counter first makes every cell stamped in the previous pass read as not
        /// visible.
        /// </summary>
        internal void PrepareForUpdate()
        {
            _visibleCounter++;

            if (_removedObjects.Count > 0)
            {
                foreach (RayCastObject gameObject in _removedObjects)
                {
                    RemoveObjectInternal(gameObject);
                }

                _removedObjects.Clear();
            }
        }

        internal void SetCellVisible(int row, int column)
        {
            GetCell(row, column).VisibleCounter = _visibleCounter;
        }

        internal bool IsCellVisible(RayCastCell cell)
        {
            return cell.VisibleCounter == _visibleCounter;
        }

        internal bool IsCellVisible(int row, int column)
        {
            return IsCellVisible(GetCell(row, column));
        }

        public int Rows { get; set; }
        public int Columns { get; set; }

        public int MaxViewDistance
        {
            get;
            private set;
        }

        public Texture BackgroundTexture
        {
            get;
            set;
        }

        /// <summary>
        /// A null or empty name clears the ceiling, while the floor and wall setters require a name
        /// present in Textures and throw ArgumentException otherwise.
        /// </summary>
        public void SetCellCeiling(int row, int column, string textureName)
        {
            Texture texture = null;

            if (!string.IsNullOrEmpty(textureName))
            {
                texture = GetTexture(textureName);
            }

            GetCell(row, column).CeilingTexture = texture;
        }

        public void SetCellFloor(int row, int column, string textureName)
        {
            Texture texture = GetTexture(textureName);

            GetCell(row, column).FloorTexture = texture;
        }

        public void SetCellWall(int row, int column, string textureName)
        {
            Texture texture = GetTexture(textureName);

            GetCell(row, column).WallTexture = texture;
        }

        public void SetFloorHeight(int row, int column, int height)
        {
            GetCell(row, column).FloorHeight = height;
        }

        public RayCastCell GetCell(int row, int column)
        {
            if (row < 0 || row >= Rows)
                throw new ArgumentOutOfRangeException("row");

            if (column < 0 || column >= Columns)
                throw new ArgumentOutOfRangeException("column");

            return _map[row, column];
        }

        public bool IsCellInMap(int row, int column)
        {
            return (row >= 0 && row < Rows && column >= 0 && column < Columns);
        }

        public Dictionary<string, Texture> Textures
        {
            get
            {
                return _textures;
            }
        }

        private Texture GetTexture(string textureName)
        {
            Texture texture;

            if (!Textures.TryGetValue(textureName, out texture))
            {
                throw new ArgumentException("Texture does not exist in texture list", "textureName");
            }

            return texture;
        }

        /// <summary>
        /// Moves o by distance along its Angle in radians. The x and y steps are checked
        /// separately, so a blocked axis is dropped while the other still moves, which lets the
        /// object slide along walls.
        /// </summary>
        public void MoveObject(RayCastObject o, double distance)
        {
            int ox = (int)o.Position.X;
            int oy = (int)o.Position.Y;
            // Clearing the low six bits gives the current cell's left edge; for example, ox 100
            // gives left 64 and right 128.
            int left = ox & 0xFFC0;
            int top = oy & 0xFFC0;
            int right = left + 64;
            int bottom = top + 64;

            double nextx = o.Position.X + (distance * Math.Cos(o.Angle));
            double nexty = o.Position.Y + (distance * Math.Sin(o.Angle));

            int col = (int)o.Position.X >> 6;
            int row = (int)o.Position.Y >> 6;

            // A neighbouring cell is passable when its floor is no higher than the current floor
            // plus the object's Height.
            int floorCheck = GetCell(row, col).FloorHeight + (int)o.Height;

            double wallCheckX, wallCheckY;
            bool horzEmpty, vertEmpty;

            if (nextx < ox)
            {
                // Distance from the proposed x to the cell edge being approached: moving left from
                // 100 to 75 gives 75 - 64 = 11.
                wallCheckX = nextx - left;
                // A neighbour outside the map blocks like a wall.
                horzEmpty = IsCellInMap(row, col - 1) && (GetCell(row, col - 1).FloorHeight <= floorCheck);
            }
            else
            {
                wallCheckX = nextx - right;
                horzEmpty = IsCellInMap(row, col + 1) && (GetCell(row, col + 1).FloorHeight <= floorCheck);
            }


            if (nexty < oy)
            {
                wallCheckY = nexty - top;
                vertEmpty = IsCellInMap(row - 1, col) && (GetCell(row - 1, col).FloorHeight <= floorCheck);
            }
            else
            {
                wallCheckY = nexty - bottom;
                vertEmpty = IsCellInMap(row + 1, col) && (GetCell(row + 1, col).FloorHeight <= floorCheck);
            }

            double actualNextX = o.Position.X;
            double actualNextY = o.Position.Y;

            // An axis moves if the proposed point stays more than 15 units from the edge or the
            // neighbour is passable; with 11 units and a blocked left neighbour, x stays put.
            if (Math.Abs(wallCheckX) > 15.0d || horzEmpty)
                actualNextX = nextx;

            if (Math.Abs(wallCheckY) > 15.0d || vertEmpty)
                actualNextY = nexty;

            // The combined destination cell must pass the same floor test, so a diagonal step into
            // a blocked corner cell leaves the object where it was.
            if (GetCell((int)actualNextY >> 6, (int)actualNextX >> 6).FloorHeight <= floorCheck)
                o.Position = new Point(actualNextX, actualNextY);
        }
    }
}
