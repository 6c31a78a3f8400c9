/*
 * A physical in-scene button that slides along its forward axis and drives the "_Lerp" material
 * property to show hover, pressed and on states, with three behaviours: momentary (Default),
 * Toggle and Radio. A left mouse-down, or SendButtonDown, starts the ButtonPressAnimation
 * coroutine, which picks an action by type and chains the on/off movement coroutines, waiting on
 * the shared animating flag between steps. Radio groups are shared through a static dictionary:
 * buttons register one in OnWorldControlStart, and a named button with no array of its own fetches
 * it on its first update. Pressing a Radio button calls TurnButtonOff on the other on buttons of
 * its group. An optional WorldControlInteractionScript on the same object can veto input and is
 * told of presses and releases.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(BoxCollider))]
public class ButtonWorldControl : WorldControl
{
	/// <summary>
	/// Default springs back once the press is released, Toggle flips on each press, and Radio only
	/// turns on by a press and turns off when another button of its group is pressed.
	/// </summary>
	public enum ButtonTypes
	{
		Default,
		Toggle,
		Radio
	}

	#region Serialized Fields

	/// <summary>
	/// Kept serialized so OnUserInterfaceObjectValidate can compare the stored state with
	/// buttonStartsOn in the editor.
	/// </summary>
	[SerializeField, HideInInspector]
	private bool isButtonOn;

	[SerializeField]
	private bool buttonStartsOn;

	[SerializeField]
	private ButtonTypes buttonType;

	[SerializeField]
	private string buttonGroupName;

	[SerializeField]
	private ButtonWorldControl[] buttonGroup;

	[SerializeField]
	private WorldControlInteractionScript onInteractionHandler;

	/// <summary>
	/// Set on the first update so the group lookup runs only once.
	/// </summary>
	private bool configuredButtonGroup;

	#endregion Serialized Fields

	private bool mouseButtonDown;

	private bool animating;
	/// <summary>
	/// Set by TurnButtonOff; it makes ButtonPressAnimation run the off animation instead of the
	/// per-type switch, and it is cleared there.
	/// </summary>
	private bool isInternalOff;

	/// <summary>
	/// True while one ButtonPressAnimation runs its switch; any press arriving meanwhile exits
	/// without acting.
	/// </summary>
	private bool processingAnimations;
	/// <summary>
	/// Lets only one idle-waiting TurnButtonOff coroutine spin at a time.
	/// </summary>
	private bool waiting;

	/// <summary>
	/// Highlight level for hover; it is also the floor of the fade while the mouse is over a button
	/// turning off.
	/// </summary>
	private float hoverLerp = 0.15f;
	/// <summary>
	/// Shared across all instances by group name; the first Radio button to start with a non-empty
	/// group registers it, and later registrations under the same name are ignored while any button
	/// of the registered group still exists.
	/// </summary>
	private static Dictionary<string, ButtonWorldControl[]> buttonGroups = new Dictionary<string,ButtonWorldControl[]>();
	/// <summary>
	/// Unknown names give an empty array, not null.
	/// </summary>
	public static ButtonWorldControl[] GetButtonGroup(string groupName)
	{
		ButtonWorldControl[] group;
		if (!buttonGroups.TryGetValue(groupName, out group))
		{
			group = new ButtonWorldControl[0];
		}
		return group;
	}

	/// <summary>
	/// Returns true for an empty array as well as when every member has been destroyed, since Unity
	/// objects compare equal to null after destruction.
	/// </summary>
	private static bool IsGroupDestroyed(ButtonWorldControl[] group)
	{
		foreach (ButtonWorldControl button in group)
		{
			if (button != null)
			{
				return false;
			}
		}
		return true;
	}

	public ButtonTypes ButtonType
	{
		get
		{
			return buttonType;
		}
	}

	public bool IsButtonOn
	{
		get
		{
			return isButtonOn;
		}
	}

	/// <summary>
	/// Sets only the flag; no movement or material update follows.
	/// </summary>
	public void SetButtonState(bool isOn)
	{
		isButtonOn = isOn;
	}

	/// <summary>
	/// The button is moved by writing its transform, so the rigidbody is made kinematic and
	/// gravity-free.
	/// </summary>
	protected override void OnWorldControlStart()
	{
		if (rigidbody == null)
		{
			gameObject.AddComponent<Rigidbody>();
		}

		rigidbody.useGravity = false;
		rigidbody.isKinematic = true;
		gameObject.isStatic = false;

		if (collider == null)
		{
			gameObject.AddComponent<BoxCollider>();
		}

		// Registers only if the name and array are both non-empty and the name is free, or every
		// button of the earlier group is gone.
		if (buttonType == ButtonTypes.Radio)
		{
			if (!string.IsNullOrEmpty(buttonGroupName) &&
				buttonGroup != null &&
				buttonGroup.Length > 0 &&
				(!buttonGroups.ContainsKey(buttonGroupName) || IsGroupDestroyed(buttonGroups[buttonGroupName])))
			{
				buttonGroups[buttonGroupName] = buttonGroup;
			}
		}
		// Replaces the serialized reference with whatever handler sits on this object, which may
		// be null.
		onInteractionHandler = GetComponent<WorldControlInteractionScript>();

		if (isButtonOn)
		{
			ApplyPerMaterialProperty("_Lerp", 1.0f);
		}
	}

	protected override void OnUserInterfaceObjectUpdate()
	{
		if (!configuredButtonGroup)
		{
			configuredButtonGroup = true;

			if (!string.IsNullOrEmpty(buttonGroupName))
			{
				// Deferred to the first update, by which point buttons started in the same frame
				// have registered their groups.
				if (buttonGroup == null || (buttonGroup != null && buttonGroup.Length == 0))
				{
					if (buttonGroups.ContainsKey(buttonGroupName))
					{
						buttonGroup = buttonGroups[buttonGroupName];

					}
				}
			}
		}
	}

	protected bool IsMouseButtonDown
	{
		get
		{
			return mouseButtonDown;
		}
	}

	/// <summary>
	/// Clears mouseButtonDown right after the simulated press, so a Default button springs back
	/// after its on animation instead of waiting for a release.
	/// </summary>
	public void SendButtonDown()
	{
		UserInterfaceObject.MouseInputState inputState = new UserInterfaceObject.MouseInputState();
		inputState.LeftMouseButton = true;
		OnUserInterfaceObjectMouseButtonDown(inputState);

		mouseButtonDown = false;
	}

	protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
	{
		if (onInteractionHandler != null)
		{
			if (!onInteractionHandler.IsInteractionValid())
			{
				return;
			}
		}

		if (!inputState.LeftMouseButton)
		{
			return;
		}

		// Read by ButtonPressAnimation: a Default button stays pressed while this stays true.
		mouseButtonDown = true;
		if (onInteractionHandler != null)
		{
			onInteractionHandler.OnInteraction(this, inputState, null);
		}

		if (!animating)
		{
			StartCoroutine(ButtonPressAnimation());
		}
	}

	protected override void OnUserInterfaceObjectMouseButtonUp(UserInterfaceObject.MouseInputState inputState)
	{
		if (onInteractionHandler != null)
		{
			if (!onInteractionHandler.IsInteractionValid())
			{
				return;
			}
		}
		if (!inputState.LeftMouseButton)
		{
			return;
		}

		// Releases a Default button held in ButtonPressAnimation.
		mouseButtonDown = false;
		if (onInteractionHandler != null)
		{
			onInteractionHandler.OnInteractionMouseUp(this, inputState);
		}
	}

	/// <summary>
	/// Editor only: brings isButtonOn in line with buttonStartsOn, using immediate animations where
	/// t starts at 1 so the button reaches its end position on the first step.
	/// </summary>
	protected override void OnUserInterfaceObjectValidate()
	{
		if (Application.isPlaying)
		{
			return;
		}

		if (rigidbody != null)
		{
			rigidbody.useGravity = false;
			rigidbody.isKinematic = true;
		}

		gameObject.isStatic = false;

		if (buttonStartsOn && !isButtonOn)
		{
			StartCoroutine(RunButtonOnAnimation(true));
			isButtonOn = true;
		}
		else if (!buttonStartsOn && isButtonOn)
		{
			StartCoroutine(RunButtonOffAnimation(true));

			isButtonOn = false;
		}

		if (isButtonOn)
		{
			ApplyPerMaterialProperty("_Lerp", 1.0f);
		}
		else
		{
			ApplyPerMaterialProperty("_Lerp", 0.0f);
		}
	}

	protected override void OnUserInterfaceObjectMouseOver()
	{
		if (!isButtonOn && !animating)
		{
			if ((buttonType == ButtonTypes.Toggle && !isButtonOn) || buttonType != ButtonTypes.Toggle)
			{
				ApplyPerMaterialProperty("_Lerp", hoverLerp);
			}
		}
	}

	/// <summary>
	/// Leaving the button acts as a release: a held Default button springs back and the handler
	/// gets a synthetic left-button up.
	/// </summary>
	protected override void OnUserInterfaceObjectMouseExit()
	{
		mouseButtonDown = false;
		if (onInteractionHandler != null)
		{
			UserInterfaceObject.MouseInputState inputState = new UserInterfaceObject.MouseInputState();
			inputState.LeftMouseButton = true;
			onInteractionHandler.OnInteractionMouseUp(this, inputState);
		}

		// Clears the highlight on an off button; a Toggle clears it even while animating, the
		// other types only when idle.
		if ((!isButtonOn && !animating && buttonType != ButtonTypes.Toggle && !isButtonOn) ||
			(buttonType == ButtonTypes.Toggle && !isButtonOn))
		{
			ApplyPerMaterialProperty("_Lerp", 0.0f);
		}
	}

	public void TurnButtonOff()
	{
		isInternalOff = true;
		// Waits for the running press to finish before turning off.
		StartCoroutine(ButtonPressAnimation(true));
	}

	/// <summary>
	/// Moves the button 0.025 units against its forward axis; t rises by deltaTime × 10, so at 60
	/// fps (≈0.0167 s) it gains ≈0.167 per frame and finishes in 6 frames.
	/// </summary>
	private IEnumerator RunButtonOnAnimation(bool immediate = false)
	{
		animating = true;
		float t = immediate ? 1.0f : 0.0f;

		Vector3 startingPosition = transform.position;
		Vector3 targetPosition = startingPosition + (-transform.forward * 0.025f);

		float speed = 10.0f;

		isButtonOn = true;
		UserInterfaceManager.PlayWorldButtonDownSoundEffect();

		while (true)
		{
			transform.position = Vector3.Slerp(startingPosition, targetPosition, t);
			t = Mathf.Min(t + (Time.deltaTime * speed), 1.0f);
			// Starts from the hover level: t = 0 gives 0.15, and t = 0.85 already reaches 1.
			ApplyPerMaterialProperty("_Lerp", Mathf.Min(1.0f, t + hoverLerp));
			yield return null;
			if (t == 1.0f)
			{
				break;
			}
		}

		ApplyPerMaterialProperty("_Lerp", 1.0f);

		transform.position = targetPosition;
		animating = false;
	}

	private IEnumerator RunButtonOffAnimation(bool immediate = false)
	{
		animating = true;
		float t = immediate ? 1.0f : 0.0f;

		Vector3 startingPosition = transform.position;
		// The offset is taken from the current position, reversing the on animation, so on and off
		// must alternate to keep the rest position.
		Vector3 targetPosition = startingPosition + (transform.forward * 0.025f);

		float speed = 10.0f;

		// Radio buttons turn off only because another was pressed, so no release sound plays.
		if (buttonType != ButtonTypes.Radio)
		{
			UserInterfaceManager.PlayWorldButtonUpSoundEffect();
		}

		while (true)
		{
			transform.position = Vector3.Slerp(startingPosition, targetPosition, t);
			t = Mathf.Min(t + (Time.deltaTime * speed), 1.0f);
			float min = IsMouseOver ? hoverLerp : 0.0f;
			ApplyPerMaterialProperty("_Lerp", Mathf.Max(1.0f - t, min));
			yield return null;
			if (t == 1.0f)
			{
				break;
			}
		}

		if (IsMouseOver)
		{
			ApplyPerMaterialProperty("_Lerp", hoverLerp);
		}
		else
		{
			ApplyPerMaterialProperty("_Lerp", 0.0f);
		}

		transform.position = targetPosition;
		animating = false;
	}

	private IEnumerator ButtonPressAnimation(bool waitForIdle = false)
	{
		if (waitForIdle && !waiting)
		{
			waiting = true;
			while (processingAnimations && animating)
			{
				yield return null;
			}
			waiting = false;
		}

		// Drops this press if another press is still being processed.
		if (processingAnimations)
		{
			yield break;
		}

		if (!animating)
		{
			processingAnimations = true;

			if (isInternalOff && isButtonOn)
			{
				isInternalOff = false;
				StartCoroutine(RunButtonOffAnimation());

				while (animating)
				{
					yield return null;
				}

				isButtonOn = false;
			}
			else if (!isInternalOff)
			{
				switch (buttonType)
				{
					case ButtonTypes.Default:
						if (!isButtonOn)
						{
							isButtonOn = true;
							StartCoroutine(RunButtonOnAnimation());

							while (animating)
							{
								yield return null;
							}

							while (mouseButtonDown)
							{
								yield return null;
							}

							StartCoroutine(RunButtonOffAnimation());
							while (animating)
							{
								yield return null;
							}

							isButtonOn = false;
						}
						break;
					case ButtonTypes.Toggle:
						if (!isButtonOn)
						{
							isButtonOn = true;
							StartCoroutine(RunButtonOnAnimation());

							while (animating)
							{
								yield return null;
							}
						}
						else
						{
							StartCoroutine(RunButtonOffAnimation());
							while (animating)
							{
								yield return null;
							}
							isButtonOn = false;
						}
						break;
					// An on Radio button ignores presses, and one with no group never turns on.
					case ButtonTypes.Radio:
						if (!isButtonOn)
						{
							if (buttonGroup != null && buttonGroup.Length > 0)
							{
								foreach (ButtonWorldControl button in buttonGroup)
								{
									if (button != this && button.IsButtonOn)
									{
										button.TurnButtonOff();
									}
								}

								isButtonOn = true;

								StartCoroutine(RunButtonOnAnimation());

								while (animating)
								{
									yield return null;
								}
							}
						}
						break;
				}
			}

			processingAnimations = false;
		}
	}
}
