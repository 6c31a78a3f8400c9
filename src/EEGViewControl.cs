/*
 * Draws a simulated brainwave as a scrolling Vectrosity spline across the control's bounds.
 * SimulateEEG moves currentAmplitude every frame toward targets of alternating sign, while
 * CalculateEEGLine every 0.03 s shifts the stored points left by one spacing and adds the current
 * amplitude as a new sample at the right edge. Stability, normally fed by a data provider, makes
 * the swings faster and smaller as it drops, and a negative value hides the line.
 * OnViewControlLateUpdate draws the line in 3D each frame, and parent changes move its object to
 * follow the control.
 */
using System;

using System.Linq;

using System.Collections;

using System.Collections.Generic;



using Vectrosity;

using UnityEngine;





public class EEGViewControl : ViewControl
{

    /// <summary>
    /// Number of stored samples; the line itself holds one more point than this.
    /// </summary>
    [SerializeField]
    private int precision = 64;

    [SerializeField]
    private Color Colour = Color.cyan;

    [Range(-1f, 1f)]
    [SerializeField]
    private float currentAmplitude;

    [SerializeField]
    private Material lineMaterial;

    [SerializeField]
    private Vector3 sizeModifier;

    private Vector3 startingDrawingOffset;

    private int pointCount;

    private float stability = 1f;

    private bool isDisabled;

    private VectorLine eegLine;

    private Vector3[] eegPoints;



    /// <summary>
    /// Stored value is clamped to 0..1, but disabling tests the raw value: -0.5 gives stability 0
    /// and hides the line, while 0 keeps it drawn.
    /// </summary>
    public float Stability 
    {
        get { return stability; }
        set
        {
            stability = Mathf.Clamp01(value);
            isDisabled = value < 0f;
        }
    }



    public override void OnViewControlStart()
    {
        if (Application.isPlaying == true)
        {
            RecalculateViewBounds();

            startingDrawingOffset = new Vector3(ViewBounds.extents.x, 0f, 0f);

            RefreshEEGLine();

            StartSelfEnablingCoroutine(CalculateEEGLine());

            StartSelfEnablingCoroutine(SimulateEEG());
        }
    }

    private IEnumerator SimulateEEG()
    {
        var startingTarget = 0.6f;
        var target = startingTarget;
        float velocity = 0f; 

        while(true) 
        {
            // Lower stability shortens the smoothing time, so the wave swings faster; the factor
            // never falls below BaseViewSizeIncrement.
            var rate = UnityEngine.Random.Range(0.18f, 0.28f) * Mathf.Max(BaseViewSizeIncrement, Stability);
            currentAmplitude = Mathf.SmoothDamp(currentAmplitude, target, ref velocity, rate);

            // On reaching a target, the base flips between +0.6 and -0.6, gains jitter of up to
            // ±0.15 and is scaled by 0.75..1 by stability; at stability 0 the next target's size
            // is 0.34 to 0.56.
            if (Mathf.Abs(currentAmplitude - target) <= BaseViewSizeIncrement)
            {
                startingTarget = -startingTarget;
                target = startingTarget + UnityEngine.Random.Range(-0.15f, 0.15f);
                target *= Mathf.Lerp(0.75f, 1f, Stability);
            }

            yield return null;
        }
    }

    private IEnumerator CalculateEEGLine()
    {
        var wfs = new WaitForSeconds(0.03f);

        while (true)
        {
            // The interval refresh and the per-frame simulation run separately, so each sample
            // takes whatever amplitude the simulation reached.
            if (eegLine != null)
            {
                if (isDisabled == true)
                    eegLine.active = false;
                else
                {
                    eegLine.active = true;
                    RefreshEEGLine();
                }
            }

            yield return wfs;
        }
    }

    protected override void RecalculateViewBounds()
    {
        base.RecalculateViewBounds();
        viewBounds.size += sizeModifier;
    }

    /// <summary>
    /// The first call creates the line and lays the samples out leftward from the right edge; every
    /// call then scrolls the history and records one new sample.
    /// </summary>
    private void RefreshEEGLine()
    {
        if (eegLine == null)
        {
            eegPoints = new Vector3[precision];

            eegLine = new VectorLine("EEG", new Vector3[precision + 1], Instantiate(lineMaterial), 6f, LineType.Continuous, Joins.Fill);
            eegLine.maxWeldDistance = 0.75f;
            eegLine.layer = gameObject.layer;
            eegLine.renderCamera = CameraManager.WorldCamera;

            var pos = startingDrawingOffset;
            // Spacing is the bounds width divided by the sample count, e.g. 64 samples over width
            // 3.2 gives 0.05 per step.
            var modifier = ViewBounds.size.x/eegPoints.Length;
            for (var i = 0; i < eegPoints.Length; ++i)
            {
                eegPoints[i] = pos;
                pos.x -= modifier;
            }

            for (var i = 0; i < eegLine.points3.Length; ++i)
            {
                // Stores a 0..1 ramp along the line in the red channel of each segment's colour,
                // while the visible colour comes from the material's _Color.
                var alpha = (float)i / eegLine.points3.Length;
                eegLine.SetColor(new Color(alpha, 0, 0), i);
            }

            eegLine.material.SetColor("_Color", Colour);
            eegLine.AttachToVectorLineHolder();
        }

        var offsetAdjust = ViewBounds.size.x / eegPoints.Length;
        // Walking backwards copies each sample one slot right before it is overwritten; pointCount
        // stays at most precision - 1, so index i never passes the end of eegPoints.
        for(var i = pointCount; i > 0; --i)
        {
            var pos = eegPoints[i - 1];
            pos.x -= offsetAdjust;
            eegPoints[i] = pos;
        }

        // Maps amplitude -1..1 to 0..1, so -1 sits at the bottom of the bounds, 0 at the centre
        // and 0.5 three quarters of the way up.
        var remappedAmplitude = (currentAmplitude + 1f) * 0.5f; 

        eegPoints[0] = startingDrawingOffset;
        eegPoints[0].y = Mathf.Lerp(-ViewBounds.extents.y, ViewBounds.extents.y, remappedAmplitude);

        if (pointCount < precision - 1)
           ++pointCount;

        eegLine.MakeSpline(eegPoints, precision);
        // Limits drawing to the first pointCount line points, so the trace grows in from the right
        // edge until the history fills.
        eegLine.drawEnd = pointCount;
    }

    /// <summary>
    /// Makes the line's object follow the control's world position and rotation.
    /// </summary>
    private void UpdateEEGPosition()
    {
        if (eegLine != null && eegLine.points3.Length > 0)
        {
            var position = transform.position;
            eegLine.vectorObject.transform.position = position;
            eegLine.vectorObject.transform.rotation = transform.rotation;
        }
    }

    public override void OnViewControlLateUpdate()
    {
        if (eegLine != null && isDisabled == false)
            eegLine.Draw3D(RenderingCamera);
    }

    public override void OnParentChangedLateUpdate()
    {
        UpdateEEGPosition();
    }

    /// <summary>
    /// Marks the point where new samples enter, the right edge of the view bounds.
    /// </summary>
    public override void OnViewControlDrawGizmos()
    {
        Gizmos.color = Color.blue;

        var startingDrawingOffset = new Vector3(ViewBounds.extents.x, 0f, 0f);
        Gizmos.DrawSphere(startingDrawingOffset, 0.01f);
    }

    public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
    {
        worldControl.RegisterViewControlForData<float>(dataName, (x) => Stability = x);
    }

    public override void OnViewControlEnable()
    {
        // A disabled line stays hidden on enable; the refresh coroutine also keeps it inactive
        // while Stability is negative.
        if (eegLine != null && isDisabled == false)
            eegLine.active = true;
    }

    public override void OnViewControlDisable()
    {
        if(eegLine != null)
            eegLine.active = false;
    }

}
