/*
 * Fire for a DestroyablePiece that deals damage over time and can spread through connection
 * points. While burning, each physics step deals burnDamage per second as structural damage. After
 * more than one second it tries each connection point, or that point's primary point, once; a
 * neighbour catches fire with roughly this fire's spread factor as its chance and gets a quarter
 * of that factor. If a tried neighbour is still not burning, another try is allowed a second
 * later. The fire effect follows the piece and is left to fade when the piece is destroyed.
 */
using UnityEngine;

[RequireComponent(typeof(DestroyablePiece))]
public class Burnable : MonoBehaviour {

    private const float startSpreadFactor = 0.06f;
    public float burnDamage = 1.5f;

    public GameObject burningEffectPrefab;

    private float spreadFactor;

    private DestroyablePiece piece;
    private bool burning;
    private float sinceSpreadTick;
    private bool spread;

    private GameObject burningEffect;
	
    void Start()
    {
        piece = GetComponent<DestroyablePiece>();
    }

    void FixedUpdate()
    {
        if (burning)
        {
            sinceSpreadTick += Time.fixedDeltaTime;
            // Example: burnDamage 1.5 with a fixedDeltaTime of 0.02 deals 0.03 per step, or 1.5
            // per second.
            piece.HitDamage(Time.fixedDeltaTime * burnDamage, true);
            if (!spread && sinceSpreadTick > 1f)
            {
                spread = true;
                // The timer restarts, so the next spread try needs more than another second.
                sinceSpreadTick = 0f;
                foreach (ConnectionPoint cp in piece.GetPoints())
                {
                    if (cp.primaryPoint != null)
                    {
                        MaybeSetFire(cp.primaryPoint);
                    }
                    else
                    {
                        MaybeSetFire(cp);
                    }
                }
            }
        }
        if (burningEffect)
        {
            burningEffect.transform.position = this.transform.position;
            burningEffect.transform.rotation = this.transform.rotation;
        }
    }

    private void MaybeSetFire(ConnectionPoint cp)
    {
        if (cp == null)
        {
            return;
        }
        // If any live piece on the point lacks Burnable, the whole point is skipped and none of
        // its pieces are tried.
        foreach (ConstructionPiece cs in cp.pieces)
        {
            if (!cs)
            {
                continue;
            }
            if (cs.GetComponent<Burnable>() == null)
            {
                return;
            }
        }
        foreach (ConstructionPiece cs in cp.pieces)
        {
            if (!cs)
            {
                continue;
            }
            Burnable burnable = cs.GetComponent<Burnable>();
            TrySetFire(burnable);
        }
        // Bodies joined through joints under the point are tried as well.
        foreach (BreakableBuildingJointController bjc in cp.GetComponentsInChildren<BreakableBuildingJointController>())
        {
            if (bjc.controlledJoint.connectedBody == null)
            {
                continue;
            }
            Burnable burnable = bjc.controlledJoint.connectedBody.GetComponent<Burnable>();
            TrySetFire(burnable);
            
        }
    }

    private void TrySetFire(Burnable burnable)
    {
        if (burnable)
        {
            // The chance is about spreadFactor: 0.06 gives 6%, and the next generation gets 0.015,
            // then 0.00375.
            if (UnityEngine.Random.Range(0f, 1f) > 1f - spreadFactor)
            {
                burnable.StartBurning(spreadFactor * 0.25f);
            }
            // A neighbour that is still not burning allows another spread attempt later.
            if (!burnable.burning)
            {
                spread = false;
            }
        }
    }

    public void StartBurning(float factor = startSpreadFactor)
    {
        // Later calls have no effect, and the first spread factor is kept.
        if (!burning)
        {
            spreadFactor = factor;
            burning = true;
            burningEffect = GameObject.Instantiate(burningEffectPrefab);
            burningEffect.transform.position = this.transform.position;
            burningEffect.transform.rotation = this.transform.rotation;
        }
    }

    private void OnDestroy()
    {
        if (burningEffect != null)
        {
            // The effect gets a Lifetime of 5 and its emitters are stopped, so particles already
            // emitted can finish instead of vanishing with the piece.
            Lifetime l = burningEffect.AddComponent<Lifetime>();
            l.lifetime = 5f;
            foreach (ParticleSystem ps in burningEffect.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Stop();
            }
        }
    }
}
