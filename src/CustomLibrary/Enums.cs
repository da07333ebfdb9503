/**
 * Enums indicates that define the state the current game.
 */
namespace CustomLibrary {

    public enum GameStates
    {
        MainMenu,
        Paused,
        Finished, // Win condition
        InGame,
        /// <summary>
        /// In this state, attacks are ignored.
        /// </summary>
        MoveDisabled // Ignore atacks on this state
    }

    public enum DamageType
    {
        Explosion,
        Shoots, // Armas
        Crush, // Aplastamiento
        Fall, // Caida
        Melee, // Melee -> Usado en personajes secundarios
        Drown, // Ahogo
        ElectroShock, // Electrocucion
        /// <summary>
        /// Any value with no case of its own in GetDamageFactor, None included, uses a factor of 1.
        /// </summary>
        None // Daño evolutivo o algo que no le importe de donde viene
    }

    /// <summary>
    /// FX codes: the index of each effect prefab in FXManager.fxItems.
    /// </summary>
    public enum FXIndex
    {
        Explosion,
        WaterNormal,
        Spark,
        Dust,
        Hit,
        Burn,
        SmallBlue
    }

    public static class FxEnum
    {
        public const int WATER_NORMAL = (int) FXIndex.WaterNormal;
    }
}

public enum GameSelectionMode
{
    Idle,
    NewGame,
    LoadGame
}
