/*
 * Declares an empty MonoBehaviour component; attaching it adds no behaviour.
 */
using UnityEngine;

public class BlockingGUI : MonoBehaviour {

}
