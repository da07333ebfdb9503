/*
 * Contract for objects whose life points change by a typed, signed modifier.
 */
namespace CustomLibrary {
    public interface ILifeform {
        float SetLifePoints(float modifier, DamageType type);
    }
}
