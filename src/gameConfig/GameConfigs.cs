/*
 * Holds shared game constants: a capture ratio, an attack list count and the ways an attack can
 * end.
 */
namespace gameConfig
{
    public static class GameConfigs
    {
        public const float captureRatio = 0.15f;

        public const int listAttacksCount = 20;

        public enum Outcome
        {
            VICTORY,

            RETREAT,

            OUT_OF_TIME,

            FORCES_DEPLETED,

            LOSS
        }
    }
}
