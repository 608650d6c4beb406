/*
 * Runs a physics stability test on the built castle. On the first Update it snapshots the pose of
 * every DestroyablePiece and ConnectionPoint. Once Start's settling delay calls StartValidation,
 * it checks each frame that nothing was destroyed, moved more than posErrorAllowed or turned more
 * than rotErrorAllowed. The first failure goes through ReportInvalid, which slows time, pans the
 * camera to the piece and later ends the test as failed; lasting secondsToWait ends it as passed
 * through ValidationDone. Both outcomes highlight the most stressed pieces and broadcast
 * OnValidationEnded, and the done flag makes the first outcome final.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class ConstructionValidator : GameViewBehaviour {

	public float posErrorAllowed;
	public float rotErrorAllowed;
	public double secondsToWait;
	public AnimationCurve timeScaleForValidation;
	/// <summary>
	/// Null until the first Update takes the snapshot, true while the test runs, and false after a
	/// failure.
	/// </summary>
	bool? valid = null;
    bool started = false;
    Vector3 worldErrorPos;
    float origAlpha;

    /// <summary>
    /// Fraction of secondsToWait passed in scaled time: 2.5 of 10 seconds gives 0.25. It can go a
    /// little above 1 on the frame that passes.
    /// </summary>
    public float progressDone;
    float evaluationStartedAt;

    static ConstructionValidator singleton;

    /// <summary>
    /// Caches the first instance found. Unity's null comparison also makes a destroyed instance
    /// trigger a new lookup, and null is returned when no instance exists.
    /// </summary>
    public static ConstructionValidator GetSingleton()
    {
        if(singleton == null)
        {
            singleton = FindObjectOfType<ConstructionValidator> ();
        }
        return singleton;
    }

	Dictionary<GameObject, Vector3> positions = new Dictionary<GameObject, Vector3> ();
	Dictionary<GameObject, Quaternion> rotations = new Dictionary<GameObject, Quaternion> ();

	List<DestroyablePiece> pieces = new List<DestroyablePiece> ();
	List<ConnectionPoint> points = new List<ConnectionPoint> ();

	double timeWaited = 0;


	bool done = false;

	/// <summary>
	/// Gravity is off during the settling delay so pieces stay at rest. The callback restores
	/// gravity and fixedDeltaTime before the timed test begins.
	/// </summary>
	void Start()
	{

        float realFixed = Time.fixedDeltaTime;
        var realGravity = Physics2D.gravity;
        Physics2D.gravity = Vector2.zero;

        DelayThenDo(3f * Time.timeScale, () =>
        {
            Physics2D.gravity = realGravity;
            Time.fixedDeltaTime = realFixed;
            Time.timeScale = timeScaleForValidation.Evaluate(0);
            evaluationStartedAt = Time.unscaledTime;
            StartValidation();
        });
    }
	
    /// <summary>
    /// Must run only once. A second call, or a GameObject that carries both a DestroyablePiece and
    /// a ConnectionPoint, makes Dictionary.Add throw on a duplicate key. Connection points store
    /// only a position, not a rotation.
    /// </summary>
    public void InitData()
    {
        pieces.AddRange(FindObjectsOfType<DestroyablePiece>());

        foreach (var piece in pieces)
        {
            positions.Add(piece.gameObject, piece.gameObject.transform.position);
            rotations.Add(piece.gameObject, piece.gameObject.transform.rotation);
        }

        points.AddRange(FindObjectsOfType<ConnectionPoint>());

        foreach (var point in points)
        {
            positions.Add(point.gameObject, point.gameObject.transform.position);
        }

        GUIViewController.GetSingleton().CenterCamera(false);
    }

    public void StartValidation()
    {
        started = true;
        BroadcastToAllGameObjectsWithInterface<IValidationHandler>((x, y) => x.OnValidationStarted(this));
    }

    void Update () 
	{
		// The snapshot is taken on the first frame, before the delayed StartValidation, so the
		// reference poses are the resting ones from before gravity returns.
		if (valid == null)
		{
			valid = true;
			InitData();
		}
		if (done || !started)
		{
			return;
		}
		// Time only accumulates while all physics is enabled, so pausing physics also pauses the
		// test.
		if (TogglePhysics.GetSingleton().allEnabled && valid == true) 
		{
			timeWaited += Time.deltaTime;
			progressDone = (float) (timeWaited / secondsToWait);
			// The curve is sampled on unscaled real time divided by secondsToWait, while
			// timeWaited grows with scaled deltaTime. The two drift apart whenever the curve sets
			// a time scale other than 1.
			Time.timeScale = timeScaleForValidation.Evaluate ((Time.unscaledTime-evaluationStartedAt)/(float)secondsToWait);

			foreach (var dPiece in pieces) 
			{
				// A destroyed Unity object compares equal to null, so a piece that broke away
				// fails the test with no camera target.
				if (dPiece == null) 
				{
					ReportInvalid (null);
					return;
				}
				if ((dPiece.gameObject.transform.position - positions [dPiece.gameObject]).magnitude > posErrorAllowed) 
				{
					ReportInvalid(dPiece.gameObject.transform);
					return;
				}
				if (Quaternion.Angle (dPiece.gameObject.transform.rotation, rotations [dPiece.gameObject]) > rotErrorAllowed) 
				{
					ReportInvalid(dPiece.gameObject.transform);
					return;
				}
			}
			foreach (var cPoint in points) 
			{
				if (cPoint == null) 
				{
					ReportInvalid (null);
					return;
				}
				if ((cPoint.gameObject.transform.position - positions [cPoint.gameObject]).magnitude > posErrorAllowed) 
				{
					ReportInvalid(cPoint.gameObject.transform);
					return;
				}
			}
			if (timeWaited >= secondsToWait)
			{
				ValidationDone ();
			}
		}
	}

    /// <summary>
    /// Static entry point other code can use to fail the test. It does nothing outside the VALIDATE
    /// view mode or when no validator exists.
    /// </summary>
    public static void MaybeReportInvalid(Transform errorTransform)
    {
        if(GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.VALIDATE)
        {
            var validator = GetSingleton();
            if (validator != null)
            {
                validator.ReportInvalid(errorTransform);
            }
        }
    }

	void ReportInvalid (Transform errorTransform)
	{
        // Keeps the first outcome final, so any later report is ignored.
        if (done)
        {
            return;
        }
        Time.timeScale = 0.2f;
        float realFixed = Time.fixedDeltaTime;
        // Scaling fixedDeltaTime by timeScale keeps the number of physics steps per real second
        // the same during slow motion: 0.02 becomes 0.004 at 0.2.
        Time.fixedDeltaTime = realFixed * Time.timeScale;

        valid = false;
        done = true;

        if (errorTransform != null)
        {
            worldErrorPos = errorTransform.position;
            BroadcastToAllGameObjectsWithInterface<IPanCameraToTargetHandler>((x, y) => x.OnPanCameraToTarget(errorTransform, new Vector3(0f, 0f, -40f)));
        }

        Debug.Log("validate failed!");
        // The delay passed here is 3 × 0.2 = 0.6. After it, normal time and the normal physics
        // step return, the weakest points are shown and the camera pan resets. Two delay units
        // later, the handlers learn that the test failed.
        DelayThenDo(3f * Time.timeScale, () =>
        {
            Time.timeScale = 1f;
            Time.fixedDeltaTime = realFixed;
            ShowWeakestPoints();

            BroadcastToAllGameObjectsWithInterface<IPanCameraToTargetHandler>((x, y) => x.OnResetCameraPan());

            DelayThenDo(2, () =>
            {
                BroadcastToAllGameObjectsWithInterface<IValidationHandler>((x, y) => x.OnValidationEnded(this, false));
            });
        });
    }

	void ValidationDone()
	{
		Time.timeScale = 1f;
		done = true;

        ShowWeakestPoints();
        BroadcastToAllGameObjectsWithInterface<IValidationHandler>((x, y) => x.OnValidationEnded(this, true));
    }

    void ShowWeakestPoints()
    {
        // Highlights the three pieces with the highest stress; a scene with fewer pieces gets
        // fewer highlights.
        IOrderedEnumerable<ConstructionPiece> sorted = new List<ConstructionPiece>(FindObjectsOfType<ConstructionPiece>()).OrderByDescending(piece => piece.GetStressLevel());

        foreach (var weakest in sorted.Take(3))
        {
            float stressLevel = weakest.GetStressLevel();
            weakest.ShowStressLevel(stressLevel);
        }
    }

	public void ClickedBack()
	{
		GUIViewController.GetSingleton ().ToBuild ();
	}

	public void ClickedConfirm()
	{
        SaveGameStateManager.GetSingleton ().OnCastleChanged(true);
        SaveGameStateManager.GetSingleton().OnEconomyChanged(true);
		StaticGameUtility.useSketch = false;
		GUIViewController.GetSingleton ().ToMain ();
	}

	void OnDestroy()
	{
		base.OnDestroy ();
		// Restores normal speed, so leaving in the middle of a test does not keep the curve's time
		// scale or the slow-motion scale.
		Time.timeScale = 1;
	}
}
