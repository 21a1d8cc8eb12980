/// <summary>
/// Lists every source that can deal damage: the player, traps, regular enemies and bosses, grouped
/// by level and world, plus a passive barrier. Values are implicit and count up from zero in
/// declaration order, so inserting a member anywhere shifts the number of every member after it.
/// NumElements is the last member, so its value equals the number of members above it. It keeps
/// that meaning only while new members are placed above it.
/// </summary>
public enum DamageSource {
    NotSet,
    Player,
    FireTrap, //Leave this. burning
    Saw,
    Spikes,

    //HauntedLevel
    Skeleton01,
    Skeleton03,
    SkeletonElite,
    Spider,
    Sundew01, //IgnisFatuus - Fog - Container only
    Sundew02, //FenHag - Fog - Container only
    Sundew03, //Gremylings
    Sundew04, //ShadowWisp
    Sundew05,
    SundewGreen,
    Wasp01, //Hornets
    Wasp04, //Dragonflies
    WaspElite, // Use this but distribute if needed

    BossSpider01,
    BossSpider02,
    BossSpider03,
    BossSundew01,
    BossSundew02,
    BossShamanBlue,
    BossShamanGreen,
    BossShamanRed,

    W01BossMain01,
    W01BossMain02,
    W01BossMain03,

    SkeletonElite02,
    SkeletonFlyingMelee,
    SkeletonFlyingShooter,

    //World02
    W02FireTrap, //Leave this. burning
    W02AcidTrap,
    
    W02ExplosiveBarrel,
    W02Soldier01,
    W02SoldierGrenadier,
    W02GrenadeBox,
    W02ExplosiveBarrelAcid,
    W02SoldierJetpacker01,
    W02Officer01,
    W02AcidPool,
    W02Spikes,
    W02Tesla,
    W02AcidSolider,
    W02HeavyGunner,
    W02RocketSoldier,

    W02WallTurret,
    W02WallTurretLeft,
    W02WallTurretRight,
    W02AcidWallTurret,
    W02AcidWallTurretLeft,
    W02AcidWallTurretRight,
    W02RocketWallTurret,
    W02RocketWallTurretLeft,
    W02RocketWallTurretRight,

    W02WallTurretMoving,
    W02AcidWallTurretMoving,
    W02RocketWallTurretMoving,

    W02Sniper,

    W02Tank,

    W02LandMine,
    W02LandAcidMine,
    W02LandFireMine,

    W02SpiderBot,

    //Misc
    PassiveBarrier,

    W02SoldierJetpacker02,
    W02BossHeli01,

    NumElements,
}
