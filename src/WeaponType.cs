/// <summary>
/// The player's weapons; the value is the Animator's WeaponID.
/// </summary>
public enum WeaponType
{
    Sword = 0,
    Gun = 1
}
