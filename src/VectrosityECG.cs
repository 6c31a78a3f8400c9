/*
 * Builds and shows an ECG-style trace as a Vectrosity 3D line. Awake picks a rendering camera,
 * defines four interval profiles for one beat and calls BuildECGLine. BuildECGLine lays the
 * profiles out once per beat, or draws a flat line, then smooths the points into a spline and sets
 * up the line's material. Update draws the line once while visible, and RefreshECG rebuilds and
 * redraws it. The setters write straight to the line's material, while OnEnable, OnDisable and
 * SetVisibilityState switch the line's active state.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class VectrosityECG : MonoBehaviourBase
{
	/// <summary>
	/// One section of a beat. Start and Length are fractions of the beat's width. Points are pairs
	/// of an x fraction of the section and a y multiple of Amplitude times height.
	/// </summary>
	private struct IntervalProfile
	{
		public string Name;

		public float Start;

		public float Length;

		public float Amplitude;

		public float BeatModifier;

		public List<Vector2> Points;
	}

	private VectorLine ECGLine;

	private VectorLine BorderLine;

	public Material ECGMaterial;

	public bool FlatLine;

	public bool ShowBorder;

	private Camera renderingCamera;

	/// <summary>
	/// When the line is built, each point's height is scaled by 1 minus Deviation times a random
	/// 0–1 factor, so negative values raise points.
	/// </summary>
	[Range(-1f, 1f)]
	public float Deviation;

	public float Segments = 256f;

	public float Width = 256f;

	[Range(0.5f, 1.5f)]
	public float HeightModifier = 1f;

	[Range(0.1f, 1f)]
	public float BeatWidth = 1f;

	[Range(1f, 10f)]
	public int Beats = 1;

	public float Speed = 1f;

	public float QRSModifier = 1f;

	public Color Color = Color.green;

	/// <summary>
	/// Set after the first draw, so Update draws only once; later redraws go through RefreshECG.
	/// </summary>
	private bool draw;

	/// <summary>
	/// BuildECGLine overwrites this with Width / 3 × HeightModifier.
	/// </summary>
	private float height = 85f;

	private Vector3 startingPosition;

	private List<IntervalProfile> Intervals = new List<IntervalProfile>();

	private bool isVisible = true;

	private void Awake()
	{
		// Prefers the camera of a ViewControl on the same object, otherwise uses the shared user
		// interface camera.
		if (renderingCamera == null)
		{
			ViewControl viewControl = GetComponent<ViewControl>();
			if (viewControl != null)
			{
				renderingCamera = viewControl.RenderingCamera;
			}
			else
			{
				renderingCamera = CameraManager.UserInterfaceCamera;
			}
		}
		// Profiles are laid out in list order, and points at or left of the previous point are
		// dropped, so the profiles are kept in order of Start.
		IntervalProfile startInterval = default(IntervalProfile);
		startInterval.Name = "Start interval";
		startInterval.Start = 0.01f;
		startInterval.Length = 0.05f;
		startInterval.Points = new List<Vector2>
		{
			new Vector2(0.5f, 0f)
		};
		Intervals.Add(startInterval);
		IntervalProfile prInterval = default(IntervalProfile);
		prInterval.Name = "PR interval";
		prInterval.Start = 0.1f;
		prInterval.Length = 0.1f;
		prInterval.Amplitude = 0.1f;
		prInterval.Points = new List<Vector2>
		{
			new Vector2(0.55f, 1f)
		};
		Intervals.Add(prInterval);
		IntervalProfile qrsComplex = default(IntervalProfile);
		qrsComplex.Name = "QRS complex";
		qrsComplex.Start = 0.25f;
		qrsComplex.Length = 0.2f;
		qrsComplex.Amplitude = 1f;
		qrsComplex.Points = new List<Vector2>
		{
			new Vector2(0.25f, -0.1f),
			new Vector2(0.5f, 1f),
			new Vector2(0.75f, -0.3f)
		};
		Intervals.Add(qrsComplex);
		IntervalProfile qtInterval = default(IntervalProfile);
		qtInterval.Name = "QT interval";
		qtInterval.Start = 0.52f;
		qtInterval.Length = 0.48f;
		qtInterval.Amplitude = 0.16f;
		qtInterval.Points = new List<Vector2>
		{
			new Vector2(0.15f, 1f),
			new Vector2(0.35f, 0.1f),
			new Vector2(0.5f, 0f),
			new Vector2(0.6f, 0f),
			new Vector2(0.7f, 0f),
			new Vector2(0.8f, 0f),
			new Vector2(0.9f, 0f)
		};
		Intervals.Add(qtInterval);
		BuildECGLine();
	}

	public void SetVisibilityState(bool visible)
	{
		isVisible = visible;
		if (ECGLine != null)
		{
			ECGLine.active = isVisible;
		}
	}

	private void BuildECGLine()
	{
		float beatCount = Beats;
		// The beat span is shrunk so all beats fit. With Width 256, BeatWidth 1 and 2 beats, it
		// starts at 256 and becomes 128.
		float beatSpan = Mathf.Floor(Width * BeatWidth);
		if (beatSpan * beatCount > Width)
		{
			beatSpan = Width / beatCount;
		}
		height = Width / 3f * HeightModifier;
		List<Vector2> list = new List<Vector2>();
		Vector2 origin = new Vector2(0f, 0f);
		// The baseline starts at the left edge, a quarter of the height below the origin. With
		// Width 256, height is 85.33, the baseline y is -21.33 and x is -128.
		Vector2 baselineStart = origin + new Vector2(0f - Width * 0.5f, (0f - height) * 0.25f);
		list.Add(baselineStart);
		Vector2 beatOffset = Vector2.zero;
		// Centres the run of beats. With a span of 200 and one beat, it starts 28 units right of
		// the left edge.
		beatOffset.x = Width * 0.5f - beatSpan * beatCount * 0.5f;
		Vector2 sectionEnd = Vector2.zero;
		if (!FlatLine)
		{
			for (int i = 0; i < Beats; i++)
			{
				foreach (IntervalProfile interval in Intervals)
				{
					float sectionStartX = beatOffset.x + baselineStart.x + Mathf.Floor(interval.Start * beatSpan);
					float sectionEndX = sectionStartX + Mathf.Floor(interval.Length * beatSpan);
					float sectionWidth = sectionEndX - sectionStartX;
					list.Add(new Vector2(sectionStartX, baselineStart.y));
					float amplitude = interval.Amplitude;
					// The QRS profile is matched by its Name, so QRSModifier applies only while
					// the name set in Awake matches this string.
					if (interval.Name == "QRS complex")
					{
						amplitude *= QRSModifier;
					}
					foreach (Vector2 point in interval.Points)
					{
						// For example, the QRS peak with height 85.33, amplitude 1 and y 1 adds
						// floor(85.33) = 85 to the baseline.
						Vector2 linePoint = new Vector2(sectionStartX + Mathf.Floor(sectionWidth * point.x), baselineStart.y + Mathf.Floor(height * (amplitude * point.y)));
						float deviationScale = 1f - Deviation * 1f * Random.Range(0f, 1f);
						linePoint.y *= deviationScale;
						// Keeps x strictly increasing. A point at x fraction 0 lands on the
						// section start already added, so it is skipped.
						if (linePoint.x > list[list.Count - 1].x)
						{
							list.Add(linePoint);
						}
					}
					sectionEnd = new Vector2(sectionEndX, baselineStart.y);
					if (sectionEnd.x > list[list.Count - 1].x)
					{
						list.Add(sectionEnd);
					}
				}
				beatOffset.x += beatSpan;
			}
		}
		else
		{
			// Places 64 evenly spaced baseline points, from the left edge to one step short of
			// Width.
			float flatStep = Width / 64f;
			for (int j = 0; j < 64; j++)
			{
				list.Add(new Vector2(baselineStart.x + (float)j * flatStep, baselineStart.y));
			}
		}
		// For example, Segments 256 with 3 beats gives 768 segments, so the line holds 769 points.
		int segmentCount = (int)(Segments * (float)Beats);
		if (ECGLine == null)
		{
			// The material is instantiated so that the SetFloat and SetColor calls below change
			// this line's copy and not the ECGMaterial asset.
			ECGLine = new VectorLine("ECG", new Vector3[segmentCount + 1], Object.Instantiate(ECGMaterial), 6f, LineType.Continuous);
			ECGLine.AttachToVectorLineHolder();
		}
		else
		{
			ECGLine.Resize(segmentCount + 1);
		}
		float pixelSize = 0.005f;
		// Converts layout units to world units at 0.005 each, so a Width of 256 spans 1.28 units.
		Vector3[] points = list.ConvertAll((Vector2 x) => new Vector3(x.x * pixelSize, x.y * pixelSize, 0f)).ToArray();
		ECGLine.MakeSpline(points, segmentCount, false);
		ECGLine.maxWeldDistance = 0.75f;
		ECGLine.layer = base.gameObject.layer;
		// The red channel holds each point's fraction along the line, from 0 up to just under 1.
		for (int k = 0; k < ECGLine.points3.Length; k++)
		{
			float position = (float)k / (float)ECGLine.points3.Length;
			ECGLine.SetColor(new Color(position, 0f, 0f), k);
		}
		if (FlatLine)
		{
			ECGLine.material.SetFloat("_Length", 0.01f);
		}
		else
		{
			ECGLine.material.SetFloat("_Length", 0.3f);
		}
		// Speed is divided by the beat count; for example, Speed 1 with 4 beats gives 0.25.
		ECGLine.material.SetFloat("_Speed", Speed / beatCount);
		ECGLine.material.SetColor("_Color", Color);
	}

	private void OnValidate()
	{
		// Runs only during play and after Awake has built the line.
		if (Application.isPlaying && ECGLine != null)
		{
			RefreshECG();
		}
	}

	public void RefreshECG()
	{
		BuildECGLine();
		ECGLine.Draw3D(renderingCamera, true);
	}

	public void UpdateECGPosition()
	{
		// Matches the line's world position and rotation to this transform; Update does not call
		// this.
		if (ECGLine != null && ECGLine.points3.Length > 0)
		{
			Vector3 position = base.transform.position;
			ECGLine.vectorObject.transform.position = position;
			ECGLine.vectorObject.transform.rotation = base.transform.rotation;
		}
	}

	[System.Obsolete("ECG is now rendered in world space, not screen space.")]
	public void SetECGPosition(float x, float y, ViewControl.AnchorTypes positioning = ViewControl.AnchorTypes.None)
	{
		if (ECGLine != null)
		{
			// Moves the origin to the screen centre. Since zero is (0, 0), none of the anchor
			// cases changes x or y.
			float pixelWidth = CameraManager.UserInterfaceCamera.pixelWidth;
			float pixelHeight = CameraManager.UserInterfaceCamera.pixelHeight;
			x -= pixelWidth * 0.5f;
			y -= pixelHeight * 0.5f;
			Vector2 zero = Vector2.zero;
			switch (positioning)
			{
			case ViewControl.AnchorTypes.DockTopLeft:
				x += zero.x / 2f;
				y -= zero.y / 2f;
				break;
			case ViewControl.AnchorTypes.DockTopCentre:
				y -= zero.y / 2f;
				break;
			case ViewControl.AnchorTypes.DockTopRight:
				x -= zero.x / 2f;
				y -= zero.y / 2f;
				break;
			case ViewControl.AnchorTypes.DockCentreLeft:
				x += zero.x / 2f;
				break;
			case ViewControl.AnchorTypes.DockCentreRight:
				x -= zero.x / 2f;
				break;
			case ViewControl.AnchorTypes.DockBottomLeft:
				x += zero.x / 2f;
				y += zero.y / 2f;
				break;
			case ViewControl.AnchorTypes.DockBottomCentre:
				y += zero.y / 2f;
				break;
			case ViewControl.AnchorTypes.DockBottomRight:
				x -= zero.x / 2f;
				y += zero.y / 2f;
				break;
			}
			ECGLine.vectorObject.transform.localPosition = new Vector3(x, y, 0f);
		}
	}

	public Bounds GetVectorLineBounds()
	{
		return default(Bounds);
	}

	/// <summary>
	/// Needs the line built in Awake. It also stores the colour, so a later rebuild keeps it.
	/// </summary>
	public void SetColor(Color color)
	{
		ECGLine.material.SetColor("_Color", color);
		Color = color;
	}

	public void SetAlpha(float alpha)
	{
		ECGLine.material.SetFloat("_Alpha", alpha);
	}

	/// <summary>
	/// Keeps the same per-beat division used in BuildECGLine, so a rebuild gives the same material
	/// speed.
	/// </summary>
	public void SetSpeed(float speed)
	{
		Speed = speed;
		ECGLine.material.SetFloat("_Speed", Speed / (float)Beats);
	}

	private void Update()
	{
		if (!draw && ECGLine != null && isVisible)
		{
			draw = true;
			ECGLine.Draw3D(renderingCamera, false);
		}
	}

	private void OnDisable()
	{
		if (ECGLine != null)
		{
			ECGLine.active = false;
		}
	}

	private void OnEnable()
	{
		// Turns the line back on only if SetVisibilityState has not hidden it.
		if (ECGLine != null && isVisible)
		{
			ECGLine.active = true;
		}
	}
}
