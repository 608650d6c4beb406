/*
 * Scales the main strength of the attached WindZone every frame by a shared static multiplier,
 * keeping the strength read at Start as the base.
 */
using UnityEngine;

public class WindZoneAdjuster : GameViewBehaviour
{
    /// <summary>
    /// Starts at 0, so the wind stays off until some code raises it.
    /// </summary>
    public static float windPowerMultiplier = 0f;

    WindZone wz;
    float realPower;

    void Start()
    {
        wz = GetComponent<WindZone>();
        realPower = wz.windMain;
    }

    void Update()
    {
        wz.windMain = realPower * windPowerMultiplier;
    }
}
