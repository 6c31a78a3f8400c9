using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Crew card: shows the crew member docked on it, with portrait, name and heart monitor, and flashes
/// its alarm while that crew member is badly hurt or dead. Cards are found by the "Cards" tag and
/// ordered by OrderID.
/// </summary>
public class CardViewControl : ViewControl
{
	private const string cardsTag = "Cards";

	[SerializeField]
	private int orderID;

	[SerializeField]
	private PortraitViewControl portrait;

	[SerializeField]
	private LabelViewControl nameLabel;

	[SerializeField]
	private ECGViewControl ecg;

	[SerializeField]
	private ViewControl alarm;

	/// <summary>
	/// The alarm sounds at or below this fraction of maximum health.
	/// </summary>
	[SerializeField]
	private float alarmHealthFraction = 0.25f;

	[SerializeField]
	private float flipTime = 0.5f;

	[SerializeField]
	private float cinematicDeathTime = 3f;

	private GameObject dockedGameObject;
	private DeadnautAgentGameEntity dockedEntity;
	private DeadnautAgentGameModel dockedModel;

	private bool alarmSilenced;
	private bool isFlipping;

	public int OrderID
	{
		get
		{
			return orderID;
		}
	}

	public GameObject DockedGameObject
	{
		get
		{
			return dockedGameObject;
		}
	}

	/// <summary>
	/// True while the card holds a crew member who is alive.
	/// </summary>
	public bool HasLivingDeadnaut
	{
		get
		{
			return dockedModel != null && !dockedModel.IsDead;
		}
	}

	/// <summary>
	/// Puts a crew member's object on the card: its portrait is linked to the card's portrait and
	/// its name shown. The card keeps the crew member's model, so it is still found for that crew
	/// member after death.
	/// </summary>
	public void SetDockedGameObject(GameObject go)
	{
		dockedGameObject = go;
		dockedEntity = go != null ? go.GetComponent<DeadnautAgentGameEntity>() : null;
		dockedModel = dockedEntity != null ? dockedEntity.GetGameModel<DeadnautAgentGameModel>() : null;
		alarmSilenced = false;

		if (dockedEntity == null)
		{
			return;
		}

		DeadnautAgentUserInterfaceObject uiObject = dockedEntity.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>();
		if (uiObject != null && portrait != null)
		{
			uiObject.SetLinkedPortraitViewControl(portrait);
		}

		if (nameLabel != null && dockedModel != null)
		{
			nameLabel.Text = dockedModel.FullName;
		}
	}

	public static CardViewControl GetCardViewControlForDeadnautModel(DeadnautAgentGameModel model)
	{
		if (model == null)
		{
			return null;
		}

		return GetCards().FirstOrDefault(x => x.dockedModel == model);
	}

	/// <summary>
	/// Turns every card over; a card still turning ignores the call.
	/// </summary>
	public static void FlipCards()
	{
		foreach (CardViewControl card in GetCards())
		{
			if (!card.isFlipping && card.gameObject.activeInHierarchy)
			{
				card.StartCoroutine(card.Flip());
			}
		}
	}

	/// <summary>
	/// Silences every card; a card's alarm can sound again once its crew member has recovered.
	/// </summary>
	public static void StopAllAlarms()
	{
		foreach (CardViewControl card in GetCards())
		{
			card.alarmSilenced = true;
			card.SetAlarmAlpha(0f);
		}
	}

	/// <summary>
	/// Ending cinematic: the crew member is marked dead for the cinematic, the heart monitor goes
	/// to a red flat line and the portrait flickers for a while.
	/// </summary>
	public void DoCinematicDeath()
	{
		if (dockedEntity != null)
		{
			dockedEntity.MarkAsCinemaDead();
		}

		if (ecg != null)
		{
			ecg.ForceCinematicFlatLine();
		}

		if (portrait != null)
		{
			portrait.DoAlternatePortraitForSeconds(cinematicDeathTime);
		}

		alarmSilenced = false;
	}

	public override void OnViewControlStart()
	{
		SetAlarmAlpha(0f);
	}

	public override void OnViewControlUpdate()
	{
		if (!IsGamePlaying)
		{
			return;
		}

		float healthFraction = 1f;

		if (dockedEntity != null && dockedModel != null)
		{
			// A crew member who is dead, or dead for the cinematic, reads as no health.
			if (dockedModel.IsDead || dockedEntity.IsCinemaDead)
			{
				healthFraction = 0f;
				SetMonitorHealth(0f, 1f);
			}
			else
			{
				healthFraction = dockedEntity.MaximumHealth > 0f ? dockedEntity.Health / dockedEntity.MaximumHealth : 0f;
				SetMonitorHealth(dockedEntity.Health, dockedEntity.MaximumHealth);
			}
		}

		UpdateAlarm(healthFraction);
	}

	/// <summary>
	/// A left click on the card selects its crew member while alive.
	/// </summary>
	public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
	{
		if (inputState.LeftMouseButton && HasLivingDeadnaut && dockedGameObject != null)
		{
			UserInterfaceManager.SelectGameObject(dockedGameObject);
		}
	}

	private void SetMonitorHealth(float health, float maximumHealth)
	{
		if (ecg != null)
		{
			ecg.Health = health;
			ecg.MaximumHealth = maximumHealth;
		}
	}

	/// <summary>
	/// The alarm pulses once a second while health is at or below the alarm fraction. A silenced
	/// alarm stays quiet until health is back above it.
	/// </summary>
	private void UpdateAlarm(float healthFraction)
	{
		bool critical = dockedModel != null && healthFraction <= alarmHealthFraction;

		if (!critical)
		{
			alarmSilenced = false;
		}

		if (critical && !alarmSilenced)
		{
			// Rises over the first half second and falls over the second.
			float phase = (Time.time % 1f) * 2f;
			SetAlarmAlpha(phase <= 1f ? phase : 2f - phase);
		}
		else
		{
			SetAlarmAlpha(0f);
		}
	}

	private void SetAlarmAlpha(float alpha)
	{
		if (alarm != null)
		{
			alarm.ApplyPerMaterialProperty("_Alpha", alpha);
		}
	}

	/// <summary>
	/// Half a turn about the card's up axis, eased in and out.
	/// </summary>
	private IEnumerator Flip()
	{
		isFlipping = true;

		Quaternion start = transform.localRotation;
		Quaternion end = start * Quaternion.Euler(0f, 180f, 0f);
		float t = 0f;

		while (t < 1f)
		{
			t = Mathf.Min(1f, t + Time.deltaTime / flipTime);
			float eased = t * t * (3f - 2f * t);
			transform.localRotation = Quaternion.Slerp(start, end, eased);

			yield return null;
		}

		isFlipping = false;
	}

	private static IOrderedEnumerable<CardViewControl> GetCards()
	{
		return GameObject.FindGameObjectsWithTag(cardsTag)
			.Select(x => x.GetComponent<CardViewControl>())
			.Where(x => x != null)
			.OrderBy(x => x.OrderID);
	}
}
