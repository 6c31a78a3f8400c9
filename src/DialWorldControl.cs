/*
 * Makes a world object behave as a dial that steps through named angles and animates its local Z
 * rotation, or Y when rotateOnY is set. Mouse clicks and SetDialPosition move the index, play the
 * dial sound and start DialRotationAnimation. The animating flag makes both ignore new moves until
 * the rotation settles. Outside play mode, validation snaps the transform straight to the current
 * angle.
 */
using UnityEngine;
using System.Collections;
using System;

public class DialWorldControl : WorldControl
{
    [SerializeField]
    WorldControlInteractionScript onInteractionHandler;

    /// <summary>
    /// Index into dialPositions. It is serialized so the editor can choose the starting angle.
    /// </summary>
    [SerializeField]
    int currentDialPosition = 0;
    public int CurrentDialPosition
    {
        get { return currentDialPosition; }
    }

    [SerializeField]
    DialPosition[] dialPositions;

    [SerializeField]
    bool rotateOnY = false;

    /// <summary>
    /// True while DialRotationAnimation runs; input and SetDialPosition check it to refuse
    /// overlapping moves.
    /// </summary>
    bool animating = false;

    [Serializable]
    class DialPosition
    {
        public string Name;
        public float Rotation;
    }

    /// <summary>
    /// Smoothing time passed to SmoothDampAngle; smaller values turn the dial faster.
    /// </summary>
    [SerializeField]
    float speedModifier = 0.12f;

    [SerializeField]
    float minimumSpeed = 0.05f;

    /// <summary>
    /// Distance in degrees from the target at which the animation stops and snaps to the exact
    /// angle.
    /// </summary>
    [SerializeField]
	float minimumDelta = 1.5f;
 
	protected override void OnWorldControlStart()
    {
        //Get the main interaction handler/script from the same object
        onInteractionHandler = GetComponent<WorldControlInteractionScript>();
    }

    /// <summary>
    /// Works only outside play mode.
    /// </summary>
    protected override void OnUserInterfaceObjectValidate()
    {
        if (Application.isPlaying)
        {
            return;
        }

        if (dialPositions == null)
        {
            return;
        }

        // The clamp allows an index equal to the array length, and the check below then leaves the
        // rotation unchanged.
        currentDialPosition = Mathf.Clamp(currentDialPosition, 0, dialPositions.Length);

        if (currentDialPosition < dialPositions.Length)
        {
            DialPosition dial = dialPositions[currentDialPosition];

            Vector3 currentRotation = this.transform.localRotation.eulerAngles;

            if (rotateOnY)
            {
                this.transform.localRotation = Quaternion.Euler(currentRotation.x, dial.Rotation, currentRotation.z);
            }
            else
            {
                this.transform.localRotation = Quaternion.Euler(currentRotation.x, currentRotation.y, dial.Rotation);   
            }
        }
    }

    /// <summary>
    /// Returns true only when the clamped index differs from the current one and an animation
    /// starts. Out-of-range input clamps to the nearest end, so 7 on a four-position dial becomes
    /// 3. The interaction handler is not notified.
    /// </summary>
    public bool SetDialPosition(int position)
    {
        if (dialPositions == null)
        {
            return false;
        }

        if (animating)
        {
            return false;
        }

        int previousPosition = currentDialPosition;

        currentDialPosition = Mathf.Clamp(position, 0, dialPositions.Length - 1);

        if (previousPosition != currentDialPosition)
        {
            DialPosition dial = dialPositions[currentDialPosition];

            UserInterfaceManager.PlayWorldDialSoundEffect();

            StartCoroutine(DialRotationAnimation(dial));

            return true;
        }

        return false;
    }

    /// <summary>
    /// Moves the dial one step per click; the interaction handler hears of it only when the index
    /// actually changed.
    /// </summary>
    protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
    {
        if (dialPositions == null)
        {
            return;
        }

        if (animating)
        {
            return;
        }

        int previousPosition = currentDialPosition;


        // A two-position dial toggles on any button, so it works like a switch.
        if (dialPositions.Length == 2)
        {
            currentDialPosition = currentDialPosition == 0 ? 1 : 0;
        }
        else
        {
            // Left click steps down and right click steps up, and neither passes the ends; a click
            // at the end does nothing.
            if (inputState.LeftMouseButton)
            {
                currentDialPosition = Mathf.Max(0, currentDialPosition - 1);
            }
            else if (inputState.RightMouseButton)
            {
                currentDialPosition = Mathf.Min(dialPositions.Length - 1, currentDialPosition + 1);
            }
        }

        if (currentDialPosition != previousPosition)
        {            
            if (onInteractionHandler != null)
            {
                onInteractionHandler.OnInteraction(this, inputState, null);
            }

            DialPosition dial = dialPositions[currentDialPosition];

            UserInterfaceManager.PlayWorldDialSoundEffect();

            StartCoroutine(DialRotationAnimation(dial));
        }
    }

    public bool IsAnimating
    {
        get { return animating; }
    }

    /// <summary>
    /// Eases the chosen axis toward the target angle, one SmoothDampAngle step per frame. The other
    /// axes keep their starting values.
    /// </summary>
    IEnumerator DialRotationAnimation(DialPosition targetDialPosition)
    {
        animating = true;
       
        //I want to look at a reading from the current rotation, animate somehow to the new rotation

        //Because they're dials, I'll start with the z rotation

        Vector3 currentRotation = this.transform.localEulerAngles;

        Vector3 targetRotation = new Vector3(currentRotation.x, currentRotation.y, targetDialPosition.Rotation);

        if (rotateOnY)
        {
            targetRotation = new Vector3(currentRotation.x, targetDialPosition.Rotation, currentRotation.z);
        }

        float zv = currentRotation.z;

        if (rotateOnY)
        {
            zv = currentRotation.y;
        }

        float velocity = 0;

        while (true)
        {
			float oldZV = zv;

            if (rotateOnY)
            {
                zv = Mathf.SmoothDampAngle(zv, targetRotation.y, ref velocity, speedModifier);
            }
            else
            {
                zv = Mathf.SmoothDampAngle(zv, targetRotation.z, ref velocity, speedModifier);
            }

			// When a frame moves no more than minimumSpeed degrees, the angle is pushed on by
			// minimumSpeed so the loop keeps progressing.
			if (Mathf.Abs(oldZV - zv) <= minimumSpeed)
			{
				zv += minimumSpeed;
			}

            Vector3 workingRotation = currentRotation;
            if (rotateOnY)
            {
                workingRotation.y = zv;
            }
            else
            {
                workingRotation.z = zv;
            }

            this.transform.localRotation = Quaternion.Euler( workingRotation );

            yield return null;

            // The distance is checked after the frame has been shown. For example, easing from 0
            // to 90 stops once within 1.5 degrees.
            float delta = Mathf.Abs(Mathf.DeltaAngle(zv, targetRotation.z));
            if (rotateOnY)
            {
                delta = Mathf.Abs(Mathf.DeltaAngle(zv, targetRotation.y));
            }
            if (delta <= minimumDelta)
            {
                break;
            }
        }

        // Snaps to the exact target so the final angle does not depend on where the easing
        // stopped.
        this.transform.localRotation = Quaternion.Euler(targetRotation);

        animating = false;

        yield break;
    }
}
