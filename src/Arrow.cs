/*
 * Keeps a physics arrow pointed along its flight path. On its first collision it damages any
 * soldier it struck and removes itself.
 */
using UnityEngine;

public class Arrow : MonoBehaviour
{
    [HideInInspector]
    public float damage;

    bool hit;

    void Start () 
    {
        // Orients the arrow before its first rendered frame instead of waiting for the first
        // physics step.
        FixedUpdate();
    }

    void FixedUpdate()
    {
        var currentVelocity = GetComponent<Rigidbody2D>().velocity;
        var invert = false;
        if(currentVelocity.x > 0)
        {
            invert = true;
            currentVelocity.y *= -1;
        }
        var adjustedDirection = Quaternion.LookRotation(currentVelocity).eulerAngles;
        float inversionCorrection = invert ? 180 : 0;
        // Rotating by the difference from the current z angle leaves z equal to the computed pitch
        // plus the 180 correction.
        transform.Rotate(0, 0, adjustedDirection.x - transform.rotation.eulerAngles.z + inversionCorrection);
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        // Destroy is deferred to frame end, so this flag stops a second contact in the same frame
        // from dealing damage again.
        if(hit)
        {
            return;
        }
            
        var troop = col.gameObject.GetComponent<SoldierBaseController>();
        if (troop != null)
        {
            troop.ApplyDamage(damage);
        }

        hit = true;    
        Destroy(gameObject);            
    }
}
