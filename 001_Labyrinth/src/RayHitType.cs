/// <summary>
/// What a Raycast stopped at: nothing within range, a solid block, or an entity.
/// </summary>
public enum RayHitType
{
    None,
    Block,
    Entity
}
