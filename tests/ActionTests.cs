/*
 * Checks the scripted actions against a simulated level: moving platforms, doors, gravity zones,
 * key-triggered actions and modal dialogs. Each test hands Rig.Level a builder for its objects and
 * keeps the player it returns. It then moves time forward with Rig.Seconds or Rig.Frames, drives
 * Input keys and axes, and asserts on positions, physics values and states. Platform and Dialog
 * build the fixtures that several tests share, and X reads where a platform's moving plate is.
 */
using CustomLibrary;
using Triggers;
using UnityEngine;
using Xunit;

public class ActionTests {
    /// <summary>A platform whose plate starts at (x, y), with positions there and 200 to the right.</summary>
    static PlatformController Platform(string name, float x, float y, bool cyclic = false) {
        // The plate is a child at local (0, 0), so it starts exactly on P0. P1 is 200 further
        // right, so at speed 100 one leg of the trip takes 2 s, plus the 0.2 s stuck at each end.
        var go = Assets.Make(name, null, x, y);
        go.AddComponent<AudioSource>();
        var plate = Assets.Make("Plate", go.transform, 0, 0, Assets.LevelGeometry);
        Assets.Box<BoxCollider2D>(plate, 100, 20);
        var p = go.AddComponent<PlatformController>();
        p.platformObject = plate;
        p.positions = new[] { Assets.Make("P0", go.transform).transform, Assets.Make("P1", go.transform, 200).transform };
        p.speed = 100;
        p.timeStuck = 0.2f;
        p.cyclic = cyclic;
        return p;
    }

    /// <summary>
    /// Reads the plate, which is the child that moves, not the platform root, which stays where it
    /// was made.
    /// </summary>
    static float X(PlatformController p) => p.platformObject.transform.position.x;

    [Fact]
    public void PlatformCarriesPlayerBackAndForth() {
        PlatformController back = null, cyclic = null;
        var player = Rig.Level(() => {
            back = Platform("Back", 300, 100);
            cyclic = Platform("Cyclic", 300, 400, true);
        });
        // Puts the player above Back's plate at x 300 so that the plate can carry it.
        player.transform.position = new Vector3(300, 142);
        // 0.2 s stuck, then 100 a second towards x 500.
        Rig.Seconds(1.2f);
        // After 0.2 s stuck and then 1.0 s at 100 a second, the plate is at 300 + 100 = 400.
        Assert.InRange(X(back), 390, 410);
        Assert.InRange(player.transform.position.x - X(back), -3, 3);
        Rig.Seconds(1.2f);
        // Back reaches 500 at 2.2 s and waits there until 2.4 s. At the same moment the cyclic
        // plate is already near its start, so it has not travelled the 200 back the way Back does.
        Assert.InRange(X(back), 495, 500);
        Assert.InRange(X(cyclic), 300, 305);
        Rig.Seconds(1);
        // One more second: Back has left 500 at 2.4 s and is at about 400 on its way back. The
        // cyclic plate has gone from about 300 forward to about 400, so the two pass each other.
        Assert.InRange(X(back), 390, 410);
        Assert.InRange(X(cyclic), 390, 410);
        Assert.InRange(player.transform.position.x - X(back), -3, 3);

        // a plate that starts short of its first position carries the player there too
        var ahead = Platform("Ahead", -600, 100);
        // Moving P0 to local x 100 puts the first target at -500, so the plate begins 100 short of
        // it.
        ahead.positions[0].localPosition = new Vector3(100, 0);
        player.transform.position = new Vector3(-600, 142);
        Rig.Seconds(1);
        // A distance of 100 at 100 a second ends at about -500 after 1 s. The lower bound leaves
        // room for a stuck wait before the plate starts.
        Assert.InRange(X(ahead), -530, -500);
        Assert.InRange(player.transform.position.x - X(ahead), -3, 3);
    }

    [Fact]
    public void DoorActionsOpenHaltAndReverse() {
        PlatformController door = null;
        KeyTrigger key = null;
        Animator anim = null, light = null;
        Rig.Level(() => {
            door = Platform("Door", 300, 200);
            anim = door.gameObject.AddComponent<Animator>();
            anim.AddState("Closed", 1);
            anim.AddState("Open", 1, "opened");
            var action = door.gameObject.AddComponent<DoorAnimAction>();
            light = action.doorLightAnim = Assets.Make("Light", door.transform).AddComponent<Animator>();
            light.AddState("Off", 1);
            light.AddState("On", 1, "opened");
            door.gameObject.AddComponent<DoorAction>();
            var speed = door.gameObject.AddComponent<PlatformAction>();
            speed.initialPlatformSpeed = 100;
            speed.newPlatformSpeed = 200;
            key = door.gameObject.AddComponent<KeyTrigger>();
        });
        Rig.Seconds(1);
        // Unlike Back, the door plate does not move by itself while no trigger has fired.
        Assert.Equal(300, X(door));
        // The test presses R to fire the KeyTrigger that sits on the door itself.
        Input.SetKey(KeyCode.R, true);
        Rig.Seconds(0.5f);
        // Halted for 0.1 s, then 200 a second.
        Assert.InRange(X(door), 360, 385);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Open") && light.GetCurrentAnimatorStateInfo(0).IsName("On"));
        Input.SetKey(KeyCode.R, false);
        Rig.Seconds(2);
        // Once R is released, the door goes back to 300 within 2 s and its animator goes back to
        // Closed.
        Assert.Equal(300, X(door));
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Closed"));
        key.EnableQuickMode();
        key.DoActions();
        // In quick mode, DoActions puts the door at its far end, 500, at once, with no frames
        // passing.
        Assert.Equal(500, X(door));
        Rig.Seconds(1);
        // The door stays at 500 over the following second, so quick mode does not start a return
        // trip.
        Assert.Equal(500, X(door));
    }

    [Fact]
    public void GravityZoneAndItsActions() {
        GravController zone = null;
        KeyTrigger off = null, liquid = null;
        GameObject crate = null;
        var player = Rig.Level(() => {
            var go = Assets.Make("GravZone", null, 0, 100);
            Assets.Box<BoxCollider2D>(go, 200, 300, true).usedByEffector = true;
            crate = Assets.Make("Crate", null, 50, 150);
            crate.AddComponent<Rigidbody2D>();
            Assets.Box<BoxCollider2D>(crate, 10, 10);
            go.AddComponent<AreaEffector2D>().forceMagnitude = 85;
            go.AddComponent<Animator>();
            Assets.Sprite(go);
            zone = go.AddComponent<GravController>();
            var action = go.AddComponent<GravAction>();
            action.newMagnitude = 170;
            action.newAngle = 45;
            off = Assets.Make("Off").AddComponent<KeyTrigger>();
            off.attachActions = new AbstractAction[] { zone };
            liquid = Assets.Make("Liquid").AddComponent<KeyTrigger>();
            liquid.keyCodes = new[] { KeyCode.E };
            liquid.attachActions = new AbstractAction[] { action };
        });
        var rb = player.GetComponent<Rigidbody2D>();
        var effector = zone.GetComponent<AreaEffector2D>();
        // Right after loading, the player is inside the zone, so it has no gravity and 0.3
        // movement.
        Assert.Equal((0f, 0.3f), (rb.gravityScale, player.movementFactor));
        // 85 to the right, at angle 0, on a crate of mass 1
        Rig.Seconds(0.4f);
        Assert.True(crate.transform.position.x > 55);
        // Moving the player out of the zone gives back gravity 1 and full movement within one
        // frame.
        player.transform.position = new Vector3(500, 32);
        Rig.Frames(1);
        Assert.Equal((1f, 1f), (rb.gravityScale, player.movementFactor));
        // The Off trigger's only action is the GravController itself; firing it sets the force to
        // 0 and hides the zone sprite.
        Input.SetKey(KeyCode.R, true);
        Rig.Frames(1);
        Assert.Equal(0, effector.forceMagnitude);
        Assert.False(zone.GetComponent<SpriteRenderer>().enabled);
        // switched off while the crate is inside: leaving still gives its gravity back
        crate.transform.position = new Vector3(500, 150);
        Rig.Frames(1);
        Assert.Equal(1, crate.GetComponent<Rigidbody2D>().gravityScale);
        // With the zone switched off, the player comes back in and keeps gravity 1.
        player.transform.position = new Vector3(0, 32);
        Rig.Frames(1);
        Assert.Equal(1, rb.gravityScale);
        Input.SetKey(KeyCode.R, false);
        // R is let go first, so only the Liquid trigger and its GravAction fire.
        Input.SetKey(KeyCode.E, true);
        Rig.Frames(2);
        Assert.True(zone.GetComponent<SpriteRenderer>().enabled);
        // Animator speed 2 goes with magnitude 170, which is double the 85 the zone began with.
        Assert.Equal((170f, 45f, 2f), (effector.forceMagnitude, effector.forceAngle, zone.GetComponent<Animator>().speed));
        Input.SetKey(KeyCode.E, false);
        Rig.Frames(1);
        // Releasing E sets 10 and 90. It does not restore the 85 and 0 that were there before.
        Assert.Equal((10f, 90f), (effector.forceMagnitude, effector.forceAngle));
    }

    [Fact]
    public void ActionsOfAKeyTrigger() {
        SpriteRenderer lamp = null;
        var player = Rig.Level(() => {
            var go = Assets.Make("Switch", null, 400, 300);
            lamp = Assets.Sprite(go);
            Assets.Set(go.AddComponent<SetActiveAction>(), "_rendererToEnable", lamp);
            go.AddComponent<LifepointsAlterAction>().lifepointsPerTick = -1;
            go.AddComponent<CameraAction>().time = 1;
            go.AddComponent<KeyTrigger>();
        });
        // With healPoints at 0, the only change to lifePoints the asserts look at comes from the
        // action.
        player.healPoints = 0;
        var cam = Camera.main.transform;
        Rig.Seconds(1);
        Input.SetKey(KeyCode.R, true);
        Rig.Seconds(0.5f);
        // The lamp is off while R is held and comes back on once R is released.
        Assert.False(lamp.enabled);
        // -1 a physics step for 0.5 s.
        Assert.InRange(player.lifePoints, 74, 76);
        // While the key is held, the camera moves towards the switch at x 400.
        Assert.True(cam.position.x > 300);
        Input.SetKey(KeyCode.R, false);
        Rig.Frames(1);
        Assert.True(lamp.enabled);
        float life = player.lifePoints;
        Rig.Seconds(1.5f);
        // The life loss stops as soon as the key is up.
        Assert.Equal(life, player.lifePoints);
        // The focus ends after its time, and the camera goes back near the player at x 0.
        Assert.True(cam.position.x < 50);
        // pressed again within its time, the focus lasts its time after the last press
        for (int i = 0; i < 2; i++) {
            Input.SetKey(KeyCode.R, true);
            Rig.Frames(1);
            Input.SetKey(KeyCode.R, false);
            Rig.Seconds(0.6f);
        }
        Assert.True(cam.position.x > 300);
    }

    [Fact]
    public void ModalDialogPausesOrFreezes() {
        ModalDialogAction pause = null, freeze = null;
        var player = Rig.Level(() => {
            pause = Dialog("Pause", 0);
            pause.pauseGame = true;
            freeze = Dialog("Freeze", 400);
            freeze.freezePlayer = true;
        });
        var ui = Helpers.GetUIManager();
        // The player starts inside the Pause zone at x 0, so the dialog is already shown once the
        // level is loaded.
        Assert.True(pause.gameObject.activeSelf);
        Assert.Equal((GameStates.Paused, 0f), (ui.gameState, Time.timeScale));
        pause.ResumeGame();
        Assert.Equal((GameStates.InGame, 1f), (ui.gameState, Time.timeScale));
        Assert.False(pause.gameObject.activeSelf);
        player.transform.position = new Vector3(400, 32);
        Rig.Frames(1);
        Assert.Equal(GameStates.MoveDisabled, ui.gameState);
        Input.SetAxis("Horizontal", 1);
        Rig.Seconds(0.2f);
        // While the player is frozen, 0.2 s of right input leaves x at 400, checked to one decimal
        // place.
        Assert.Equal(400, player.transform.position.x, 1);
        freeze.ResumeGame();
        Rig.Seconds(0.2f);
        Assert.True(player.transform.position.x > 420);
        Assert.False(freeze.gameObject.activeSelf);
    }

    static ModalDialogAction Dialog(string key, float x) {
        // The dialog starts inactive, so that it being active later shows that the zone's
        // ColliderTrigger has shown it.
        var go = Assets.Make(key + "Dialog");
        var modal = go.AddComponent<ModalDialogAction>();
        modal.key = key;
        go.SetActive(false);
        var zone = Assets.Make(key + "Zone", null, x, 32);
        Assets.Box<BoxCollider2D>(zone, 100, 100, true);
        zone.AddComponent<ColliderTrigger>().attachActions = new AbstractAction[] { modal };
        return modal;
    }
}
