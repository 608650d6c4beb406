/*
 * Holds networking constants: timings in seconds, the protocol versions and the server endpoint
 * paths.
 */
namespace networkConfig
{
    /// <summary>
    /// All timings are floats in seconds. For example, blockInvalidationTime works out to 3 * 60 =
    /// 180 seconds. Both version numbers are 5, so the minimum allowed client version matches the
    /// current protocol.
    /// </summary>
    public static class NetworkConfig
    {
        /// <summary>
        /// Time of loginInvadition expressed in seconds
        /// </summary>
        public const float loginInvalidationTime = 30f;

        /// <summary>
        /// rate in seconds of ping sent by client to server
        /// </summary>
        public const float clientPingRate = 20f;

        /// <summary>
        /// Time length in seconds of block in case of suspection of hacking
        /// </summary>
        public const float blockInvalidationTime = 3 * 60f;

        /// <summary>
        /// Maximum time in addition to attack length accepted for report to farm
        /// </summary>
        public const float allowedDelayOnAttackEndReport = 30f;

        /// <summary>
        /// Defines the current network protocol version
        /// </summary>
        public const int networkVersion = 5;

        /// <summary>
        /// Defines the minimum client network version that can connect to this server version.
        /// </summary>
        public const int minAllowedVersion = 5;

        /// <summary>
        /// Time before client wait to push save to server - in seconds
        /// </summary>
        public const float saveWaitTime = 2f;
    }

    /// <summary>
    /// Endpoint paths, each starting with a slash and grouped under player, castle, economy and
    /// attack.
    /// </summary>
    public static class ServiceURIs
    {
        public const string registerPath = "/player/register";

        public const string loginPath = "/player/login";

        public const string pingPath = "/player/ping";

        public const string castleLoadPath = "/castle/load";

        public const string castleSavePath = "/castle/save";

        /// <summary>
        /// Tutorial progress is saved under the castle group, at a path separate from the castle
        /// save itself.
        /// </summary>
        public const string tutorialProgressSavePath = "/castle/save_tutorial_progress";

        public const string economySavePath = "/economy/save";

        public const string attackStartPath = "/attack/start";

        public const string attackEndPath = "/attack/end";

        public const string listAttacksPath = "/attack/list";
    }
}
