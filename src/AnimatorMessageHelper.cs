/*
 * Public methods set bool parameters on the inherited animator, either by a name passed in or by
 * the name stored in parameter1.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AnimatorMessageHelper : GameViewBehaviour {
	public string parameter1; 
	
	public void SetBoolOn(string parameter)
	{
		animator.SetBool(parameter, true);
	}
	
	
	public void SetBoolOff(string parameter)
	{
		animator.SetBool(parameter, false);
	}

	public void SetBool1(bool isOn)
	{
		animator.SetBool(parameter1, isOn);
	}



}
