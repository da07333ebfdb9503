/*
 * Drives a test level frame by frame and checks the player's walking, jumping, crouching, fall
 * damage, healing, camera limits, camera focus and aiming. It feeds the game keyboard axes, keys
 * and mouse clicks and positions. Aim turns world points on the z = 0 plane into mouse pixels from
 * the main camera's position, and holds each press down for one frame and up for the next. Each
 * test builds its scene through Rig and advances time with Rig.Frames or Rig.Seconds, at 0.02 s a
 * frame. It then asserts on the player's transform and Rigidbody2D, the UI state, post-processing
 * values, or private fields read by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CustomLibrary;
using Triggers;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>A level whose camera has settled, and the mouse pointed at world points on z = 0.</summary>
static class Aim {
    public const float Row = 41.569f; // hex rows: sqrt(3) * 48 / 2

    public static MainCharacterController Level(Action extra = null, float x = 0) {
        var player = Rig.Level(extra, x);
        // Four seconds let the camera reach the player first, since At reads the camera's position
        // at the moment it is called.
        Rig.Seconds(4);
        return player;
    }

    /// <summary>The screen pixel that the main camera (60 degrees, 1280x720) shows at (x, y).</summary>
    public static void At(float x, float y) {
        var c = Camera.main.transform.position;
        // k is pixels per world unit: a 60-degree vertical view sees a half-height of -c.z·tan 30°
        // across 360 pixels. With the camera 600 units back, that is 600·0.577 ≈ 346.4, so k ≈
        // 1.039 and a point 100 units above the camera lands at pixel y ≈ 464.
        float k = 360 / (-c.z * (float)Math.Tan(Math.PI / 6));
        Input.SetMousePosition(new Vector3(640 + (x - c.x) * k, 360 + (y - c.y) * k));
    }

    public static void Click(int button, float x, float y) {
        At(x, y);
        // The button is held for one frame and released on the next, so the game sees the down and
        // the up on separate frames.
        Input.SetMouseButton(button, true);
        Rig.Frames(1);
        Input.SetMouseButton(button, false);
        Rig.Frames(1);
    }

    /// <summary>Left click at (x, y); the unit now covering that point, if any.</summary>
    public static MatterUnitEnvController Place(float x, float y) {
        Click(0, x, y);
        // Only the Matter layer is queried, after the click has run; the result is null when
        // nothing covers the point or the collider lacks a MatterUnitEnvController.
        return Physics2D.OverlapPoint(new Vector2(x, y), 1 << Assets.Matter)?.GetComponent<MatterUnitEnvController>();
    }

    public static void Key(KeyCode key) {
        Input.SetKey(key, true);
        Rig.Frames(1);
        Input.SetKey(key, false);
        Rig.Frames(1);
    }
}

public class PlayerTests {
    [Fact]
    public void WalkJumpCrouch() {
        var p = Rig.Level(() => {
            // a low beam over x = 250 (a trigger: the stand-in's body keeps its standing height)
            var beam = Assets.Make("LowBeam", null, 250, 45, Assets.LevelGeometry);
            Assets.Box<BoxCollider2D>(beam, 100, 10, true);
        });
        var rb = p.GetComponent<Rigidbody2D>();
        Rig.Frames(5);
        Assert.Equal(32, p.transform.position.y, 0.01);

        Input.SetAxis("Horizontal", 1);
        // One frame first brings the walk to full speed, so the next ten 0.02 s frames cover
        // exactly 10·maxSpeed·0.02.
        Rig.Frames(1);
        float x = p.transform.position.x;
        Rig.Frames(10);
        Assert.Equal(x + 10 * p.maxSpeed * 0.02f, p.transform.position.x, 0.01);
        Input.SetAxis("Horizontal", 0);

        // a full press jumps at once with the whole force
        Input.SetAxis("TrueJump", 1);
        Rig.Frames(1);
        // A full press sets the upward velocity to force / mass in the same frame.
        Assert.Equal(p.maxJumpForce / rb.mass, rb.velocity.y, 0.01);
        Input.SetAxis("TrueJump", 0);
        float top = 0;
        for (int i = 0; i < 60; i++, Rig.Frames(1)) top = Math.Max(top, p.transform.position.y);
        float rise = p.maxJumpForce / rb.mass;
        // v²/3000 is the peak height of a throw at speed v under a steady pull of 1500 units/s²;
        // the 8-unit margin allows for sampling the height once a frame.
        Assert.InRange(top, 32 + rise * rise / 3000 - 8, 32 + rise * rise / 3000);
        Assert.Equal(32, p.transform.position.y, 0.01);

        // a partial press jumps on release, with at least 70 % of the force
        Input.SetAxis("TrueJump", 0.5f);
        Rig.Frames(1);
        // A partial press only charges, so the body gets no upward velocity until the axis returns
        // to zero.
        Assert.Equal(0, rb.velocity.y);
        Input.SetAxis("TrueJump", 0);
        Rig.Frames(1);
        Assert.Equal(p.maxJumpForce * 0.7f / rb.mass, rb.velocity.y, 0.01);
        Rig.Seconds(1);

        // crouching slows the walk and lowers the camera point
        Input.SetAxis("TrueJump", -1);
        Rig.Frames(1);
        Assert.True(p.crouched);
        Assert.Equal(p.transform.position.y + 30 - 60, p.TakeCamera().y, 0.01);
        Input.SetAxis("Horizontal", 1);
        Rig.Frames(2);
        // Crouched walking runs at 0.4 of the 300 asserted at the end, so 120.
        Assert.Equal(0.4f * 300, rb.velocity.x, 0.01);
        Rig.Seconds(1.5f);
        Input.SetAxis("Horizontal", 0);
        Input.SetAxis("TrueJump", 0);
        Rig.Frames(2);
        // The beam spans x 200 to 300.
        Assert.InRange(p.transform.position.x, 200, 300);
        // Releasing the crouch axis under the beam keeps the crouch; walking on past the beam lets
        // the player stand and reach full speed again.
        Assert.True(p.crouched); // under the beam
        Input.SetAxis("Horizontal", 1);
        Rig.Seconds(1);
        Assert.False(p.crouched);
        Assert.Equal(300, rb.velocity.x, 0.01);
    }

    [Fact]
    public void FallDamageRegenerationAndEffects() {
        var p = Rig.Level();
        var rb = p.GetComponent<Rigidbody2D>();
        p.transform.position = new Vector3(0, 400);
        float fall = 0;
        while (p.transform.position.y > 32.01f) {
            Rig.Frames(1);
            // The last velocity seen while more than 8.5 units above resting height is taken as
            // the impact speed.
            if (p.transform.position.y > 32 + 8.5f) fall = rb.velocity.y; // not yet grounded
        }
        // Damage is 0.27 per unit of speed beyond 750, so a fall at -900 leaves 100 - 150·0.27 =
        // 59.5.
        float life = 100 - (-fall - 750) * 0.27f;
        Assert.True(fall < -750 && life < 65, "fall " + fall);
        Assert.Equal(life, p.lifePoints, 0.05);
        var ui = Helpers.GetUIManager();
        Assert.Equal(GameStates.MoveDisabled, ui.gameState);
        Rig.Frames(1);
        // The red overlay shows one frame after the landing.
        Assert.Equal(1, ui.HUD_life.color.a, 0.001); // red overlay

        Rig.Seconds(1); // control back after the recover animation
        Assert.Equal(GameStates.InGame, ui.gameState);
        life = p.lifePoints;
        Rig.Seconds(1);
        Assert.Equal(life + p.healPoints, p.lifePoints, 0.05);

        var profile = Camera.main.GetComponentInChildren<UnityEngine.Rendering.Volume>().profile;
        profile.TryGet(out Vignette vignette);
        profile.TryGet(out ChromaticAberration aberration);
        profile.TryGet(out ColorAdjustments colour);
        life = p.lifePoints;
        // Each effect scales linearly with life and is zero at full health. At 50 life the
        // vignette is 0.165, the aberration 0.295, the saturation -29 and the second audio
        // source's volume 0.15.
        Assert.Equal(0.33f - 0.0033f * life, vignette.intensity.value, 0.001);
        Assert.Equal(0.59f - 0.0059f * life, aberration.intensity.value, 0.001);
        Assert.Equal(-58 + 58 * life / 100, colour.saturation.value, 0.001);
        Assert.Equal(0.65f - 0.01f * life, p.GetComponents<AudioSource>()[1].volume, 0.001);
    }

    [Fact]
    public void CameraFollowsStopsAtLimitsAndHandsFocus() {
        var p = Aim.Level(() => {
            Assets.Box<BoxCollider2D>(Assets.Make("Limit", null, -300, 0, Assets.CameraLimit), 40, 2000, true);
            var focus = Assets.Make("Focus", null, 900, 300);
            focus.AddComponent<KeyTrigger>();
            var action = focus.AddComponent<CameraAction>();
            action.time = 1;
            action.newSwing = 0.1f;
        }, 500);
        var cam = Camera.main.transform;
        Assert.Equal(500, cam.position.x, 0.01);
        Assert.Equal(32 + 30, cam.position.y, 0.01);

        Input.SetAxis("Horizontal", -1);
        Rig.Seconds(1.5f);
        Input.SetAxis("Horizontal", 0);
        Rig.Seconds(3);
        Assert.InRange(p.transform.position.x, 0, 100);
        // Vertical half-height 600·tan 30° ≈ 346.4 times 1280/720 gives ≈ 615.8.
        float halfWidth = 600 * (float)Math.Tan(Math.PI / 6) * 1280 / 720;
        // The limit box's right edge is at -300 + 20 = -280, so the camera stops with its left
        // view edge there, at x ≈ 335.8.
        Assert.Equal(-280 + halfWidth, cam.position.x, 0.01);

        // R fires the KeyTrigger, whose CameraAction moves the camera to the focus at (900, 300);
        // later the camera returns to the limited follow position.
        Aim.Key(KeyCode.R);
        Rig.Seconds(0.8f);
        Assert.Equal(900, cam.position.x, 0.1);
        Assert.Equal(300, cam.position.y, 0.1);
        Rig.Seconds(3);
        Assert.Equal(-280 + halfWidth, cam.position.x, 0.01);
        Assert.Equal(62, cam.position.y, 0.01);
    }

    /// <summary>What the stand-in keeps of a value that the game only sets.</summary>
    static T Hidden<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    [Fact]
    public void AimFlipsAndHexCursorSnaps() {
        var p = Aim.Level();
        var line = p.torsoController.aimLine.GetComponent<LineRenderer>();
        var hex = GameObject.Find("HexSprite(Clone)");
        // left and up: the body turns, the cursor snaps to the hex of column -3, green
        Aim.At(-104, 100);
        Rig.Frames(1);
        Assert.False(p.facingRight);
        Assert.Equal(-1, p.transform.localScale.x);
        // Index 1 is the line's far end, which follows the mouse point.
        var end = Hidden<Vector3[]>(line, "positions")[1];
        Assert.Equal(-104, end.x, 0.05);
        Assert.Equal(100, end.y, 0.05);
        Assert.Equal(-108, hex.transform.position.x, 0.01);
        Assert.Equal(2.5f * Aim.Row, hex.transform.position.y, 0.01);
        Assert.Equal(Color.green, hex.GetComponent<SpriteRenderer>().color);
        // The aim line takes the current powerup's colour.
        Assert.Equal(Helpers.GetCurrentPowerup().powerupColor, Hidden<Dictionary<string, Color>>(line.material, "colors")["_Color"]);

        // right, into the ground: the body turns back; no matter there, red
        Aim.At(80, -30);
        Rig.Frames(1);
        Assert.True(p.facingRight);
        // x = 80 snaps to even column 2 at 72, and y = -30 (≈ -0.72 rows) snaps to row -1.
        Assert.Equal(72, hex.transform.position.x, 0.01);
        Assert.Equal(-Aim.Row, hex.transform.position.y, 0.01);
        Assert.Equal(Color.red, hex.GetComponent<SpriteRenderer>().color);
        // Over a spot that is not free, the aim line's alpha drops to 0.001.
        Assert.Equal(0.001f, Hidden<Dictionary<string, Color>>(line.material, "colors")["_Color"].a, 0.0001);
        // the player's own body is no free spot either
        Aim.At(2, 40);
        Rig.Frames(1);
        Assert.Equal(Color.red, hex.GetComponent<SpriteRenderer>().color);
    }
}
