/*
 * Drives hazards through whole simulated frames and checks what they do to the player and to the
 * FX pools. It covers a death liquid's zones and drowning damage, a kill zone, static turrets'
 * beams, line of fire and shock radius, and bombs, a regenerating breakable wall and an item
 * spawner. ActiveFx is also used by other test classes to count how many effects one event
 * started.
 */
using System.Linq;
using CustomLibrary;
using UnityEngine;
using Xunit;

public class HazardTests {
    /// <summary>
    /// Finds the pool by its path FX/&lt;index name&gt; pool, so it needs a level whose FX manager
    /// has built its pools.
    /// </summary>
    internal static int ActiveFx(FXIndex fx) => GameObject.Find("FX/" + fx + " pool").transform.Cast<Transform>().Count(t => t.gameObject.activeSelf);

    [Fact]
    public void DeathLiquidSplashesDrownsAndSizesItsZones() {
        DeathLiquidController liquid = null;
        var player = Rig.Level(() => {
            liquid = Assets.DeathLiquid(0, 20, 200, 80);
            liquid.flowDirection = -1;
            liquid.flowIntensity = 0.1f;
        });
        player.healPoints = 0;
        var device = player.GetComponent<HexMatterDeviceController>();
        // All three zones take the liquid's 200 x 80 size and a surface at half its height.
        // flowDirection -1 becomes a 180 degree flow angle.
        foreach (var zone in new[] { liquid.playerCollider, liquid.bodiesCollider, liquid.matterCollider }) {
            var effector = zone.GetComponent<BuoyancyEffector2D>();
            Assert.Equal(new Vector2(200, 80), zone.size);
            Assert.Equal(40, effector.surfaceLevel);
            Assert.Equal(180, effector.flowAngle);
            Assert.Equal(0.1f, effector.flowMagnitude);
        }
        Assert.Equal(0.5f, liquid.GetComponentInChildren<AudioSource>().volume, 4);
        Assert.Equal(1, ActiveFx(FXIndex.WaterNormal));
        // The pointer starts at the screen centre, over the liquid.
        Assert.True(device.hexDisabled);
        Input.SetMousePosition(new Vector3(1200, 360));
        Rig.Frames(1);
        // Moving the pointer off the liquid re-enables the device within one frame.
        Assert.False(device.hexDisabled);

        Rig.Seconds(0.25f);
        // Injury lands once by 0.25 s and once more by 0.75 s, and the first hit already disables
        // movement.
        Assert.Equal(100 - liquid.injury, player.lifePoints);
        Assert.Equal(GameStates.MoveDisabled, Helpers.GetUIManager().gameState);
        Rig.Seconds(0.5f);
        Assert.Equal(100 - 2 * liquid.injury, player.lifePoints);
        // held up by its zone, 64 / 1.2 under the surface at y 60
        Assert.InRange(player.transform.position.y, 60 + 32 - 64 / 1.2f - 2, 60 + 32 - 64 / 1.2f + 2);
    }

    [Fact]
    public void FallingIntoKillZoneEmptiesLife() {
        var player = Rig.Level(() => {
            var zone = Assets.Make("KillZone", null, 1200, -200);
            Assets.Box<BoxCollider2D>(zone, 400, 50, true);
            zone.AddComponent<KillZoneController>();
            // A body that is no lifeform falls in too, and is let through.
            var crate = Assets.Make("Crate", null, 1100, 0);
            crate.AddComponent<Rigidbody2D>();
            Assets.Box<BoxCollider2D>(crate, 20, 20);
        });
        // Off the ground's end, over the zone.
        player.transform.position = new Vector3(1200, 32);
        // The player is still whole 0.4 s into the fall and emptied by 0.6 s.
        Rig.Seconds(0.4f);
        Assert.Equal(100, player.lifePoints);
        Rig.Seconds(0.2f);
        Assert.Equal(0, player.lifePoints);
        Assert.Equal(GameStates.MoveDisabled, Helpers.GetUIManager().gameState);
    }

    [Fact]
    public void TurretBeamDestroysTheTurretInTheWayThenHitsThePlayer() {
        StaticTurretController turret = null, shield = null;
        var player = Rig.Level(() => {
            turret = Assets.Turret(400, 150);
            // On the line to the player, not firing, one beam's damage from death.
            shield = Assets.Turret(200, 91);
            shield.rateOfFire = 0;
            Assets.Set(shield, "_lifePoints", turret.damage);
        });
        player.healPoints = 0;
        Rig.Seconds(1.2f);
        // By 1.2 s one beam has destroyed the turret in the way, leaving one SmallBlue and one
        // Spark effect, and the player is untouched.
        Assert.True(shield == null);
        Assert.Equal(1, ActiveFx(FXIndex.SmallBlue));
        Assert.Equal(1, ActiveFx(FXIndex.Spark));
        Assert.Equal(100, player.lifePoints);
        Rig.Seconds(1.4f);
        Assert.Equal(100 - turret.damage, player.lifePoints);
        Assert.Equal(1, ActiveFx(FXIndex.Hit));
    }

    [Fact]
    public void TurretHoldsFireWhenHiddenBlockedOrOutOfAngleAndShocksWhoComesNear() {
        StaticTurretController near = null;
        var player = Rig.Level(() => {
            // The turret at 300 has the wall at x 200 between it and the player, the one at -300
            // points at 270 degrees, and the one at -1000 is the hidden case.
            Assets.Turret(300, 150);
            Assets.Ground(200, 100, 20, 100, "Wall");
            Assets.Turret(-300, 150).toAngle = 270;
            Assets.Turret(-1000, 150);
            // Not firing; the player walks into its shock radius.
            near = Assets.Turret(150, 32);
            near.rateOfFire = 0;
            // Far off: a turret shocked to death by the one beside it dies once.
            Assets.Set(Assets.Turret(-1500, 150), "_lifePoints", 1e6f);
            Assets.Turret(-1480, 150).gameObject.AddComponent<Triggers.LifeformTrigger>();
        });
        player.healPoints = 0;
        Assets.Set(player, "_electroShockDamageTake", 0.1f);
        for (int i = 0; i < 75; i++) {
            Rig.Frames(1);
            // No beam is spawned in 75 frames, and the pair far off adds at most one SmallBlue
            // effect.
            Assert.Null(GameObject.Find("LaserBeam(Clone)"));
            Assert.True(ActiveFx(FXIndex.SmallBlue) <= 1);
        }
        Input.SetAxis("Horizontal", 1);
        for (int i = 0; i < 50 && player.lifePoints == 100; i++) Rig.Frames(1);
        Assert.Equal(96, player.lifePoints);
        Rig.Frames(5);
        // Each further frame in the radius takes 4 more after the 0.1 factor: 96 - 5 × 4 = 76.
        Assert.Equal(76, player.lifePoints, 3);
        Assert.Equal(GameStates.MoveDisabled, Helpers.GetUIManager().gameState);
        Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("NCKnockDown"));
    }

    /// <summary>
    /// Builds a bomb on the lifeform layer with a solid 20 circle and a 30 trigger circle that
    /// feeds its PointEffector2D. Ground is tested against the level geometry layer, and prox false
    /// sets nonProxMode.
    /// </summary>
    static BombController Bomb(float x, float y, bool prox) {
        var bomb = Assets.Make("Bomb", null, x, y, Assets.Lifeform);
        Assets.Sprite(bomb);
        bomb.AddComponent<Rigidbody2D>();
        bomb.AddComponent<AudioSource>();
        Assets.Box<CircleCollider2D>(bomb, 20, 20);
        Assets.Box<CircleCollider2D>(bomb, 30, 30, true).usedByEffector = true;
        bomb.AddComponent<PointEffector2D>();
        var c = bomb.AddComponent<BombController>();
        c.whatIsGround = 1 << Assets.LevelGeometry;
        c.nonProxMode = !prox;
        return c;
    }

    [Fact]
    public void BombsExplodeOnTouchOrImpactAndARockBreaksTheRegeneratingWall() {
        BreakableController wall = null;
        BombController bomb = null, high = null, low = null;
        ItemsSpawnerController spawner = null;
        Rig.Level(() => {
            var w = Assets.Ground(300, 25, 60, 50, "Wall");
            w.AddComponent<AudioSource>();
            wall = w.AddComponent<BreakableController>();
            wall.sprites = Assets.Make("Sprites", w.transform);
            wall.FXCracked = Assets.Make("Cracked", w.transform).AddComponent<ParticleSystem>();
            wall.FXDust = Assets.Make("Dust", w.transform).AddComponent<ParticleSystem>();
            // The proximity bomb sits above the wall, and the two others fall from 250 and 100;
            // only the higher fall sets one off.
            bomb = Bomb(300, 100, true);
            high = Bomb(600, 250, false);
            low = Bomb(700, 100, false);
            spawner = Assets.Spawner("Spawner", 300, 600);
            spawner.reSpawnTime = 0.5f;
        });
        Rig.Seconds(0.3f);
        Assert.True(bomb == null);
        Assert.Equal(1, ActiveFx(FXIndex.Explosion));
        // A zero modifier with DamageType.None reads the wall's life without changing it.
        float life = wall.SetLifePoints(0, DamageType.None);
        // The range allows a hit of 41 to 60 off 200, plus up to 0.3 s of regrowth at 16 per
        // second, which is at most 4.8.
        Assert.InRange(life, 200 - 60, 200 - 41 + 16 * 0.3f);
        Rig.Seconds(0.4f);
        // Over 0.4 s the wall regains 16 × 0.4 = 6.4.
        Assert.Equal(life + 16 * 0.4f, wall.SetLifePoints(0, DamageType.None), 3);
        Assert.True(high == null);
        Assert.True(low.GetComponent<SpriteRenderer>().enabled);
        Rig.Seconds(0.8f);
        // By now the spawner's rock has broken the wall: its collider and sprites are off and the
        // dust is still playing. The rock stays inactive until the 0.5 s respawn.
        Assert.False(wall.GetComponent<Collider2D>().enabled);
        Assert.False(wall.sprites.activeSelf);
        Assert.True(wall.FXDust.IsAlive());
        Assert.False(spawner.currentSpawnedItem.activeSelf);
        Rig.Seconds(0.5f);
        Assert.True(spawner.currentSpawnedItem.activeSelf);
    }
}
