using UnityEngine;

public enum WeaponType {
    /// <summary>
    /// NotSet is 0, the default for an unset field.
    /// </summary>
    NotSet,
    //Used by the player
    SMG,
    SniperRifle,
    Bazooka,
    Shotgun,
    Grenade,
    Drone,
    Turret,
    Revolver
}
