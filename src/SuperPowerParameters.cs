using UnityEngine;

/// <summary>
/// The values of a super power item. Package rolls them when the item is created; ItemUI and
/// ItemIcon show them. Each power reads only the values that concern it.
/// </summary>
public class SuperPowerParameters : MonoBehaviour
{
    public PlatformerCharacter2D.Powers power;
    public int requiredCharges = 20;
    public float duration = 5f;

    [Header("BulletTime")]
    public float timeModifier = 0.6f;

    [Header("OverCharge")]
    public float rageWeaponSpeedModifier = 1.2f;
    public int rageCriticalModifier = 40;

    [Header("IceBlast")]
    public float radius = 15f;

    [Header("AutoTurret")]
    public int turretDamage = 5;

    [Header("AutoDrone")]
    public int droneDamage = 5;
}
