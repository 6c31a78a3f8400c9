/*
 * Animates a needle or slider toward a target value. SetTargetValue clamps the target to 0 through
 * overloadCap and randomizes the smoothing time. Each frame update eases currentValue toward the
 * target with SmoothDamp, and UpdateGauge maps the value to a rotation or a position. Mouse
 * presses are forwarded to the interaction script on the same object only while the gauge is at
 * rest.
 */
using UnityEngine;

public class GaugeWorldControl : WorldControl
{
    [SerializeField]
    private float lowAngle;

    [SerializeField]
    private float highAngle = 90;

    [Range(0, 1.5f)]
    [SerializeField]
    private float currentValue;

    [SerializeField]
    private Vector3 rotationVector;

    [SerializeField]
    private bool translate;

    [SerializeField]
    private Vector3 translateOrigin;

    [SerializeField]
    private bool setOriginAsCurrent;

    [SerializeField]
    private bool disableLogic;

    [SerializeField]
    private WorldControlInteractionScript interactionHandler;
    
    public float CurrentValue
    {
        get
        {
            return currentValue;
        }
    }

    protected override void OnUserInterfaceObjectValidate()
    {
        if (setOriginAsCurrent)
        {
            setOriginAsCurrent = false;
            translateOrigin = transform.localPosition;
        }

        UpdateGauge();
    }

    protected override void OnWorldControlStart()
    {
        interactionHandler = GetComponent<WorldControlInteractionScript>();
    }

    float targetValue;
    float velocity = 0;

    [Range(1.0f, 2.0f)]
    [SerializeField]
    private float overloadCap = 1;

    [SerializeField]
    private float adjustmentSpeed = 1;

    float updateTime = 1;
    protected override void OnUserInterfaceObjectUpdate()
    {
        if (currentValue != targetValue)
        {
            // Snapping lets the exact equality checks here and in the mouse handler become true,
            // since SmoothDamp alone only approaches the target.
            if (Mathf.Abs(currentValue - targetValue) <= 0.005f)
            {
                currentValue = targetValue;
            }
            else
            {
                currentValue = Mathf.SmoothDamp(currentValue, targetValue, ref velocity, updateTime);
            }
            UpdateGauge();
        }
    }

    void UpdateGauge()
    {
        if (disableLogic)
        {
            return;
        }

        if (translate)
        {
            // In translate mode the angles act as distances along rotationVector from the origin,
            // e.g. lowAngle 0, highAngle 90 and value 0.5 place it 45 times rotationVector past
            // the origin.
            Vector3 low = translateOrigin - (rotationVector * (lowAngle));
            Vector3 high = translateOrigin + (rotationVector * (highAngle));
            transform.localPosition = Vector3.Lerp(low, high, currentValue);
        }
        else
        {
            float angle = Mathf.Lerp(lowAngle, highAngle, currentValue);

            // Values above 1 add overload rotation past highAngle: with lowAngle 0, highAngle 90
            // and overloadCap 1.5, value 1.25 gives 90 plus Lerp(0, 45, 0.5), which is 112.5.
            if (currentValue > 1)
            {
                float diff = overloadCap - 1;
                angle += Mathf.Lerp(0, highAngle * diff, (currentValue - 1) / diff);
            }

            transform.localEulerAngles = rotationVector * angle;
        }
    }

    public void SetTargetValue(float target)
    {
        target = Mathf.Clamp(target, 0, overloadCap);
        // The smoothing time varies randomly between 0.9 and 1.1 times adjustmentSpeed on each new
        // target.
        updateTime = Random.Range(0.9f, 1.1f) * adjustmentSpeed;
        targetValue = target;
    }

    protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
    {
        if (currentValue != targetValue)
        {
            return;
        }

        if (interactionHandler != null)
        {
            interactionHandler.OnInteraction(this, inputState, null);
        }
    }
}
