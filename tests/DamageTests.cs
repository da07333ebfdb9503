/*
 * Checks that damage-take factors scale only negative life modifiers of their own damage type, on
 * the player and on a powerup asset.
 */
using CustomLibrary;
using UnityEngine;
using Xunit;

public class DamageTests {
    [Fact]
    public void FactorsScaleOnlyNegativeModifiers() {
        var player = Rig.Level();
        Assets.Set(player, "_fallDamageTake", 0.5f);
        // Factor 0.5 halves -40 to -20, leaving 80 of 100.
        Assert.Equal(80f, player.SetLifePoints(-40, DamageType.Fall), 3);
        var powerup = ScriptableObject.CreateInstance<NoPowerup>();
        Assets.Set(powerup, "_explosionDamageTake", 2f);
        Assert.Equal(-20f, powerup.GetDamageFactor(-10, DamageType.Explosion));
        Assert.Equal(10f, powerup.GetDamageFactor(10, DamageType.Explosion));
        Assert.Equal(-10f, powerup.GetDamageFactor(-10, DamageType.ElectroShock));
    }
}
