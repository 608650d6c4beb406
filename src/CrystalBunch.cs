/*
 * Clickable crystal that, on its first mouse-up, notifies every ICrystalBunchPickHandler and
 * destroys itself; the flag blocks a second pickup before destruction completes.
 */
using UnityEngine;

public class CrystalBunch : InputObject
{
	private bool pickupable = true;

	protected override void DoOnMouseUp()
	{
		if (pickupable)
		{
			base.DoOnMouseUp();

			BroadcastToAllGameObjectsWithInterface<ICrystalBunchPickHandler>(delegate(ICrystalBunchPickHandler x, bool onChild)
				{
					x.OnCrystalBunchPickUp(this);
				});
			pickupable = false;
			FadeOut();
		}
	}

	void FadeOut()
	{
        Destroy(gameObject);
	}
}
