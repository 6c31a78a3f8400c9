/*
 * Shows the averaged frame rate and the version string in the bottom-right corner of the world
 * camera's view, but only in Debug, Test and TechDemo builds; any other build removes the
 * component at Start.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class DebugText : MonoBehaviourBase
{
	public float updateInterval = 0.5f;

	private float accum;

	private int frames;

	private float timeleft;

	private TextMeshPro textMesh;

	private void Start()
	{
		if (Game.Build != Game.Builds.Debug && Game.Build != Game.Builds.Test && Game.Build != Game.Builds.TechDemo)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		base.renderer.enabled = true;
		this.timeleft = this.updateInterval;
		this.textMesh = base.GetComponent<TextMeshPro>();
		this.DoUpdateTextPosition();
		base.StartCoroutine(this.UpdateTextPosition());
	}

	private IEnumerator UpdateTextPosition()
	{
		WaitForSeconds wfs = new WaitForSeconds(0.5f);
		while (true)
		{
			this.DoUpdateTextPosition();
			yield return wfs;
		}
	}

	private void DoUpdateTextPosition()
	{
		// The text is moved only while the field of view is exactly 30; otherwise it keeps its
		// last position.
		if (CameraManager.WorldCamera.fieldOfView == 30f)
		{
			Vector3 position = CameraManager.WorldCamera.ViewportToWorldPoint(new Vector3(0.99f, 0.01f, base.transform.localPosition.z));
			base.transform.position = position;
		}
	}

	private void Update()
	{
		this.timeleft -= Time.deltaTime;
		// Each frame adds timeScale/deltaTime and the sum is divided by the frame count: at
		// deltaTime 0.02 and timeScale 1, each frame adds 50, and after 25 frames 50.0 fps is
		// shown.
		this.accum += Time.timeScale / Time.deltaTime;
		this.frames++;
		if (this.timeleft <= 0.0)
		{
			float num = this.accum / (float)this.frames;
			this.textMesh.text = string.Format("{0:F1} fps\n{1}", num, Game.Version);
			this.timeleft = this.updateInterval;
			this.accum = 0f;
			this.frames = 0;
		}
	}
}
