/*
 * Declares a MonoBehaviour whose Start and Update callbacks contain no statements.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreManager : MonoBehaviour 
{
	
	
	//----------------------------------------------------------------------------------------------
	// PUBLIC METHODS
	//----------------------------------------------------------------------------------------------
	void Start () 
	{
	
	}
	void Update () 
	{
	
	}
	
}
