/*
 * Counts one resource's label toward its latest value. The first notification snaps the shown
 * number, later ones only move the target, and Update steps toward it each frame. An
 * insufficient-resource event fires an animator trigger when an animator exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIResourceLabel : GameViewBehaviour, IInsufficientResourceHandler, IResourceChangedHandler
{
    public GameViewData.Resource resource;

    public Text label;

    private bool firstValueReceived;

    private float currentValue;
    private float targetValue;

    public float maxDeltaPerSecond = 1f;

    private void Awake()
    {
        base.Awake();

        // Falls back to a Text on the same GameObject.
        if (label == null)
        {
            label = GetComponent<Text>();
        }
    }
    public bool AmIInterestedIn(GameViewData.Resource resource)
    {
        return resource == this.resource;
    }

    public void OnResourceChanged(GameViewData.Resource resource, float oldValue, float newValue, float minimumValue, float maximumValue)
    {
        this.targetValue = newValue;
        if (!firstValueReceived)
        {
            firstValueReceived = true;
            this.currentValue = this.targetValue;
        }
    }

    private void Update()
    {
        // Speed is in resource units per second with no range scaling: at 1 per second, going from
        // 10 to 15 takes five seconds.
        currentValue = Mathf.MoveTowards(currentValue, targetValue, maxDeltaPerSecond * Time.deltaTime);
        // Rounds the in-between value, so 12.6 shows as 13.
        label.text = string.Empty + Mathf.RoundToInt(currentValue);
    }

    public void OnInsufficientResource(GameViewData.Resource resourceType, float currentValue, float requiredValue)
    {
        if (this.animator != null)
        {
            this.animator.SetTrigger("insufficient");
        }
    }
}
