/// <summary>
/// The monster's behaviour; each state plays its own animation clip.
/// </summary>
public enum MonsterState
{
    Idle,
    Moving,
    Attacking,
    Human,
    Hurt
}
