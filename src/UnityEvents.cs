/*
 * Bridges Unity's callbacks to static events, so code outside MonoBehaviours can hook Awake, Start
 * and Update, react to resolution changes, read time through ITimeProvider and run coroutines on
 * this one component. Awake stores the instance, so StartAsCoroutine and
 * UpdateEventSubscriber.StartCoroutine need that Awake to have run first.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class UnityEvents : MonoBehaviourBase, ITimeProvider
{
	public class UpdateEventSubscriber : IEventSubscriber
	{
		void IEventSubscriber.Subscribe(System.Action handler)
		{
			// The handler is wrapped in a new delegate, so removing the original Action from
			// OnUpdateEvent wouldn't match it.
			UnityEvents.OnUpdateEvent = (UnityEvents.GenericUnityEventDelegate)Delegate.Combine(UnityEvents.OnUpdateEvent, new UnityEvents.GenericUnityEventDelegate(delegate
			{
				handler();
			}));
		}

		public void StartCoroutine(IEnumerator coroutine)
		{
			UnityEvents.StartAsCoroutine(coroutine);
		}
	}

	public delegate void GenericUnityEventDelegate();

	private static Vector2 currentResolution;

	private static UnityEvents instance;

	/// <summary>
	/// Starting with an empty handler lets Update invoke this without a null check, unlike the
	/// other events.
	/// </summary>
	public static event UnityEvents.GenericUnityEventDelegate OnResolutionChangedEvent = delegate
	{
	};

	public static event UnityEvents.GenericUnityEventDelegate OnAwakeEvent;

	public static event UnityEvents.GenericUnityEventDelegate OnStartEvent;

	public static event UnityEvents.GenericUnityEventDelegate OnUpdateEvent;

	public static event UnityEvents.GenericUnityEventDelegate OnEditorStoppedEvent;

	private static bool editorPlaying;

	private static bool editorStopping;

	private static bool applicationPlaying;

	float ITimeProvider.GetTime()
	{
		return Time.time;
	}

	float ITimeProvider.GetDeltaTime()
	{
		return Time.deltaTime;
	}

	bool ITimeProvider.Paused
	{
		get
		{
			return Time.timeScale <= 0f;
		}
	}

	public static UnityEvents Instance
	{
		get
		{
			return UnityEvents.instance;
		}
	}

	public static bool IsEditorStopping
	{
		get
		{
			return UnityEvents.editorStopping;
		}
	}

	public static bool IsApplicationPlaying
	{
		get
		{
			return UnityEvents.applicationPlaying;
		}
	}

	public static void StartAsCoroutine(IEnumerator coroutine)
	{
		UnityEvents.instance.StartCoroutine(coroutine);
	}

	private void Awake()
	{
		UnityEvents.currentResolution = new Vector2((float)Screen.width, (float)Screen.height);
		UnityEvents.instance = this;
		// Handlers added after this object's Awake never see this event.
		if (UnityEvents.OnAwakeEvent != null)
		{
			UnityEvents.OnAwakeEvent();
		}
	}

	private void Start()
	{
		UnityEvents.applicationPlaying = true;
		if (UnityEvents.OnStartEvent != null)
		{
			UnityEvents.OnStartEvent();
		}
	}

	private void Update()
	{
		// The size is compared every frame; a change such as 1920×1080 to 1280×720 is stored and
		// fires the event once, not on every frame.
		if ((float)Screen.width != UnityEvents.currentResolution.x || (float)Screen.height != UnityEvents.currentResolution.y)
		{
			UnityEvents.currentResolution.x = (float)Screen.width;
			UnityEvents.currentResolution.y = (float)Screen.height;
			UnityEvents.OnResolutionChangedEvent();
		}
		if (UnityEvents.OnUpdateEvent != null)
		{
			UnityEvents.OnUpdateEvent();
		}
	}

	private void Stopped()
	{
	}

	public static void Quit()
	{
		if (!Application.isEditor)
		{
			// Killing the process ends it at once, so Unity's quit callbacks, OnApplicationQuit
			// included, don't run; in the editor nothing happens.
			Process.GetCurrentProcess().Kill();
		}
	}

	private void OnApplicationQuit()
	{
		Resources.UnloadUnusedAssets();
	}
}
