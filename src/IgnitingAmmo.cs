/*
 * On any collision, sets burning every Burnable on the Rooms or Pieces layers within 1.5 units
 * that it can see, spawns the hit effect and destroys itself.
 */
using UnityEngine;

public class IgnitingAmmo : MonoBehaviour
{
	public GameObject hitEffect;

	float radius = 1.5f;

	void Explode()
	{
		int layerMask = (1 << LayerMask.NameToLayer("Rooms")) | (1 << LayerMask.NameToLayer("Pieces"));
		foreach (Collider2D hit in Physics2D.OverlapCircleAll(transform.position, radius, layerMask))
		{
			var burnable = hit.GetComponent<Burnable>();
			if(burnable)
			{
				bool hasLineOfSight = true;
				// Only non-Burnable colliders on the ray block the line of sight, so burnables in
				// between do not shield the target.
				foreach (RaycastHit2D lineOfSightCheck in Physics2D.RaycastAll(transform.position, (burnable.transform.position - transform.position), Vector3.Distance(transform.position, burnable.transform.position), layerMask))
				{
					if (lineOfSightCheck.collider.gameObject.GetComponent<Burnable>() == null) {
						hasLineOfSight = false;
						break;
					}
				}
				if (hasLineOfSight) {
					burnable.StartBurning (0.06f);
				}
			}
		}

		GameObject newEffect = Instantiate(hitEffect);
		newEffect.transform.position = this.transform.position;
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		Explode ();
		Destroy(gameObject);
	}
}
