/*
 * Drives a menu button made of a label child and faded background children. SetText, also reached
 * through a registered string data handler, pushes text into the label and can hide or show the
 * whole button when the text is blank. Each Update fades the non-label children toward full or
 * reduced alpha depending on hover. FlashButton starts a coroutine that pulses those children
 * between 0.5 and 1 alpha until hovered or until an optional timeout, and while isFlashing is set
 * the hover fade is suspended. The child list is looked up once, on first use, and shared by both
 * paths.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class ButtonViewControl : ViewControl
{
	public ButtonViewControl() { }

	[SerializeField] bool disableAnimationsWhenBlank = false;

    [Multiline]
    public string Text = "Button";

    LabelViewControl newLabelViewControl;
    FrameViewControl backgroundFrameViewControl;

    bool isFlashing = false;
    float flashDuration;

    TextureViewControl backgroundTextureViewControl;

    // PUBLIC METHODS


    public LabelViewControl Label
    {
        get { return newLabelViewControl; }
    }

    public FrameViewControl Frame
    {
        get
        {
            if (backgroundFrameViewControl == null)
            {
                backgroundFrameViewControl = transform.Find("FrameViewControl").GetComponent<FrameViewControl>();
            }
            return backgroundFrameViewControl;
        }
    }

    /// <summary>
    /// A non-positive duration, including the default -1, means the flash runs until the pointer
    /// hovers the button.
    /// </summary>
    public void FlashButton(float duration = -1f)
    {
        if (isFlashing)
        {
            return;
        }

        // Unity cannot start a coroutine on an inactive GameObject, so the call is dropped.
        if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
        {
            return;
        }

        flashDuration = duration;

        if (flashDuration > 0f)
        {
            // Stored as an absolute end time: duration 2 at Time.time 10 gives 12.
            flashDuration = Time.time + duration;
        }
        isFlashing = true;

        StartCoroutine(DoButtonFlash());
    }

    IEnumerator DoButtonFlash()
    {
        if (cachedChildren == null)
        {
            cachedChildren = GetComponentsInChildren<ViewControl>();
        }

        bool flashUp = true;

        // Timed flashes pulse 2.5 times faster than open-ended ones.
        float speed = flashDuration > 0f ? 2.5f : 1f;

        while (true)
        {
            if (IsMouseOver)
            {
                break;
            }

            if (flashDuration > 0f && Time.time >= flashDuration)
            {
                break;
            }

            // One flashUp flag is shared by every child, so whichever child is checked last in a
            // pass decides the next direction.
            for (int i = 0; i < cachedChildren.Length; ++i)
            {
                if (cachedChildren[i] is LabelViewControl)
                {
                    continue;
                }

                if (flashUp)
                {
                    cachedChildren[i].Fade(speed * Time.deltaTime, 0.5f, 1f);
                }
                else
                {
                    cachedChildren[i].Fade(-speed * Time.deltaTime, 0.5f, 1f);
                }

                // The direction flips only when a child's MaterialBlockAlpha equals exactly 1 or
                // 0.5.
                if (cachedChildren[i].MaterialBlockAlpha == 1f)
                {
                    flashUp = false;
                }
                else if (cachedChildren[i].MaterialBlockAlpha == 0.5f)
                {
                    flashUp = true;
                }
            }

            yield return null;
        }

        isFlashing = false;
    }

    /// <summary>
    /// Updates the text control that makes up the crux of this menu item.
    /// </summary>
    public void SetText(string text)
    {
        // The label is only looked up and rewritten when the text differs.
        if (text != Text)
        {
            Text = text;

            if (newLabelViewControl == null)
            {
                newLabelViewControl = GetComponentInChildren<LabelViewControl>();
            }

            newLabelViewControl.Text = text;
        }

        // Runs on every call, even when the text is unchanged; a hidden button becomes active
        // again on the next non-empty text.
        if (disableAnimationsWhenBlank && string.IsNullOrEmpty(text) && gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
        else if (disableAnimationsWhenBlank && !string.IsNullOrEmpty(text) && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

	public override void OnViewControlValidate ()
	{
        // Finds the label by the child name "LabelViewControl", so inspector edits to Text show up
        // in the label.
        if (newLabelViewControl == null)
        {
            newLabelViewControl = transform.Find("LabelViewControl").GetComponent<LabelViewControl>();
        }
        if (newLabelViewControl != null)
        {
            newLabelViewControl.Text = Text;
        }
	}

    public override void OnViewControlStart()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (newLabelViewControl == null)
        {
            newLabelViewControl = transform.Find("LabelViewControl").GetComponent<LabelViewControl>();
        }
        // Always looks the frame up again, replacing anything cached earlier by the Frame
        // property.
        backgroundFrameViewControl = transform.Find("FrameViewControl").GetComponent<FrameViewControl>();
    }

    public override void OnViewControlUpdate()
    {
        if (!ViewControl.IsGamePlaying)
        {
            return;
        }

        if (cachedChildren == null)
        {
            cachedChildren = GetComponentsInChildren<ViewControl>();
        }

        for (int i = 0; i < cachedChildren.Length; ++i)
        {
            if (cachedChildren[i] is LabelViewControl)
            {
                continue;
            }

            // While a flash is running, its coroutine owns the fading and the hover fade is
            // skipped.
            if (!isFlashing)
            {
                if (IsMouseOver)
                {
                    // Hovered children fade up at 3.5 per second, with 0.9 as the upper bound.
                    cachedChildren[i].Fade(3.5f * Time.deltaTime, float.NaN, 0.9f);
                }
                else
                {
                    cachedChildren[i].Fade(-3.5f * Time.deltaTime, float.NaN, 0.9f);
                }
            }
        }
    }

    public override void OnViewControlEnable()
    {
        // Deactivating the GameObject stops its coroutines before DoButtonFlash reaches its own
        // reset, so the flag is cleared here to let FlashButton run again.
        isFlashing = false;

        if (cachedChildren == null)
        {
            return;
        }

        for (int i = 0; i < cachedChildren.Length; ++i)
        {
            if (cachedChildren[i] is LabelViewControl)
            {
                continue;
            }

            // A very large negative step, not scaled to one frame like the hover fade; if
            // Time.deltaTime is zero the step becomes zero.
            cachedChildren[i].Fade(float.MinValue * Time.deltaTime, float.NaN, 0.9f);
        }
    }

	public override void OnRegisterWorldControlDataProvider (string dataName, IDataDelegateHandler worldControl)
	{
        // Incoming string values for dataName are routed through SetText.
        worldControl.RegisterViewControlForData<string>(dataName, (string x) => { SetText(x); });
	}

    /// <summary>
    /// Filled once by Update or DoButtonFlash with GetComponentsInChildren, which includes this
    /// component itself and skips inactive children; controls added later are not picked up.
    /// </summary>
    ViewControl[] cachedChildren;
}
