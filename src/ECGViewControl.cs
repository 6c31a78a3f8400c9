/*
 * Shows a health value as an ECG trace through a VectrosityECG component found on the same object.
 * Health and maximum health are set through the properties or a data provider delivering
 * HealthData; MonitorHealth, polled every 0.05 s after a one-second delay, shows or hides the
 * trace and pushes new deviation, speed, colour and flat-line state only when either value
 * changed. ForceCinematicFlatLine overrides all of this with a red flat line and stops the polling
 * from changing it.
 */
using UnityEngine;





public class ECGViewControl : ViewControl
{

    /// <summary>
    /// Immutable pair of current and maximum health passed through the data provider.
    /// </summary>
    public struct HealthData
    {
        private readonly float health;
        private readonly float maximumHealth;



        public HealthData(float current, float maximum)
        {
            health = current;
            maximumHealth = maximum;
        }



        public float Health { get { return health; } }

        public float MaximumHealth { get { return maximumHealth; } }
    }



    private VectrosityECG ecgLine;

    private float previousHealth;

    private float previousMaxHealth;

    private float health;

    private float maxHealth;

    private bool disableVisibilityChecks;

    private bool isCinematic;



    /// <summary>
    /// Looks up the component once and caches it for later calls.
    /// </summary>
    private VectrosityECG ECG
    {
        get
        {
            if (ecgLine == null)
                ecgLine = GetComponent<VectrosityECG>();

            return ecgLine;
        }
    }

   

    public override void OnViewControlStart()
    {
        InvokeRepeating("MonitorHealth", 1f, 0.05f);
    }

    public override void OnParentChangedLateUpdate()
    {
        ECG.UpdateECGPosition();
    }

    /// <summary>
    /// Uses the line's bounds enlarged by 15% in height and 5% in depth, recentred on the control's
    /// local origin.
    /// </summary>
    protected override void RecalculateViewBounds()
    {
        var bounds = ECG.GetVectorLineBounds();
        bounds.size = new Vector3(bounds.size.x, bounds.size.y * 1.15f, bounds.size.z * 1.05f);
        bounds.center = Vector3.zero;
        viewBounds = bounds;
    }

    protected override void OnViewControlFadingValueChanged(float currentFadeValue)
    {
        ECG.SetAlpha(currentFadeValue);
    }



    public float Health { get { return health; } set { health = value; } }

    public float MaximumHealth { get { return maxHealth; } set { maxHealth = value; } }



    public void DisableVisibilityChecks()
    {
        disableVisibilityChecks = true;
    }

    public void EnableVisibilityChecks()
    {
        disableVisibilityChecks = false;
    }

    /// <summary>
    /// Nothing in this class clears isCinematic, so once set the poll leaves the trace alone.
    /// </summary>
    private void MonitorHealth()
    {
        if (isCinematic == true)
            return;

        if (disableVisibilityChecks == false)
        {
            // With both values zero the trace is treated as having no data and hidden, unless
            // visibility checks are disabled.
            if (health == 0f && maxHealth == 0f)
                ECG.SetVisibilityState(false);
            else
                ECG.SetVisibilityState(true);
        }

        if (health != previousHealth || maxHealth != previousMaxHealth)
        {
            // Example: health 30 of 100 gives 0.3, so deviation is 0.7 * 0.85 = 0.595, speed 1.5 +
            // 0.7 * 3 = 3.6, and the colour is 60% of the way from red to yellow.
            var clampedHealth = Mathf.Clamp(health, 0f, maxHealth) / maxHealth;

            ECG.Deviation = (1f - clampedHealth) * 0.85f;
            ECG.Speed = 1.5f + ((1f - clampedHealth) * 3f);

            Color tempColor;
            // Below half health the colour runs red to yellow; from half upward it runs yellow to
            // green, so 0.75 lands midway between yellow and green.
            if (clampedHealth < 0.5f)
                tempColor = Color.Lerp(Color.red, Color.yellow, clampedHealth * 2f);
            else
                tempColor = Color.Lerp(Color.yellow, Color.green, (clampedHealth - 0.5f) * 2f);
                
            ECG.Color = tempColor;

            if (health == 0f && ECG.FlatLine == false)
                ECG.FlatLine = true;
            else if (health > 0f && ECG.FlatLine == true)
                ECG.FlatLine = false;

            // A flat line always runs at speed 1, overriding the speed computed above.
            if (ECG.FlatLine == true)
                ECG.Speed = 1f;

            ECG.RefreshECG();
            // Recording the values last, after the refresh, means only genuine changes rebuild the
            // trace.
            previousHealth = health;
            previousMaxHealth = maxHealth;
        }
    }

    public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
    {
        worldControl.RegisterViewControlForData<HealthData>(dataName, (x) => 
        {
            Health = x.Health;
            MaximumHealth = x.MaximumHealth;
        });
    }



    /// <summary>
    /// Locks the trace into a red flat line at speed 1; the isCinematic flag keeps MonitorHealth
    /// from undoing it.
    /// </summary>
    internal void ForceCinematicFlatLine()
    {
        isCinematic = true;
        ECG.FlatLine = true;
        ECG.Color = Color.red;
        ECG.Speed = 1f;
        ECG.RefreshECG();
    }

}
