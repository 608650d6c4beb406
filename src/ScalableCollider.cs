/*
 * Sets a box collider's height, 3D or 2D, to a multiple of its height at Awake.
 */
using UnityEngine;

public class ScalableCollider : GameViewBehaviour
{
	public BoxCollider collider;

	public BoxCollider2D collider2D;

	private float initialLength;
	
	private void Awake()
	{
		base.Awake();
        if (this.collider != null)
        {
            this.initialLength = this.collider.size.y;
        }
        if (this.collider2D != null)
        {
            // If both colliders are set, the 2D height becomes the base for both.
            this.initialLength = this.collider2D.size.y;
        }
	}
	
	public void SetLength(float length)
	{
        if (this.collider != null)
		{
			Vector3 size = this.collider.size;
			// For example, an initial height of 1 and length 4 give a height of 4. Before Awake
			// the base height is 0.
			size.y = length * this.initialLength;
			this.collider.size = size;
		}
		if (this.collider2D != null)
        {
            Vector2 size = this.collider2D.size;
			size.y = length * this.initialLength;
			this.collider2D.size = size;
		}
	}
}
