/*
 * Checks the creature and environment scripts: the roach chasing and biting the player, the roach
 * crawling around a block, a secret zone that fades, uncovers a camera locker and recolours runes,
 * and a test character whose jump is charged on an axis and drawn by JumpMetrics. Roach and Legs
 * build a roach as a body with hinged legs that carry RoachController. Levels come from Rig.Level,
 * or from Rig.Load when no player is wanted, and the tests step them by frames or seconds while
 * setting Input.
 */
using Triggers;
using UnityEngine;
using Xunit;

public class CreatureTests {
    static Transform Roach(float x, float y) {
        var roach = Assets.Make("Roach", null, x, y, Assets.Lifeform, "Roach");
        roach.AddComponent<Rigidbody2D>();
        roach.AddComponent<Animator>().AddState("Attack", 2, "attack");
        Assets.Box<BoxCollider2D>(roach, 0.4f, 0.1f);
        return roach.transform;
    }

    // The legs carry RoachController and take its forces; a hinge ties them to the body.
    static RoachController Legs(Transform roach) {
        // The legs sit 0.05 above the body's centre, with a mass of 0.02 against the body's own
        // rigidbody.
        var legs = Assets.Make("Legs", roach, 0, 0.05f);
        legs.AddComponent<Rigidbody2D>().mass = 0.02f;
        legs.AddComponent<HingeJoint2D>().connectedBody = roach.GetComponent<Rigidbody2D>();
        Assets.Box<CircleCollider2D>(legs, 0.2f, 0.2f);
        return legs.AddComponent<RoachController>();
    }

    [Fact]
    public void RoachChasesHopsAndAttacks() {
        Transform chaser = null, biter = null;
        var player = Rig.Level(() => {
            chaser = Roach(-150, 0.05f);
            Legs(chaser);
            // A block that is no level geometry, so the roach still sees the player, 0.3 ahead.
            Assets.Box<BoxCollider2D>(Assets.Make("Block", null, -149.2f, 0.5f), 0.6f, 1);
            // Crawling over the player's centre; its colliders off so it does not push the player.
            biter = Roach(0.3f, 32);
            // A kinematic body with its colliders off stays on top of the player and bites it
            // without pushing it.
            biter.GetComponent<Rigidbody2D>().isKinematic = true;
            biter.GetComponent<Collider2D>().enabled = false;
            var bite = Legs(biter);
            bite.attackPoints = 1;
            bite.GetComponent<Collider2D>().enabled = false;
        });
        player.healPoints = 0;
        float life = player.lifePoints;
        var body = chaser.GetComponent<Rigidbody2D>();
        float lift = 0;
        // Pushed from step 33, the body reaches the block and, held there, hops within 30 steps.
        for (int i = 0; i < 80; i++) {
            Rig.Frames(1);
            // This keeps the highest upward speed seen, because the velocity at the end may
            // already be back to zero after the hop.
            lift = System.Math.Max(lift, body.velocity.y);
        }
        // At attackPoints 1, 80 frames costing exactly 80 points means the biter hits on every
        // frame.
        Assert.Equal(life - 80, player.lifePoints);
        Assert.True(biter.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Attack"));
        Assert.Equal(-1, chaser.localScale.x);
        // The block's left face is at -149.2 - 0.3 = -149.5. The body is 0.4 wide, so held against
        // that face its centre is at -149.7.
        Assert.Equal(-149.7f, chaser.position.x, 2);
        Assert.True(lift > 0);
    }

    [Fact]
    public void RoachCrawlsAlongWallsAndTurnsAtEdges() {
        Transform roach = null;
        Rig.Level(() => {
            // The block spans x 480 to 500. The roach starts on its top, 1 in from the left edge.
            Assets.Ground(490, 2, 20, 4, "Block");
            roach = Roach(481, 4.2f);
            var ai = roach.gameObject.AddComponent<RoachAIController>();
            ai.frontPoint = Assets.Make("Front", roach, -0.2f).transform;
            ai.backPoint = Assets.Make("Back", roach, 0.2f).transform;
            ai.whatIsGround = 1 << Assets.LevelGeometry;
        });
        var rb = roach.GetComponent<Rigidbody2D>();
        Rig.Seconds(1);
        Assert.False(rb.isKinematic);
        Rig.Seconds(1);
        // By 2 s the roach is kinematic, turned 90 degrees, and on the block's left face at x 480,
        // partway down.
        Assert.True(rb.isKinematic);
        Assert.Equal(90, roach.rotation.eulerAngles.z, 0.01f);
        Assert.InRange(roach.position.x, 479.9f, 480);
        Assert.InRange(roach.position.y, 3, 3.5f);
        Rig.Seconds(3);
        // After 3 s more it is flat again near y 0, to the left of the block.
        Assert.Equal(0, roach.rotation.eulerAngles.z, 0.01f);
        Assert.InRange(roach.position.x, 470, 479);
        Assert.InRange(roach.position.y, 0, 0.1f);
        // contact lost for a step now and then, never for 60 in a row: it keeps crawling
        var ai = roach.GetComponent<RoachAIController>();
        // That makes 140 frames in all, with the ground mask cleared on every other one.
        for (int i = 0; i < 70; i++) {
            ai.whatIsGround = 0;
            Rig.Frames(1);
            ai.whatIsGround = 1 << Assets.LevelGeometry;
            Rig.Frames(1);
        }
        Assert.True(rb.isKinematic);
    }

    [Fact]
    public void SecretZoneFadesHidesTheLockerAndItsRunesFollowTheTrigger() {
        GameObject zone = null, locker = null;
        RuneTracer runes = null;
        Rig.Level(() => {
            runes = Assets.Make("Runes").AddComponent<RuneTracer>();
            runes.runeColor = Color.red;
            // This builds a container with count children, each of which has a sprite, to serve as
            // rune parts.
            Transform Part(string name, int count) {
                var t = Assets.Make(name, runes.transform).transform;
                for (int i = 0; i < count; i++) Assets.Sprite(Assets.Make("Trace", t));
                return t;
            }
            runes.pointsContainer = Part("Points", 3);
            runes.tracesContainer = Part("Traces", 2);
            runes.customTracesContainer = Part("Custom", 1);
            zone = Assets.Make("Secret", null, 0, 50);
            Assets.Box<BoxCollider2D>(zone, 100, 100, true);
            Assets.Sprite(zone);
            zone.AddComponent<SecretZoneController>();
            locker = Assets.Make("Locker");
            zone.AddComponent<SecretPlaceController>().cameraLocker = locker;
            zone.AddComponent<ColliderTrigger>().runes = runes;
        });
        var sprite = zone.GetComponent<SpriteRenderer>();
        Rig.Seconds(1);
        // The player starts inside the zone, so after 1 s the sprite has partly faded.
        Assert.InRange(sprite.color.a, 0.35f, 0.9f);
        Assert.False(locker.activeSelf);
        Assert.Equal(3, runes.traces.Length);
        // The traces take this fixed colour while the player is inside; it is not the red set in
        // runeColor.
        Assert.All(runes.traces, t => Assert.Equal(new Color(0f, 0.773f, 0.882f), t.GetComponent<SpriteRenderer>().color));
        // Walking right takes the player out of the zone. After that, the alpha rises, the locker
        // turns on and the traces turn green.
        Input.SetAxis("Horizontal", 1);
        Rig.Seconds(0.5f);
        float alpha = sprite.color.a;
        Rig.Seconds(0.5f);
        Assert.True(sprite.color.a > alpha);
        Assert.True(locker.activeSelf);
        Assert.All(runes.traces, t => Assert.Equal(new Color(0.067f, 0.882f, 0f), t.GetComponent<SpriteRenderer>().color));
    }

    [Fact]
    public void TestCharacterJumpsAsThePlayerAndMetricsDrawTheAxis() {
        TestCharacter character = null;
        Rig.Load(() => {
            Assets.Ground(0, -50, 2000, 100);
            var go = Assets.Make("TestCharacter", null, 0, 32);
            go.AddComponent<Rigidbody2D>().mass = 0.1f;
            Assets.Box<BoxCollider2D>(go, 32, 64);
            character = go.AddComponent<TestCharacter>();
            character.groundCheck = Assets.Make("GroundCheck", go.transform, 0, -32).transform;
            character.whatIsGround = 1 << Assets.LevelGeometry;
            var metrics = Assets.Make("Metrics");
            metrics.AddComponent<TrailRenderer>();
            character.metrics = metrics.AddComponent<JumpMetrics>();
        });
        var rb = character.GetComponent<Rigidbody2D>();
        var metrics = character.metrics.transform;
        // While TrueJump stays below 1, the jump charges: the vertical speed stays 0 and the
        // metrics marker rises with the axis value.
        Input.SetAxis("TrueJump", 0.3f);
        Input.SetAxis("Horizontal", 1);
        Rig.Frames(16);
        Assert.Equal(0.3f * 152, metrics.localPosition.y, 3);
        Assert.Equal(0, rb.velocity.y);
        Assert.Equal(character.maxSpeed, rb.velocity.x);
        // The marker moves the same set step every frame, so after 16 frames it is at 16 steps.
        Assert.Equal(16 * character.metrics.velocity, metrics.localPosition.x);
        Input.SetAxis("TrueJump", 0);
        Rig.Frames(1);
        // Released at 0.3, the upward speed is 0.7 of maxJumpForce divided by mass. The metrics
        // marker resets to -limit on the x axis and 0 on the y axis.
        Assert.Equal(character.maxJumpForce * 0.7f / rb.mass, rb.velocity.y, 3);
        Assert.Equal(-character.metrics.limit, metrics.localPosition.x);
        Assert.Equal(0, metrics.localPosition.y);
        Rig.Seconds(1);
        Input.SetAxis("TrueJump", 1);
        Rig.Frames(1);
        // An axis of 1 jumps on the very next frame with the full maxJumpForce, without waiting
        // for a release.
        Assert.Equal(character.maxJumpForce / rb.mass, rb.velocity.y, 3);
    }
}
