/*
 * Carries the object that RayCastMap's ObjectAdded and ObjectRemoved events refer to; the object
 * is fixed at construction.
 */
using System;

namespace Sytarix.SL.GameCore.RayCaster
{
    public class RayCastObjectEventArgs : EventArgs
    {
        public RayCastObjectEventArgs(RayCastObject gameObject)
        {
            GameObject = gameObject;
        }

        public RayCastObject GameObject
        {
            get;
            private set;
        }
    }
}
