/*
 * Fades an LED between on and off by driving the material's _Lerp property, where 0 means on and 1
 * means off. In play mode on an active object, one coroutine moves the value toward the latest
 * target at a random 8 to 10 units per second; otherwise the value is set at once. In the editor,
 * validation applies startsOn.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(BoxCollider), typeof(Rigidbody))]
public class LEDWorldControl : WorldControl
{
    [HideInInspector]
    [SerializeField]
    private bool isOn;

    [SerializeField]
    private bool startsOn;

    private bool animating;
    private float lerpValue = 1;
    private float lerpTarget;

    public bool IsOn
    {
        get
        {
            // The LED counts as on only once the fade has fully reached 0, so mid-fade it reports
            // off.
            return lerpValue == 0;
        }
    }

    public void TurnOff()
    {
        lerpTarget = 1;

        if (lerpValue == lerpTarget)
        {
            return;
        }

        if (!Application.isPlaying || !gameObject.activeInHierarchy)
        {
            ApplyPerMaterialProperty("_Lerp", 1);
            lerpValue = 1;
        }
        else
        {
            // The animating flag keeps a single coroutine running, and that coroutine reads
            // lerpTarget every frame, so a new target is picked up without a restart.
            if (!animating)
            {
                animating = true;
                StartCoroutine(AnimateLED());
            }
        }
    }

    public void TurnOn()
    {
        lerpTarget = 0;

        if (lerpValue == lerpTarget)
        {
            return;
        }

        if (!Application.isPlaying || !gameObject.activeInHierarchy)
        {
            ApplyPerMaterialProperty("_Lerp", 0);
            lerpValue = 0;
        }
        else
        {
            if (!animating)
            {
                animating = true;
                StartCoroutine(AnimateLED());
            }
        }
    }

    protected override void OnUserInterfaceDisable()
    {
        // Deactivation stops the fade coroutine, so a later toggle must be able to start a new one.
        animating = false;
    }

    protected override void OnUserInterfaceObjectValidate()
    {
        if (!Application.isPlaying)
        {
            // A kinematic body with no gravity keeps the required Rigidbody from moving the LED.
            if (rigidbody != null)
            {
                rigidbody.isKinematic = true;
                rigidbody.useGravity = false;
            }
            
            if (startsOn)
            {
                TurnOn();
            }
            else
            {
                TurnOff();
            }
        }
    }

    IEnumerator AnimateLED()
    {
        float speed = Random.Range(8f, 10f);

        while (true)
        {
            if (lerpValue == lerpTarget)
            {
                break;
            }

            lerpValue = Mathf.MoveTowards(lerpValue, lerpTarget, speed * Time.deltaTime);

            ApplyPerMaterialProperty("_Lerp", lerpValue);

            yield return null;
        }

        animating = false;
    }
}
