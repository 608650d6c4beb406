/*
 * On impact, deals damage once to every soldier within splashRadius, spawns a hit effect at the
 * impact point and destroys the ball.
 */
using UnityEngine;
using System.Collections.Generic;

public class FireBall : PosTargetAmmoBase
{
    [HideInInspector]
    public float damage;
    [HideInInspector]
    public float splashRadius;

    public GameObject hitEffectTemplate;

    protected override void OnHitTarget()
    {
        int soldierLayer = LayerMask.GetMask(new string[]{ "Soldier" });
        
        HashSet<SoldierBaseController> processedSoldiers = new HashSet<SoldierBaseController>();
        foreach (Collider2D hit in Physics2D.OverlapCircleAll(transform.position, splashRadius, soldierLayer))
        {
            // Colliders sit on a child of the soldier, so the controller is read from the parent.
            // The set makes sure a soldier with several colliders in range is hit only once.
            var soldier = hit.transform.parent.GetComponent<SoldierBaseController>();
            if(soldier != null && !processedSoldiers.Contains(soldier))
            {
                soldier.ApplyDamage(damage);
                processedSoldiers.Add(soldier);
            }
        }
        GameObject newEffect = GameObject.Instantiate(hitEffectTemplate);
        newEffect.transform.position = this.transform.position;

        Destroy(gameObject);
    }
}
