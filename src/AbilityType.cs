/// <summary>
/// The ability a mask gives; the value is also the mask pickups' item id for the RadialMenu.
/// </summary>
public enum AbilityType
{
    None = 0,
    Dash = 1,
    DoubleJump = 2,
    WallJump = 3
}
