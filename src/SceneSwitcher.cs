/*
 * Loads the scene named Init as soon as this component wakes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSwitcher : MonoBehaviour
{
    void Awake()
    {
        Application.LoadLevel("Init");
    }
}
