/*
 * Flies a dragon that dives at the first room or piece found below a wide horizontal sweep. On
 * contact it climbs back to a point above its spawn and rests for attackTime before choosing
 * again. Update steers with forces and turns the graphics toward the target, while
 * OnCollisionEnter2D switches to the rest state.
 */
using UnityEngine;

public class DragonController : SoldierBaseController
{
    private Vector3? currentTarget;

    private Vector3 startPos;
    private Rigidbody2D rigid;
    private float resetAt = 0;
    private bool resting;

    public GameObject graphics;

    protected void Start()
    {
        base.Start();

        // Rest point 30 units above the spawn position.
        startPos = transform.position + new Vector3(0, 30);
        rigid = GetComponent<Rigidbody2D>();
        animator = GetComponentInChildren<Animator>();
    }

    protected void Update()
    {
        base.Update();

        animator.SetFloat("hSpeed", rigid.velocity.magnitude);

        if(resting && Time.time > resetAt)
        {
            currentTarget = null;
            resting = false;
        }

        if( !currentTarget.HasValue && Time.time > resetAt )
        {
            int layerMask = (1 << LayerMask.NameToLayer("Rooms")) | (1 << LayerMask.NameToLayer("Pieces"));

            // Sweeps a box 1000 wide and 1 high, starting at y = 200, 200 units down onto the
            // Rooms and Pieces layers.
            var hitInfo = Physics2D.BoxCast(new Vector2(0, 200), new Vector2(1000, 1), 0, -Vector2.up, 200, layerMask);

            currentTarget = (Vector3)hitInfo.point;
        }

        Vector3 lookDirectionTarget;
        if( currentTarget.HasValue)
        {
            var diff = currentTarget.Value - transform.position;
            lookDirectionTarget = diff;

            if (rigid.velocity.magnitude < movementSpeed)
            {
                // Axes where the velocity points away from the target get eight times the force,
                // so the dragon turns back quickly.
                var xUpgrade = Mathf.Sign(rigid.velocity.x) != Mathf.Sign(diff.x) ? 8f : 1f;
                var yUpgrade = Mathf.Sign(rigid.velocity.y) != Mathf.Sign(diff.y) ? 8f : 1f;

                Vector3 force = new Vector3(diff.x * xUpgrade, diff.y * yUpgrade) * 12.0f;
                rigid.AddForce(force);
            }
        } else {
            lookDirectionTarget = rigid.velocity;
        }

        // Turns the graphics toward the look direction by at most 5 radians per second.
        float step = 5 * Time.deltaTime;
        Vector3 rotation = Vector3.RotateTowards(graphics.transform.forward, lookDirectionTarget, step, 0);
        graphics.transform.rotation = Quaternion.LookRotation(rotation);
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        // Only the first contact while pursuing a target starts a rest.
        if(!resting && currentTarget.HasValue && Time.time > resetAt)
        {
            currentTarget = startPos;
            resetAt = Time.time + attackTime;
            resting = true;
        }
    }
}
