/*
 * Declares an empty MonoBehaviour with no fields, messages or behaviour.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{

}
