/*
 * Exercises the FX pool. Helpers.GetFXManager builds one child pool per fxItems entry, each
 * holding 30 inactive copies. InstantiateFX hands out the next inactive copy, placed at a point or
 * following a parent, and returns null once all are in use. Copies switch themselves off when
 * their effect ends and can then be handed out again.
 */
using System.Linq;
using CustomLibrary;
using UnityEngine;
using Xunit;

public class FXTests {
    [Fact]
    public void FXPoolPlacesActivatesAndFrees() {
        FXManager bursts = null;
        var player = Rig.Level(() => {
            bursts = Assets.Make("Bursts").AddComponent<FXManager>();
            var burst = Assets.Prefab("Burst", false);
            burst.AddComponent<AudioSource>();
            var manager = burst.AddComponent<FXExplodeManager>();
            manager.FXCracked = Assets.Make("Cracked", burst.transform).AddComponent<ParticleSystem>();
            manager.FXDust = Assets.Make("Dust", burst.transform).AddComponent<ParticleSystem>();
            bursts.fxItems = new[] { burst };
        });
        var fx = Helpers.GetFXManager();
        Assert.Equal(fx.fxItems.Length, fx.transform.childCount);
        var pool = fx.transform.GetChild((int)FXIndex.Spark).Cast<Transform>().ToArray();
        Assert.Equal(30, pool.Length);
        Assert.All(pool, t => Assert.False(t.gameObject.activeSelf));

        var code = (int)FXIndex.Spark;
        // the first copy, placed grounded, plays its off-floor state when used again in the air
        pool[0].GetComponent<FXController>().offFloorAnimation = 1;
        pool[0].GetComponent<Animator>().AddState("InAir", 1, "option=1");
        var rot = Quaternion.Euler(0, 0, 30);
        var placed = fx.InstantiateFX(code, new Vector3(50, 60), null, true, rot);
        var follower = fx.InstantiateFX(code, new Vector3(-50, 60), player.transform);
        Assert.True(placed.activeSelf && follower.activeSelf);
        Assert.Equal(rot, placed.transform.rotation);
        // Two copies are out already, so 28 more fill the 30-copy pool and the next request gets
        // null.
        for (int i = 2; i < 30; i++) Assert.NotNull(fx.InstantiateFX(code, Vector3.zero));
        Assert.Null(fx.InstantiateFX(code, Vector3.zero));
        Rig.Frames(1);
        Assert.Equal(new Vector3(50, 60), placed.transform.position);
        // After one frame the follower has moved to its parent, while the placed copy keeps its
        // point.
        Assert.Equal(player.transform.position, follower.transform.position);
        // The prefab's effect ends after 0.5 s with selfDestruct.
        Rig.Seconds(0.6f);
        Assert.All(pool, t => Assert.False(t.gameObject.activeSelf));
        // With every copy free again, the first one is handed out first, this time at y 300, off
        // the floor.
        Assert.Same(placed, fx.InstantiateFX(code, new Vector3(0, 300)));
        Rig.Frames(1);
        Assert.True(placed.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("InAir"));

        var burstFx = bursts.InstantiateFX(0, new Vector3(100, 50));
        // The FXExplodeManager burst is still active at 0.9 s and off by 1.1 s.
        Rig.Seconds(0.9f);
        Assert.True(burstFx.activeSelf);
        Rig.Seconds(0.2f);
        Assert.False(burstFx.activeSelf);
    }
}
