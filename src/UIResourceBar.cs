/*
 * Animates a fill bar toward the latest value of one resource. OnResourceChanged stores the target
 * and range, snapping to the first value so the bar does not grow from zero. Update moves toward
 * the target at a speed scaled to the range and sets the fill, the label and the capped sprite.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIResourceBar : GameViewBehaviour, IInsufficientResourceHandler, IResourceChangedHandler
{
    public GameViewData.Resource resource;

    public Image image;
    public Text label;

    /// <summary>
    /// The first notification sets currentValue directly; later ones only move the target.
    /// </summary>
    private bool firstValueReceived;

    private float currentValue;
    private float targetValue;
    private float minimumValue;
    private float maximumValue;

    public Image cappedSprite;

    public float maxDeltaPerSecond = 1f;

    private void Awake()
    {
        base.Awake();

        if (image == null)
        {
            image = GetComponent<Image>();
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
            this.currentValue = this.targetValue;
            firstValueReceived = true;
        }
        this.minimumValue = minimumValue;
        this.maximumValue = maximumValue;
    }

    public void OnInsufficientResource(GameViewData.Resource resourceType, float currentValue, float requiredValue)
    {
        if (this.animator != null)
        {
            this.animator.SetTrigger("insufficient");
        }
    }

    private void Update()
    {
        // Speed is a fraction of the full range per second: with range 0..1000 and
        // maxDeltaPerSecond 1, the value can move 1000 per second.
        currentValue = Mathf.MoveTowards(currentValue, targetValue, maxDeltaPerSecond * (maximumValue - minimumValue) * Time.deltaTime);
        // InverseLerp clamps to 0..1, so 250 in 0..1000 gives a fill of 0.25.
        image.fillAmount = Mathf.InverseLerp(minimumValue, maximumValue, currentValue);
        if (label != null)
        {
            label.text = string.Empty + Mathf.RoundToInt(currentValue);
        }

        if (cappedSprite != null)
        {
            // Shown only while the value is at or above the maximum.
            cappedSprite.enabled = currentValue >= maximumValue;
        }
    }
}
