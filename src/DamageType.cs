/// <summary>
/// Damage kinds with fixed values; zero is Normal, not NotSet.
/// </summary>
public enum DamageType {
    Normal = 0,
    Bullet = 1,
    Burning = 2,
    Explosion = 3,
    Stomp = 4,
    NotSet = 5,
}
