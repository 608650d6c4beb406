using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Change some basic properties for warrior
/// </summary>
public class WarriorController : WalkingSoldierController {
	// Use this for initialization
	new protected void Start () {
		base.Start();
		range = attackRange;
	}
}
