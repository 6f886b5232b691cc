/*
 * Names each particle effect by its use: spawn, ship and projectile trails, explosions and a ray
 * contact burn.
 */
namespace Astralia.Particles
{
    /// <summary>
    /// List of particle effects supported by the <see cref="ParticleEffectManager"/>.
    /// </summary>
    public enum ParticleEffectType
    {
        /// <summary>
        /// Members take integer values from 0 in declaration order, so inserting one shifts all
        /// later values.
        /// </summary>
        MediumSpawn,
        PlayerShipTrail,
        PlayerShipExplosion,
        RocketTrail,
        RocketExplosion,
        SmallExplosion,
        LargeExplosion,
        PlayerFighterTrail,
        MonsterFighterTrail,
        MonsterBomberTrail,
        HumanFighterTrail,
        MineTrail,
        MineExplosion,
        RayContactBurn,
        MonsterHunterTrail,
        BulletTrail,
        CapitalShipTrail,
    }
}
