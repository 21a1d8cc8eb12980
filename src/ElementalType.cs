/// <summary>
/// Elemental kinds, Fire or Ice; None is zero and the default.
/// </summary>
public enum ElementalType {
    None,
    Fire,
    Ice
}
