/*
 * Value describing what a raycast reached: the kind of hit, integer x, y and z, and an entity id
 * used for entity hits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public struct RayHit
{
    private RayHitType m_hitType;
    private int m_x;
    private int m_y;
    private int m_z;
    private ushort m_entityId;

    /// <summary>
    /// Hits that have no entity store id 0, as the block and miss results from Raycast do.
    /// </summary>
    public RayHit(RayHitType type, int x, int y, int z) : this(type, x, y, z, 0)
    {

    }

    public RayHit(RayHitType type, int x, int y, int z, ushort entityId)
    {
        m_hitType = type;
        m_x = x;
        m_y = y;
        m_z = z;
        m_entityId = entityId;
    }

    public RayHitType GetKind()
    {
        return m_hitType;
    }

    public int GetX()
    {
        return m_x;
    }

    public int GetY()
    {
        return m_y;
    }

    public int GetZ()
    {
        return m_z;
    }

    public ushort GetEntityId()
    {
        return m_entityId;
    }
}
