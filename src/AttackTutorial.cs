/*
 * Gives lazy access to the scene's instance through a static accessor, and holds a preference key
 * constant, tutorial GUI object references and a counter.
 */
using UnityEngine;

public class AttackTutorial : MonoBehaviour 
{
	const string attackTutorialPrefKey = "HAS_SEEN_ATTACK_TUTORIAL";
	private static AttackTutorial singleton;
	public static AttackTutorial GetSingleton()
	{
		if(singleton == null)
		{
			// The scene is searched only while the cached reference is null, so later calls reuse
			// the found instance.
			singleton = GameObject.FindObjectOfType<AttackTutorial>();	
		}
		
		return singleton;
	}

	public GameObject tutorialGuiBloker, tutorialGuiAmmoTip, tutorialGuiShipTip;
	
	int counter = 0;
	
	void Start () 
	{
		
	}
	
	public void AmmoSelected()
	{
	}
	
	public void AmmoLaunched()
	{
	}
}
