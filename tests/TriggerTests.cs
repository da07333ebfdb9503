/*
 * Exercises the trigger components in small levels built by Rig.Level, with objects made through
 * Assets. Time is advanced with Rig.Frames or Rig.Seconds, and input comes from Input.SetKey,
 * SetAxis, SetMouseButton and the Aim helpers. The checks read actionsEnabled, listener call
 * counts, renderer and colour state, and object activity. Zone and Runes build the fixtures the
 * tests share, and each fixture is captured in a closure variable so it can be used after the
 * level is built.
 */
using CustomLibrary;
using Triggers;
using UnityEngine;
using Xunit;

public class TriggerTests {
    /// <summary>
    /// Idle is the trace colour expected before any listed key is held and again once all are
    /// released; Lit is expected while the runes' KeyTrigger is active.
    /// </summary>
    static readonly Color Idle = new Color(0.067f, 0.882f, 0f), Lit = new Color(0f, 0.773f, 0.882f);

    /// <summary>
    /// The zone is placed at height 32, the same height the player is moved to in these tests, and
    /// its box is w wide and 100 high.
    /// </summary>
    static T Zone<T>(string name, float x, float w = 100) where T : Component {
        var go = Assets.Make(name, null, x, 32);
        Assets.Box<BoxCollider2D>(go, w, 100, true);
        return go.AddComponent<T>();
    }

    /// <summary>A rune as the editor leaves it: two points and one trace.</summary>
    static RuneTracer Runes() {
        var r = Assets.Make("Runes").AddComponent<RuneTracer>();
        r.pointsContainer = Assets.Make("Points", r.transform).transform;
        Assets.Make("A", r.pointsContainer);
        Assets.Make("B", r.pointsContainer, 50);
        r.tracesContainer = Assets.Make("Traces", r.transform).transform;
        Assets.Sprite(Assets.Make("Trace", r.tracesContainer));
        r.customTracesContainer = Assets.Make("Custom", r.transform).transform;
        return r;
    }

    [Fact]
    public void KeyTriggerDoesAndUndoes() {
        KeyTrigger any = null, all = null;
        RuneTracer runes = null;
        int done = 0, undone = 0;
        Rig.Level(() => {
            // Both KeyTriggers report to this MultiTrigger, and done or undone counts each time it
            // fires its actions or its undo actions.
            var multi = Assets.Make("Multi").AddComponent<MultiTrigger>();
            multi.callableActions.AddListener(() => done++);
            multi.callableUndoActions.AddListener(() => undone++);
            any = Assets.Make("Any").AddComponent<KeyTrigger>();
            // Any one of E or R enables this trigger; the other one needs both E and Q because
            // requireAllKeys is set.
            any.keyCodes = new[] { KeyCode.E, KeyCode.R };
            any.runes = runes = Runes();
            all = Assets.Make("All").AddComponent<KeyTrigger>();
            all.keyCodes = new[] { KeyCode.E, KeyCode.Q };
            all.requireAllKeys = true;
            any.composerMultitrigger = all.composerMultitrigger = multi;
        });
        var trace = runes.tracesContainer.GetChild(0).GetComponent<SpriteRenderer>();
        Assert.Equal(Idle, trace.color);
        Input.SetKey(KeyCode.R, true);
        Input.SetKey(KeyCode.Q, true);
        // With R and Q held, any is enabled but all is not, because E is missing, and the
        // MultiTrigger has not fired.
        Rig.Frames(3);
        Assert.True(any.actionsEnabled);
        Assert.False(all.actionsEnabled);
        Assert.Equal(Lit, trace.color);
        Assert.Equal(0, done);
        // Adding E enables all, and with both triggers now enabled done reaches 1.
        Input.SetKey(KeyCode.E, true);
        Rig.Frames(3);
        Assert.True(all.actionsEnabled);
        Assert.Equal(1, done);
        // Releasing R keeps any enabled because E is still held.
        Input.SetKey(KeyCode.R, false);
        Rig.Frames(3);
        Assert.True(any.actionsEnabled);
        // Releasing E turns both triggers off within one frame, and the MultiTrigger's undo runs
        // exactly once.
        Input.SetKey(KeyCode.E, false);
        Rig.Frames(1);
        Assert.False(any.actionsEnabled || all.actionsEnabled);
        Assert.Equal((1, 1), (done, undone));
        Assert.Equal(Idle, trace.color);
    }

    [Fact]
    public void ColliderTriggerTimedUndoAndPerpetual() {
        ColliderTrigger timed = null, perpetual = null, own = null, foreign = null;
        GameObject box = null;
        var player = Rig.Level(() => {
            box = Assets.Make("Box", null, 900, 300);
            box.AddComponent<Rigidbody2D>().gravityScale = 0;
            Assets.Box<BoxCollider2D>(box, 10, 10);
            timed = Zone<ColliderTrigger>("Timed", 0);
            timed.time = 1;
            perpetual = Zone<ColliderTrigger>("Perpetual", 0);
            perpetual.perpetual = true;
            own = Zone<ColliderTrigger>("Own", 0);
            foreign = Zone<ColliderTrigger>("Foreign", 0);
            foreign.colliderToEval = Assets.Box<BoxCollider2D>(Assets.Make("Far", null, 900, 500), 10, 10);
        });
        // This collider is assigned only after the level exists, because it is the player's own
        // collider.
        own.colliderToEval = player.GetComponent<Collider2D>();
        // Foreign watches the Far collider at (900, 500), which lies outside its zone, so it stays
        // off from the start.
        Assert.True(timed.actionsEnabled && perpetual.actionsEnabled && own.actionsEnabled);
        Assert.False(foreign.actionsEnabled);
        // a second body entering restarts the timer
        Rig.Seconds(0.5f);
        // The box enters at 0.5 s, so the 1-second timer now ends at 1.5 s instead of 1.0 s: the
        // trigger is still on at 1.4 s and off by 1.55 s.
        box.transform.position = new Vector3(0, 60);
        Rig.Seconds(0.9f);
        Assert.True(timed.actionsEnabled);
        Rig.Seconds(0.15f);
        Assert.False(timed.actionsEnabled);
        // Once the player leaves, own switches off, but perpetual stays on.
        player.transform.position = new Vector3(400, 32);
        Rig.Frames(2);
        Assert.False(own.actionsEnabled);
        Assert.True(perpetual.actionsEnabled);
    }

    [Fact]
    public void PickUpTriggerRespawnsOrIsDestroyed() {
        PickUpTrigger respawning = null, once = null;
        int taken = 0;
        var player = Rig.Level(() => {
            respawning = Zone<PickUpTrigger>("Respawning", 300, 30);
            // After it is taken, the pickup is inactive for 2 seconds: still hidden at 1.9 s and
            // back by 2.05 s.
            respawning.respawn = 2;
            respawning.callableActions.AddListener(() => taken++);
            once = Zone<PickUpTrigger>("Once", 600, 30);
        });
        player.transform.position = new Vector3(300, 32);
        Rig.Frames(1);
        Assert.Equal(1, taken);
        Assert.False(respawning.gameObject.activeSelf);
        player.transform.position = new Vector3(0, 32);
        Rig.Seconds(1.9f);
        Assert.False(respawning.gameObject.activeSelf);
        Rig.Seconds(0.15f);
        Assert.True(respawning.gameObject.activeSelf);
        player.transform.position = new Vector3(300, 32);
        Rig.Frames(1);
        Assert.Equal(2, taken);
        player.transform.position = new Vector3(600, 32);
        Rig.Frames(1);
        // A pickup with no respawn set is destroyed; the == null check relies on Unity treating
        // destroyed objects as null.
        Assert.True(once == null);
    }

    [Fact]
    public void LifeformTriggerFollowsHealth() {
        BreakableController wall = null;
        SpriteRenderer cracks = null;
        Rig.Level(() => {
            var go = Assets.Make("Wall", null, 300, 100);
            Assets.Box<BoxCollider2D>(go, 50, 100);
            go.AddComponent<AudioSource>();
            wall = go.AddComponent<BreakableController>();
            wall.sprites = Assets.Make("Sprites", go.transform);
            wall.FXDust = Assets.Make("Dust", go.transform).AddComponent<ParticleSystem>();
            wall.FXCracked = wall.FXDust;
            cracks = Assets.Sprite(go);
            cracks.enabled = false;
            // Sets the private field _rendererToEnable so that this action controls the cracks
            // renderer.
            Assets.Set(go.AddComponent<SetActiveAction>(), "_rendererToEnable", cracks);
            var trigger = go.AddComponent<LifeformTrigger>();
            trigger.comparison = Comparator.LessThan;
            trigger.threshold = 50;
        });
        Rig.Frames(3);
        Assert.False(cracks.enabled);
        // Life drops to 40, below the threshold of 50, so the LessThan trigger shows the cracks on
        // the next frame.
        wall.SetLifePoints(-160, DamageType.Explosion);
        Rig.Frames(1);
        Assert.True(cracks.enabled);
        // 16 points a second back from 40: still below 50 after 0.5 s, above after 0.7 s.
        Rig.Seconds(0.5f);
        Assert.True(cracks.enabled);
        Rig.Seconds(0.2f);
        Assert.False(cracks.enabled);
        // broken, it stays broken: the trigger's reading plays its dust once
        wall.SetLifePoints(-200, DamageType.Explosion);
        Rig.Seconds(1.1f);
        Assert.True(cracks.enabled);
        // After 1.1 s the dust particle system is no longer alive.
        Assert.False(wall.FXDust.IsAlive());
    }

    [Fact]
    public void SphereSocketTakesOnlyItsOwnItem() {
        ItemsSpawnerController own = null, foreign = null;
        SphereSocketTrigger socket = null;
        SpriteRenderer lamp = null;
        Rig.Level(() => {
            // Launched right at 150 a second, the own item falls from 150 into the socket at x 300.
            own = Assets.Spawner("Own", 240, 150);
            // The item spawns 0.2 s after start and again 0.3 s after it is lost.
            own.force = 7500;
            own.spawnTimeOffset = 0.2f;
            own.reSpawnTime = 0.3f;
            foreign = Assets.Spawner("Foreign", 300, 100);
            foreign.force = 5000;
            socket = Assets.Socket(300, 20, own);
            lamp = socket.GetComponent<SpriteRenderer>();
        });
        Rig.Seconds(0.45f);
        Assert.Null(own.currentSpawnedItem);
        // The foreign item has passed x 330, beyond the socket at 300, and has not been taken.
        Assert.True(foreign.currentSpawnedItem.transform.position.x > 330);
        Assert.False(socket.actionsEnabled);
        Rig.Seconds(0.7f);
        var item = own.currentSpawnedItem;
        Assert.True(socket.actionsEnabled && socket.itemAttached);
        Assert.False(lamp.enabled);
        Assert.True(Vector3.Distance(item.transform.position, socket.transform.position) < 0.5f);
        // A right click 17 above the socket takes the attached item off: the item becomes
        // inactive, the socket turns off and the lamp comes back on.
        Aim.At(socket.transform.position.x, socket.transform.position.y + 17);
        Input.SetMouseButton(1, true);
        Rig.Frames(1);
        Input.SetMouseButton(1, false);
        Assert.False(socket.actionsEnabled || item.activeSelf);
        Assert.True(lamp.enabled);
        // After 0.35 s, past the 0.3 s respawn time, the item is active again, and after another
        // 0.6 s it is back in the socket.
        Rig.Seconds(0.35f);
        Assert.True(item.activeSelf);
        Rig.Seconds(0.6f);
        Assert.True(socket.itemAttached);
        // a right click elsewhere, inside the ground, leaves the socket alone
        Aim.Click(1, socket.transform.position.x + 150, -20);
        Assert.True(socket.itemAttached);
        // an explosion beside the socket kills the sphere; the spawner's next one drops back in
        Assets.Powerups()[1].ImplementPowerup();
        Aim.Key(KeyCode.Alpha2);
        Aim.Place(360, 2 * Aim.Row);
        Aim.Click(1, 360, 2 * Aim.Row);
        Rig.Seconds(0.1f);
        Assert.False(socket.actionsEnabled || item.activeSelf);
        Assert.True(lamp.enabled);
        // launched as before, 7500 to the right on a mass of 1, the explosion's push not kept
        Rig.Seconds(0.3f);
        // The last argument is the number of decimal places used in the comparison.
        Assert.Equal(150, item.GetComponent<Rigidbody2D>().velocity.x, 3);
        Rig.Seconds(0.35f);
        Assert.True(socket.itemAttached);
    }

    [Fact]
    public void WeightButtonPressedAndReleased() {
        WeightButtonCtrl ctrl = null;
        SpriteRenderer lamp = null;
        var player = Rig.Level(() => {
            var go = Assets.Make("WeightButton", null, 300, 0);
            go.AddComponent<AudioSource>();
            lamp = Assets.Sprite(go);
            Assets.Set(go.AddComponent<SetActiveAction>(), "_rendererToEnable", lamp);
            ctrl = go.AddComponent<WeightButtonCtrl>();
            ctrl.audioClips = Assets.Clips(2);
            // A plate on its spring, 10 over the ground; the sensor lies just above the ground.
            var button = Assets.Make("Button", go.transform, 0, 15, Assets.LevelGeometry);
            button.AddComponent<Rigidbody2D>();
            button.AddComponent<SpringJoint2D>();
            ctrl.button = Assets.Box<BoxCollider2D>(button, 40, 10);
            // The sensor also covers the player walking by, who must not count.
            var sensor = Assets.Make("Sensor", go.transform, 0, 4);
            Assets.Box<BoxCollider2D>(sensor, 100, 4, true);
            sensor.AddComponent<WeightButtonMsg>().buttonCtrl = ctrl;
        });
        var button = ctrl.button.GetComponent<Rigidbody2D>();
        Rig.Seconds(0.5f);
        // With the spring holding it, the plate rests between 13 and 15 high.
        Assert.InRange(button.transform.position.y, 13, 15);
        Assert.True(lamp.enabled && !ctrl.actionsEnabled);
        // The player is dropped onto the plate from 60, and 0.3 s later the button is pressed, the
        // lamp is off and a clip is playing.
        player.transform.position = new Vector3(300, 60);
        Rig.Seconds(0.3f);
        Assert.True(ctrl.actionsEnabled);
        Assert.False(lamp.enabled);
        Assert.True(ctrl.GetComponent<AudioSource>().isPlaying);
        // Walking right takes the player off the plate, which releases the button and lets the
        // plate rise back into range.
        Input.SetAxis("Horizontal", 1);
        Rig.Seconds(0.5f);
        Assert.False(ctrl.actionsEnabled);
        Assert.True(lamp.enabled);
        Assert.InRange(button.transform.position.y, 13, 15);
        // A timed button freezes where it drops, while the player still stands on it.
        ctrl.time = 1;
        Input.SetAxis("Horizontal", 0);
        player.transform.position = new Vector3(300, 60);
        Rig.Seconds(0.3f);
        // With time set, the pressed plate's body is made kinematic, so it stays where it dropped.
        Assert.True(ctrl.actionsEnabled && button.isKinematic);
    }
}
