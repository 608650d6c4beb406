// Small replacement for iTween's RotateTo, written for this project (not the original): turns an object to the given angles over time.
using UnityEngine;

public class iTween : MonoBehaviour
{
    private Quaternion from;
    private Quaternion to;
    private float duration;
    private float elapsed;
    private bool finished;

    // Turns target to the world euler angles over time seconds, replacing a turn already running on it.
    public static void RotateTo(GameObject target, Vector3 rotation, float time)
    {
        iTween tween = null;
        foreach (iTween t in target.GetComponents<iTween>())
        {
            if (!t.finished)
            {
                tween = t;
                break;
            }
        }
        if (tween == null)
            tween = target.AddComponent<iTween>();
        tween.from = target.transform.rotation;
        tween.to = Quaternion.Euler(rotation);
        tween.duration = time;
        tween.elapsed = 0f;
    }

    void Update()
    {
        if (finished)
            return;
        elapsed += Time.deltaTime;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        transform.rotation = Quaternion.Slerp(from, to, t);
        if (t >= 1f)
        {
            finished = true;
            Destroy(this);
        }
    }
}
