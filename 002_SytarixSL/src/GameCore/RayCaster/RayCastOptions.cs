/*
 * Bit flags for optional ray-cast rendering features, combinable with bitwise OR.
 */
using System;
namespace Sytarix.SL.GameCore.RayCaster
{
    [Flags]
    public enum RayCastOptions
    {
        None = 0,
        MultiHeightWalls = 1,
        TexturedCeiling = 2,
        TexturedFloor = 4
    }
}
