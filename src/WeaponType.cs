/// <summary>
/// Held weapon categories; each Weapon component stores one in its type field.
/// </summary>
public enum WeaponType
{
    None = 0,
    ShortMeleeWeapon = 1,
    LongMeleeWeapon = 2,
    Spear = 3,
    Bow = 4,
    Crossbow = 5,
    HandCannon = 6
}
