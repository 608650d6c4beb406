/*
 * Holds public level and xp values and offers a lazily found scene instance so other code can read
 * them; Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerManager : MonoBehaviour
{
    public int level;
    public int xp;


    static PlayerManager singleton;

    public static PlayerManager GetSingleton()
    {
        if (singleton == null)
        {
            singleton = FindObjectOfType<PlayerManager>();
        }
        return singleton;
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
