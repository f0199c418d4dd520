/*
 * Holds one square of the ray-cast map: its ceiling, floor and wall textures, floor height and
 * grid position, plus the objects inside it, which RayCastMap keeps in step as objects move.
 */
using System.Collections.Generic;

namespace Sytarix.SL.GameCore.RayCaster
{
    public class RayCastCell
    {
        private LinkedList<RayCastObject> _objects = new LinkedList<RayCastObject>();

        public Texture CeilingTexture
        {
            get;
            set;
        }

        public Texture FloorTexture
        {
            get;
            set;
        }

        public Texture WallTexture
        {
            get;
            set;
        }

        public int FloorHeight
        {
            get;
            set;
        }

        public int Row
        {
            get;
            set;
        }

        public int Column
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the visible counter
        /// </summary>
        internal int VisibleCounter
        {
            get;
            set;
        }

        /// <summary>
        /// Appends without a duplicate check; RayCastMap calls this when an object is added or
        /// enters the cell.
        /// </summary>
        internal void AddObject(RayCastObject o)
        {
            _objects.AddLast(o);
        }

        internal void RemoveObject(RayCastObject o)
        {
            _objects.Remove(o);
        }

        /// <summary>
        /// Walks the live list lazily, so moving an object into or out of this cell during
        /// enumeration makes the LinkedList enumerator throw.
        /// </summary>
        public IEnumerable<RayCastObject> Objects
        {
            get
            {
                foreach (RayCastObject gameObject in _objects)
                {
                    yield return gameObject;
                }
            }
        }
    }
}
