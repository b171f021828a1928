/// <summary>
/// How many points of life a shot takes from a summoned guard: melee 1 ends a plant or a wolf,
/// ranged 2 ends a bear.
/// </summary>
public static class defenseLevel
{
    public const int melee = 1;
    public const int ranged = 2;
}
