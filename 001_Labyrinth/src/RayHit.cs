using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A plain value that Raycast returns: the hit kind, the block coordinates, and the entity id when
/// an entity was hit.
/// </summary>
public struct RayHit
{
    private RayHitType m_hitType;
    private int m_lastU;
    private int m_lastV;
    private int m_lastW;
    private ushort m_pickBrushId;

    /// <summary>
    /// The id defaults to 0 for block hits and misses.
    /// </summary>
    public RayHit(RayHitType type, int last_u, int last_v, int last_w) : this(type, last_u, last_v, last_w, 0)
    {

    }

    public RayHit(RayHitType type, int last_u, int last_v, int last_w, ushort brushid)
    {
        m_hitType = type;
        m_lastU = last_u;
        m_lastV = last_v;
        m_lastW = last_w;
        m_pickBrushId = brushid;
    }

    public RayHitType GetKind()
    {
        return m_hitType;
    }

    public int GetX()
    {
        return m_lastU;
    }

    public int GetY()
    {
        return m_lastV;
    }

    public int GetZ()
    {
        return m_lastW;
    }

    public ushort GetEntityId()
    {
        return m_pickBrushId;
    }
}
