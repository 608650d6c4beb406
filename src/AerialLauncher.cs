/*
 * Moves this object down toward a height just above the tallest DestroyablePiece, and turns
 * pointer input into spawned ammo or troops taken from AttackInventory. SelectAmmo accepts a
 * config only when its useLauncher flag matches controlStyle, so Flick uses launcher ammo and Drop
 * uses the rest. In Flick style, BeginDrag records a start point, Drag previews a ballistic path
 * with the guides, and EndDrag spawns the ammo and gives it a velocity from the pull. In Drop
 * style, Tap spawns the unit where the pointer meets the z = 0 plane. Each spawn goes through
 * DoSpawn, then CheckAmmoAfterLaunch, which clears the selection once that type runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AerialLauncher : GameViewBehaviour, ISelectAmmoHandler {
    /// <summary>
    /// Markers placed along the predicted flight path during a drag; they are hidden whenever no
    /// drag is in progress.
    /// </summary>
    public List<Transform> guides;
    private AttackInventory.AmmoConfig selected;
    public float startSpeed;
    public float maxForce;
    public float minForce;
    public float minimumAimingAngle;
    public float maximumAimingAngle;
    /// <summary>
    /// Height this object is descending toward: the computed target plus random jitter of up to 0.4
    /// units either way.
    /// </summary>
    private float lastTarget = 0;
    /// <summary>
    /// Cached result of GetAltitude; it is static, so every launcher shares it.
    /// </summary>
    private static float targetAlt;
    public Transform launchPosition;
    public List<GameObject> enableWhenAmmoSelected;
    public RectTransform dropAreaTransform;
    public Transform cameraPanAnchor;
    public ControlStyle controlStyle = ControlStyle.Flick;
    public Transform dragTransform;
    public GUIText unitsDeployed;
    private string textCounter;
    /// <summary>
    /// Spawn tallies for GetStringCounter: index 0 stone, 1 fire ball, 2 warrior, 3 wizard, 4 yeti.
    /// </summary>
    private int[] ammoCounter = new int[5];

    public enum AmmoType {
        AMMO_STONE,
        AMMO_FIRE_BALL,
        WARRIOR,
        WIZARD,
        YETI,
        DRAGON,
        WHELP
    }

    public enum ControlStyle {
        Flick,
        Drop
    }

    private static float lastUpdated = Mathf.NegativeInfinity;

    /// <summary>
    /// Returns the highest DestroyablePiece y plus 15, never below 20: a top piece at y 10 gives
    /// 25, and one at y 3 gives 20. The scan runs at most once every 3 seconds of game time, and
    /// calls in between return the cached static value.
    /// </summary>
    private static float GetAltitude() {
        float time = Time.time;
        if (lastUpdated + 3 < time) { // Only update every 3 seconds at most
            lastUpdated = time;

            float maxHeight = 0f;
            foreach (DestroyablePiece ds in FindObjectsOfType<DestroyablePiece>()) {
                var pos = ds.transform.position;
                maxHeight = Mathf.Max(pos.y, maxHeight);
            }

            targetAlt = Mathf.Max(20, maxHeight + 15);
        }

        return targetAlt;
    }

    private void Start() {
        foreach (var obj in enableWhenAmmoSelected)
            obj.SetActive(false);
        foreach (var guide in guides)
            guide.gameObject.SetActive(false);
    }

    void Update() {
        float targetAlt = GetAltitude();
        float altitude = this.transform.position.y;
        // A new jittered goal is picked only when the object is more than 1 unit from the target
        // and the target has moved more than 0.8 from the previous goal, so small changes in the
        // tallest piece do not keep resetting it.
        if (Mathf.Abs(targetAlt - altitude) > 1 && Mathf.Abs(targetAlt - lastTarget) > 0.8f) {
            lastTarget = targetAlt + Random.Range(-0.4f, 0.4f);
        }
        // Movement only goes downward, at 1 unit per second, and is clamped so it stops exactly at
        // lastTarget; a goal above the object leaves it where it is. Example: starting at y 40
        // with a goal of 25, it settles after about 15 seconds.
        if (altitude > lastTarget) {
            altitude -= 1 * Time.deltaTime;
            altitude = Mathf.Max(lastTarget, altitude);
            var airplane_position = transform.position;
            airplane_position.y = altitude;
            transform.position = airplane_position;
        }

        //set dropAreaTransform size to box collider - but assume that the BoxCollider is centered at the sprite
        if (dropAreaTransform != null) {
            // Keeps the UI drop area the same width and height as the first child BoxCollider
            // found.
            dropAreaTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, GetComponentInChildren<BoxCollider>().size.x);
            dropAreaTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GetComponentInChildren<BoxCollider>().size.y);
        }
    }


    public void SelectAmmo(AmmoType type) {
        var cfg = AttackInventory.GetSingleton().GetAmmoConfig(type);
        // A config whose useLauncher flag does not fit the control style clears the selection and
        // hides the selection objects, and the camera pan is skipped.
        if (cfg.useLauncher != (controlStyle == ControlStyle.Flick)) {
            selected = null;
            foreach (var obj in enableWhenAmmoSelected)
                obj.SetActive(false);
            return;
        }

        selected = cfg;
        if (selected != null) {
            foreach (var obj in enableWhenAmmoSelected) {
                obj.SetActive(true);
            }
        }

        //Broadcast Pan to camera to station
        BroadcastToAllGameObjectsWithInterface<IPanCameraToTargetHandler>((x, y) => {
            x.OnMoveCameraToTarget(cameraPanAnchor.position);
        });
    }

    /// <summary>
    /// Spend runs before the editor check, so inventory is decremented whenever possible, and in
    /// the editor the prefab is instantiated even when Spend fails. Outside the editor it returns
    /// null when nothing is selected or none remain.
    /// </summary>
    private GameObject DoSpawn() {
        if (selected == null)
            return null;
        if (!AttackInventory.GetSingleton().Spend(selected.type) && !ConstructionSingleton.IS_EDITOR)
            return null;
        LoggingHelper.Logger.Log("ammo_spawned", new Dictionary<string, object> { { "type", selected.type } });
        return Instantiate(selected.ammoPrefab);
    }

    private void CheckAmmoAfterLaunch() {
        // Once the selected type has nothing left, a broadcast asks every handler to clear the
        // ammo selection.
        if (!AttackInventory.GetSingleton().CanSpawn(selected.type)) {
            BroadcastToAllGameObjectsWithInterface<ISelectAmmoHandler>((x, y) => {
                x.OnClearAmmoSelection();
            });
        }
    }

    /// <summary>
    /// Adds one to the selected type's slot and rebuilds the text with one CRLF-separated line per
    /// counted type; DRAGON and WHELP match no case and are not counted.
    /// </summary>
    private void GetStringCounter() {
        switch (selected.type) {
            case AmmoType.WARRIOR:
                ammoCounter[2]++;
                break;
            case AmmoType.WIZARD:
                ammoCounter[3]++;
                break;
            case AmmoType.YETI:
                ammoCounter[4]++;
                break;
            case AmmoType.AMMO_STONE:
                ammoCounter[0]++;
                break;
            case AmmoType.AMMO_FIRE_BALL:
                ammoCounter[1]++;
                break;
        }
        textCounter = "Warrior: " + ammoCounter[2] + "\r\n" +
                      "Wizard: " + ammoCounter[3] + "\r\n" +
                      "Yeti: " + ammoCounter[4] + "\r\n" +
                      "Stone: " + ammoCounter[0] + "\r\n" +
                      "FireBall: " + ammoCounter[1];
    }

    public void BeginDrag(BaseEventData eventData) {
        if (selected == null) {
            BroadcastToAllGameObjectsWithInterface<INoAmmoSelectedHandler>((x, y) => {
                x.OnNoAmmoSelected();
            });
            return;
        }
        // The screen start point and the launch position at this moment are kept so that Drag and
        // EndDrag can measure the pull against them.
        dragging = true;
        var pointer = (PointerEventData)eventData;
        dragStartPoint = pointer.position;
        dragStartWorldPoint = launchPosition.position;
        foreach (var guide in guides)
            guide.gameObject.SetActive(true);
        dragTransform.position = launchPosition.position;
    }

    public void Drag(BaseEventData eventData) {
        if (!dragging)
            return;
        var pointer = (PointerEventData)eventData;
        Vector3 v = pointer.position;
        Vector3 delta = v - dragStartPoint;
        float ratio = (float)Screen.width / (float)Screen.height;
        // Both axes end up divided by the screen width, since y / height / (width / height) equals
        // y / width, so the direction is kept and the length is in screen widths: on 1920x1080 a
        // pull of (192, 108) pixels becomes (0.1, 0.05625).
        delta = new Vector3(delta.x / Screen.width, delta.y / Screen.height / ratio, 0);

        // The launch direction is opposite to the pull, as with a slingshot.
        var norm = -delta.normalized;

        var angle = Vector2.Angle(norm, Vector2.right);
        // Vector2.Angle is unsigned, and the cross product's z equals minus norm.y, so directions
        // below horizontal get a negative angle. An angle outside the limits is replaced by the
        // unit vector at the nearer limit.
        if (Vector3.Cross(norm, Vector2.right).z > 0) angle = -angle;
        if (angle > maximumAimingAngle) {
            norm = new Vector2(Mathf.Cos(Mathf.Deg2Rad * maximumAimingAngle), Mathf.Sin(Mathf.Deg2Rad * maximumAimingAngle));
        } else if (angle < minimumAimingAngle) {
            norm = new Vector2(Mathf.Cos(Mathf.Deg2Rad * minimumAimingAngle), Mathf.Sin(Mathf.Deg2Rad * minimumAimingAngle));
        }

        // Speed is the pull length times maxForce times 10, clamped to the range minForce to
        // maxForce, then scaled by startSpeed. With maxForce 5 and minForce 1, a pull of 0.1
        // screen widths already gives the full 5, and a pull of 0.01 gives 0.5, which is raised to
        // 1. EndDrag repeats this formula, so the preview matches the launch.
        Vector3 force = norm * Mathf.Clamp(delta.magnitude * maxForce * 10, minForce, maxForce) * startSpeed;

        for (int i = 0; i < guides.Count; i++) {
            // Each guide sits at time i * 0.12 s on the path start + v t + 0.5 g t², where g is 2D
            // gravity times the prefab's Rigidbody2D gravityScale.
            float x = i * 0.12f;
            guides[i].position = dragStartWorldPoint + force * x + (Vector3)Physics2D.gravity * selected.ammoPrefab.GetComponent<Rigidbody2D>().gravityScale * 0.5f * x * x;
        }

        var ray = Camera.main.ScreenPointToRay(pointer.position);
        float dist;
        // The plane with normal -forward through the origin is z = 0; the pointer ray is
        // intersected with it so dragTransform follows the finger in world space.
        Plane xy = new Plane(-Vector3.forward, Vector3.zero);
        xy.Raycast(ray, out dist);
        var pos = ray.GetPoint(dist);
        pos.z = 0;
        dragTransform.position = pos;
    }

    public void EndDrag(BaseEventData eventData) {
        if (!dragging)
            return;
        dragging = false;
        var pointer = (PointerEventData)eventData;
        Vector3 v = pointer.position;
        Vector3 delta = v - dragStartPoint;
        float ratio = (float)Screen.width / (float)Screen.height;
        delta = new Vector3(delta.x / Screen.width, delta.y / Screen.height / ratio, 0);

        // Guides and dragTransform are reset before spawning, so they are restored even when
        // DoSpawn returns null.
        foreach (var guide in guides)
            guide.gameObject.SetActive(false);
        dragTransform.position = launchPosition.position;

        var ammo = DoSpawn();
        if (ammo == null)
            return;

        LoggingHelper.Logger.Log("ammo_launched", new Dictionary<string, object> { { "type", selected.type } });

        // The ammo starts where the drag began, the same point the guides were drawn from.
        ammo.transform.position = dragStartWorldPoint;

        var norm = -delta.normalized;

        var angle = Vector2.Angle(norm, Vector2.right);
        if (Vector3.Cross(norm, Vector2.right).z > 0) angle = -angle;
        if (angle > maximumAimingAngle) {
            norm = new Vector2(Mathf.Cos(Mathf.Deg2Rad * maximumAimingAngle), Mathf.Sin(Mathf.Deg2Rad * maximumAimingAngle));
        } else if (angle < minimumAimingAngle) {
            norm = new Vector2(Mathf.Cos(Mathf.Deg2Rad * minimumAimingAngle), Mathf.Sin(Mathf.Deg2Rad * minimumAimingAngle));
        }

        Vector3 force = norm * Mathf.Clamp(delta.magnitude * maxForce * 10, minForce, maxForce) * startSpeed;
        ammo.transform.GetComponent<Rigidbody2D>().velocity = force;

        AttackTutorial.GetSingleton().AmmoLaunched();

        if (selected.type == AmmoType.AMMO_FIRE_BALL) {  
            BroadcastToAllGameObjectsWithInterface<IPlaySoundHandler>((x, y) => {
                x.OnPlayWorldSoundEvent("fireball.launch", transform.position, 1);
            });
        } else if (selected.type == AmmoType.AMMO_STONE) {
            BroadcastToAllGameObjectsWithInterface<IPlaySoundHandler>((x, y) => {
                x.OnPlayWorldSoundEvent("stone.launch", transform.position, 1);
            });
        }

        // During the FireAtCastle tutorial step, the first and the third shot each complete an
        // objective; Tap shares the same counter.
        if (TutorialManager.tutorialState == TutorialManager.TutorialState.FireAtCastle) {
            tutorialShotsFired++;
            if (tutorialShotsFired == 1) {
                BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>((x, y) => {
                    x.OnTutorialObjectiveCompleted();
                });
            }
            else if (tutorialShotsFired == 3) {
                BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>((x, y) => {
                    x.OnTutorialObjectiveCompleted();
                });
            }
        }

        // Runs last, after every read of selected in this method.
        CheckAmmoAfterLaunch();
    }

    private Vector3 dragStartPoint;
    private Vector3 dragStartWorldPoint;
    private bool dragging = false;

    public void Tap(BaseEventData eventData) {
        // Touches that PinchZoom classed as a drag or pinch do not count as taps.
        if (PinchZoom.currentTouchIsDragOrPinch)
            return;
        if (selected == null)
            return;

        var pointer = (PointerEventData)eventData;

        var ray = Camera.main.ScreenPointToRay(pointer.position);

        float dist;
        Plane xy = new Plane(-Vector3.forward, Vector3.zero);
        xy.Raycast(ray, out dist);

        var pos = ray.GetPoint(dist);
        pos.z = 0;

        var soldier = DoSpawn();
        if (soldier == null)
            return;
        soldier.transform.position = pos;

        LoggingHelper.Logger.Log("troop_spawned", new Dictionary<string, object> { { "type", selected.type } });

        CheckAmmoAfterLaunch();

        // During the DeployTroops step only the first deployment completes an objective.
        if (TutorialManager.tutorialState == TutorialManager.TutorialState.DeployTroops) {
            tutorialShotsFired++;
            if (tutorialShotsFired == 1) {
                BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>((x, y) => {
                    x.OnTutorialObjectiveCompleted();
                });
            }
        }
    }

    /// <summary>
    /// Counts shots and deployments made during tutorial steps; nothing in this class resets it.
    /// </summary>
    private int tutorialShotsFired = 0;

    public void OnAmmoSelected(AmmoType ammoType) {
        SelectAmmo(ammoType);
    }

    /// <summary>
    /// Unlike the mismatch path in SelectAmmo, this also hides the guides.
    /// </summary>
    public void OnClearAmmoSelection() {
        selected = null;
        foreach (var obj in enableWhenAmmoSelected)
            obj.SetActive(false);
        foreach (var guide in guides)
            guide.gameObject.SetActive(false);
    }
}
