/*
 * Places, chains, removes and ages hex matter units through Aim, which aims and clicks at world
 * points. It checks the device's unit count, the overload limit, powerup switching with its HUD
 * slots, each powerup's effect on units, HUD feedback, and zones that remove units or set the
 * limit. R holds Aim.Row, and the y values below are whole or half multiples of it. Units come
 * from a shared pool under Matter units and are handed out again after they decay.
 */
using System;
using System.IO;
using System.Linq;
using CustomLibrary;
using Triggers;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using Xunit;

public class MatterTests {
    const float R = Aim.Row;

    [Fact]
    public void PlaceChainRemoveDecayAndFloat() {
        var p = Aim.Level(() => {
            Assets.Ground(-150, 100, 20, 200, "Wall");
            var lake = Assets.Make("Lake", null, 216, 60, Assets.LevelGeometry, "DeathLiquid");
            Assets.Box<BoxCollider2D>(lake, 60, 40, true).usedByEffector = true;
            var water = lake.AddComponent<BuoyancyEffector2D>();
            water.surfaceLevel = 20;
            water.density = 3;
            water.flowMagnitude = 50;
        });
        var device = p.GetComponent<HexMatterDeviceController>();
        var a = Aim.Place(76, 2 * R + 4);
        // The point (76, 2R + 4) snaps to the hex centre (72, 2R).
        Assert.Equal(72, a.transform.position.x, 0.01);
        Assert.Equal(2 * R, a.transform.position.y, 0.01);
        Assert.Equal(1, device.matterCount);
        Assert.Equal(RigidbodyType2D.Static, a.GetComponent<Rigidbody2D>().bodyType);
        // Neither the taken cell nor the cell behind the wall adds a unit; the one behind the wall
        // returns null.
        Aim.Place(74, 2 * R); // taken
        Assert.Null(Aim.Place(-220, 2 * R)); // behind the wall
        Assert.Equal(1, device.matterCount);

        // At x 108 and 2.5R the unit lands on a's neighbouring hex and is linked both ways.
        var b = Aim.Place(108, 2.5f * R); // next hex: chained
        var c = Aim.Place(288, 4 * R); // far: not chained
        Assert.Equal(a.transform, b.lastMUnit);
        Assert.Equal(b.transform, a.nextMUnit);
        Assert.Null(c.lastMUnit);
        // c is not linked back, yet b's next still points to it.
        Assert.Equal(c.transform, b.nextMUnit);
        Assert.Equal(3, device.matterCount);

        // right button: the unit under the pointer decays and leaves the chain
        Aim.Click(1, 110, 2.5f * R);
        Rig.Seconds(0.6f);
        Assert.False(b.gameObject.activeSelf);
        Assert.Null(a.nextMUnit);
        Assert.Equal(2, device.matterCount);

        // the decay animation's event sends a unit back to the pool
        a.GetComponent<Animator>().SetTrigger("decay");
        Rig.Seconds(0.5f);
        Assert.False(a.gameObject.activeSelf);
        Assert.Equal(1, device.matterCount);

        // a unit ages until its lifespan ends
        float age = c.age;
        Rig.Seconds(1);
        // Age grows with time, about 1 per second within 0.3.
        Assert.Equal(age + 1, c.age, 0.3);
        Rig.Seconds(c.lifespan - c.age + 0.5f);
        Assert.False(c.gameObject.activeSelf);
        Assert.Equal(0, device.matterCount);

        // pooled units come back; next to a liquid a unit floats and lives 5 s more
        var d = Aim.Place(216, 2 * R);
        Assert.Same(a, d);
        Assert.True(d.floating);
        Assert.Equal(RigidbodyType2D.Dynamic, d.GetComponent<Rigidbody2D>().bodyType);
        // The range takes 12.6 ± 2 plus the 5 extra seconds, with one more second allowed below.
        Assert.InRange(d.lifespan, 12.6f - 2 + 5 - 1, 12.6f + 2 + 5);
        Rig.Seconds(1);
        // a third of its 48 under the surface at y 80
        Assert.InRange(d.transform.position.y, 80 + 24 - 16 - 2, 80 + 24 - 16 + 2);
        // The lake's flow of magnitude 50 has pushed it to the right of where it was placed.
        Assert.True(d.transform.position.x > 216 + 2);
        // The pool holds one child more than maxMatterUnits.
        Assert.Equal(device.maxMatterUnits + 1, GameObject.Find("Matter units").transform.childCount);
    }

    [Fact]
    public void OverloadKillsThePlayer() {
        var p = Aim.Level();
        var device = p.GetComponent<HexMatterDeviceController>();
        // With a limit of 1, the second placement overloads the device.
        device.maxMatterUnits = 1;
        Aim.Place(72, 2 * R);
        Assert.Equal(100, p.lifePoints);
        Aim.Place(144, 2 * R);
        Assert.Equal(0, p.lifePoints);
        var ui = Helpers.GetUIManager();
        Assert.Equal(GameStates.MoveDisabled, ui.gameState);
        Assert.False(p.torsoController.aimLine.activeSelf);
        var fx = GameObject.Find("Explosion_0");
        Assert.Equal(p.transform.position.x, fx.transform.position.x, 0.01);
        // The overload explosion is placed at the player, 0.25 above its centre.
        Assert.Equal(p.transform.position.y + 0.25f, fx.transform.position.y, 0.01);
    }

    [Fact]
    public void PowerupSwitchAndSlots() {
        var powerups = Assets.Powerups();
        var p = Aim.Level(() => {
            var pick = Assets.Make("Pickup", null, 80, 32);
            Assets.Box<BoxCollider2D>(pick, 20, 20, true);
            // Walking onto the pickup implements powerups[1], which the logged event names
            // ExplosionPowerup.
            pick.AddComponent<PickUpTrigger>().callableActions.AddListener(powerups[1].ImplementPowerup);
        });
        var device = p.GetComponent<HexMatterDeviceController>();
        var slots = GameObject.Find("UISystem/HUD/PUSlotContainer").GetComponentsInChildren<UIPowerupSlot>(true);
        Func<string> shown = () => string.Concat(slots.Select(s => s.gameObject.activeSelf ? 1 : 0));
        Assert.Equal("1000", shown());
        Aim.Key(KeyCode.Alpha2); // not enabled
        Assert.Same(powerups[0], Helpers.GetCurrentPowerup());

        var log = new StringWriter();
        var stdout = Console.Out;
        // Console output is captured while walking so the achieved_powerup line can be checked,
        // and it is restored before asserting.
        Console.SetOut(log);
        Input.SetAxis("Horizontal", 1);
        Rig.Seconds(0.4f);
        Input.SetAxis("Horizontal", 0);
        Console.SetOut(stdout);
        Assert.Contains("achieved_powerup powerup=ExplosionPowerup", log.ToString());
        Assert.Equal("1100", shown());
        Assert.True(slots[0].selectedItem.activeSelf);

        Aim.Key(KeyCode.Alpha2);
        Assert.Same(powerups[1], Helpers.GetCurrentPowerup());
        // Selecting the ExplosionPowerup sets the device limit to 20.
        Assert.Equal(20, device.maxMatterUnits);
        Assert.False(slots[0].selectedItem.activeSelf);
        Assert.True(slots[1].selectedItem.activeSelf);

        // a powerup that cannot hold the units already out is refused
        powerups[3].ImplementPowerup();
        Assert.Equal("1101", shown());
        Rig.Seconds(2);
        // Ten units stand in two rows of five, x 216 to 504, when Alpha4 is pressed.
        for (int i = 0; i < 10; i++) Aim.Place(216 + 72 * (i % 5), (2 + 2 * (i / 5)) * R);
        Assert.Equal(10, device.matterCount);
        Aim.Key(KeyCode.Alpha4);
        Assert.Same(powerups[1], Helpers.GetCurrentPowerup());
        Aim.Key(KeyCode.Alpha1);
        Assert.Same(powerups[0], Helpers.GetCurrentPowerup());
        // Back on NoPowerup, the limit returns to 30.
        Assert.Equal(30, device.maxMatterUnits);
    }

    [Fact]
    public void PowerupEffects() {
        var powerups = Assets.Powerups();
        var p = Aim.Level();
        // Every powerup is implemented so that each number key can select one.
        foreach (var pu in powerups) pu.ImplementPowerup();

        // NoPowerup: green turning red over the unit's life
        var a = Aim.Place(-144, 2 * R);
        Rig.Seconds(8);
        float t = a.age / a.lifespan;
        var colour = a.GetComponent<SpriteRenderer>().color;
        // With t = age / lifespan, red climbs and green falls at twice t, each capped at 1, and
        // alpha drops 0.1 over the life. At t = 0.25 this gives 0.5, 1 and 0.975.
        Assert.Equal(Math.Min(1, 2 * t), colour.r, 0.001);
        Assert.Equal(Math.Min(1, 2 - 2 * t), colour.g, 0.001);
        Assert.Equal(1 - 0.1f * t, colour.a, 0.001);

        // InvulnerablePowerup: tinted toward magenta
        Aim.Key(KeyCode.Alpha4);
        var b = Aim.Place(-216, 2 * R);
        Rig.Seconds(2);
        colour = b.GetComponent<SpriteRenderer>().color;
        Assert.Equal(1, colour.r, 0.001);
        // Red stays full while green sits below blue, and blue below 1.
        Assert.True(colour.g < colour.b && colour.b < 1, colour.ToString());

        // BouncePowerup: a projectile coming close turns around
        Aim.Key(KeyCode.Alpha3);
        var c = Aim.Place(288, 4 * R);
        // The ball sits 50 to the right of c and ends up pushed past x 400.
        var ball = Assets.Make("Ball", null, 338, 4 * R, Assets.Lifeform);
        ball.AddComponent<Rigidbody2D>().gravityScale = 0;
        Assets.Box<CircleCollider2D>(ball, 30, 30);
        var beam = Assets.Make("Beam", null, 88, 4 * R, tag: "Projectile");
        Assets.Box<BoxCollider2D>(beam, 50, 6, true);
        beam.AddComponent<LaserBeamController>().whatToHit = 1 << Assets.LevelGeometry;
        // On every frame the beam points fully left or fully right, so the turn happens in a
        // single step.
        for (int i = 0; i < 50; i++, Rig.Frames(1)) Assert.True(Math.Abs(beam.transform.right.x) > 0.99f); // in one go
        Assert.True(beam.transform.right.x < 0 && beam.transform.position.x < 88);
        Assert.True(ball.transform.position.x > 400);

        // ExplosionPowerup: on decay, lifeforms around lose life by distance and are pushed away
        Aim.Key(KeyCode.Alpha2);
        var d = Aim.Place(72, 2 * R);
        // Damage falls off linearly to zero at 180 units: at 90 units it is 90 × 100 / 180 - 100 =
        // -50.
        float damage = Vector2.Distance(p.transform.position, d.transform.position) * 100 / 180 - 100;
        Aim.Click(1, 72, 2 * R);
        Rig.Seconds(0.1f);
        Assert.Equal(100 + damage, p.lifePoints, 0.01);
        Assert.Equal(GameStates.MoveDisabled, Helpers.GetUIManager().gameState);
        // The unit is to the player's right, so the push is to the left.
        Assert.True(p.GetComponent<Rigidbody2D>().velocity.x < 0);

        // killed shortly before its lifespan ends, a unit explodes once
        Rig.Seconds(2);
        var e = Aim.Place(72, 2 * R);
        Rig.Seconds(e.lifespan - 0.3f);
        e.KillLifeform();
        Rig.Seconds(0.3f);
        // Only one Explosion copy is active, so being killed and reaching the end of its lifespan
        // do not blow the unit up twice.
        Assert.Equal(1, HazardTests.ActiveFx(FXIndex.Explosion));
    }

    [Fact]
    public void Hud() {
        var powerups = Assets.Powerups();
        var p = Aim.Level();
        var ui = Helpers.GetUIManager();
        var device = p.GetComponent<HexMatterDeviceController>();
        float fade = ui.HUD_blackener.color.a;
        Rig.Frames(10);
        // The blackener fades 0.2 per second, so ten 0.02 s frames take 0.04 off.
        Assert.Equal(fade - 10 * 0.2f * 0.02f, ui.HUD_blackener.color.a, 0.0001);

        powerups[1].ImplementPowerup();
        Aim.Key(KeyCode.Alpha2);
        var unit = Aim.Place(72, 2 * R);
        // Placing a unit under powerups[1] swaps the HUD, flare and unit sprites for the first
        // frames in its sprite map.
        Assert.Same(powerups[1].spritesMap["MatterHUD"][0], ui.HUD_matter.sprite);
        Assert.Same(powerups[1].spritesMap["DeviceFlare"][0], device.flareAnim.GetComponent<SpriteRenderer>().sprite);
        Assert.Same(powerups[1].spritesMap["MatterUnitAnim"][0], unit.GetComponent<SpriteRenderer>().sprite);

        device.maxMatterUnits = 4;
        Aim.Place(144, 2 * R);
        var counter = GameObject.Find("UISystem/HUD/MatterCounter").GetComponent<UnityEngine.UI.Image>();
        // With two of four units out, green and blue drop to 1 - 2/4 = 0.5.
        Assert.Equal(1 - 2 / 4f, counter.color.g, 0.001);
        Assert.Equal(1 - 2 / 4f, counter.color.b, 0.001);
        Rig.Seconds(1);
        // The overload overlay's alpha is at most 2/4 - 0.4 = 0.1 after a second.
        Assert.InRange(ui.HUD_overload.color.a, 0.01f, 2 / 4f - 0.4f);
    }

    [Fact]
    public void Zones() {
        Rig.Load(() => {
            // made before the player, whose device sets the limit that the zone restores
            var zone = Assets.Make("OverloadZone", null, 200, 32);
            Assets.Box<BoxCollider2D>(zone, 60, 100, true);
            zone.AddComponent<OverloadZoneController>().fixedOverload = 8;
            Assets.LevelCore(0, 32);
            Assets.Ground(0, -50, 2000, 100);
            var field = Assets.Make("NoMatterZone", null, -200, 100);
            field.AddComponent<Animator>();
            var inhibitor = field.AddComponent<NoMatterZoneController>();
            inhibitor.radius = 60;
            inhibitor.whatIsMatter = 1 << Assets.Matter;
            inhibitor.hexShield = Assets.Make("Shield", field.transform);
            inhibitor.hexShield.AddComponent<Light2D>();
            field.AddComponent<KeyTrigger>();
        });
        Rig.Seconds(4);
        var device = GlobalControl.gcInstance.player.GetComponent<HexMatterDeviceController>();
        // The field at (-200, 100) with radius 60 takes in the unit at -216 but not the one at
        // -360.
        var inside = Aim.Place(-216, 2 * R);
        var outside = Aim.Place(-360, 2 * R);
        Rig.Seconds(1);
        Assert.False(inside.gameObject.activeSelf);
        Assert.True(outside.gameObject.activeSelf);

        // its action switches the field off while the key is held, and back on
        Input.SetKey(KeyCode.R, true);
        Rig.Frames(1);
        inside = Aim.Place(-216, 2 * R);
        Rig.Seconds(1);
        Assert.True(inside.gameObject.activeSelf);
        Input.SetKey(KeyCode.R, false);
        Rig.Seconds(1);
        Assert.False(inside.gameObject.activeSelf);

        Input.SetAxis("Horizontal", 1);
        Rig.Seconds(0.6f);
        // Inside the overload zone at x 200 the limit is its fixedOverload of 8, and walking on
        // past it restores 30.
        Assert.Equal(8, device.maxMatterUnits);
        Rig.Seconds(0.6f);
        Assert.Equal(30, device.maxMatterUnits);
    }
}
