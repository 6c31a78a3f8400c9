using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Central game class responsible for jumping state and showing progress towards jump
/// completion.
/// </summary>
public class TransitionManager : Singleton<TransitionManager>
{
    #region Table of Contents

    // 0. Debug
    // 1. Jump and Scanning
    //      1.1 Jumping
    //      1.2 Scanning
    // 2. Deadnaut Deployment
    //      2.1 Entrance Porthole
    // 3. Deadnaut Extraction
    // 4. Jumping Proper
    // 5. Extensions

    #endregion

    #region Fields

    [SerializeField]
    private LabelViewControl portholeLabelViewControl;

    [SerializeField]
    private ParticleSystem starParticleSystem;

    [SerializeField]
    private ParticleSystem[] jumpParticleSystems;

    private AudioSource scannerSound;

    [SerializeField]
    private AudioClip scannerSoundClip;

    [SerializeField]
    private AudioClip scannerPing;

    private bool atDestination;

    private bool coursePlotted;

    private Vector3 jumpFieldOriginalPosition;

    private Vector3 gameCameraPosition;

    private Quaternion gameCameraRotation;

    private bool inTransit;

    private bool haveDestination;

    private bool doingExtraction;

    private bool missionCompleted;

    private bool performingScan;

    private static ScalableMesh scannerMesh;

    private int deploymentStage;

    private bool doingDeployment;

    private int extractionStage;

    private Vector3 worldCameraStartPosition;

    private Vector3 gameCameraStartPosition;

    private bool shakingCamera;

    private float secondsUntilArrival = -1;

    private Dictionary<string,System.Func<bool>> runningTransitionEffects = new Dictionary<string,System.Func<bool>>(32);

    #endregion

    #region 0. Debug

    public static void DumpCurrentTransitionStates ( )
    {
#if DEVELOPMENT_BUILD || UNITY_EDITOR
        Debug.Log( "### BEGIN TRANSITION EFFECT STATES DUMP" );

        Debug.Log( $"# {nameof( Singleton<TransitionManager>.Instance.atDestination )}: {Singleton<TransitionManager>.Instance.atDestination}" );
        Debug.Log( $"# {nameof( Singleton<TransitionManager>.Instance.coursePlotted )}: {Singleton<TransitionManager>.Instance.coursePlotted}" );
        Debug.Log( $"# {nameof( Singleton<TransitionManager>.Instance.inTransit )}: {Singleton<TransitionManager>.Instance.inTransit}" );

        Debug.Log( $"# {nameof( Singleton<TransitionManager>.Instance.deploymentStage )}: {Singleton<TransitionManager>.Instance.deploymentStage}" );
        Debug.Log( $"# {nameof( Singleton<TransitionManager>.Instance.doingDeployment )}: {Singleton<TransitionManager>.Instance.doingDeployment}" );
        Debug.Log( $"# {nameof( Singleton<TransitionManager>.Instance.doingExtraction )}: {Singleton<TransitionManager>.Instance.doingExtraction}" );
        Debug.Log( $"# {nameof( Singleton<TransitionManager>.Instance.extractionStage )}: {Singleton<TransitionManager>.Instance.extractionStage}" );

        Debug.Log( $"# {nameof( Singleton<TransitionManager>.Instance.haveDestination )}: {Singleton<TransitionManager>.Instance.haveDestination}" );
        Debug.Log( $"# {nameof( Singleton<TransitionManager>.Instance.missionCompleted )}: {Singleton<TransitionManager>.Instance.missionCompleted}" );
        Debug.Log( $"# {nameof( Singleton<TransitionManager>.Instance.performingScan )}: {Singleton<TransitionManager>.Instance.performingScan}" );

        Debug.Log( $"# {nameof( Singleton<TransitionManager>.Instance.runningTransitionEffects )} Count: {Singleton<TransitionManager>.Instance.runningTransitionEffects.Count}" );

        Debug.Log( "### END TRANSITION EFFECT STATES DUMP" );
#endif
    }

    public static void ResetTransitions( )
    {
        Singleton<TransitionManager>.Instance.atDestination = false;
        Singleton<TransitionManager>.Instance.coursePlotted = false;
        Singleton<TransitionManager>.Instance.inTransit = false;

        Singleton<TransitionManager>.Instance.deploymentStage = 0;
        Singleton<TransitionManager>.Instance.doingDeployment = false;

        Singleton<TransitionManager>.Instance.doingExtraction = false;
        Singleton<TransitionManager>.Instance.extractionStage = 0;

        Singleton<TransitionManager>.Instance.haveDestination = false;
        Singleton<TransitionManager>.Instance.missionCompleted = false;

        Singleton<TransitionManager>.Instance.performingScan = false;
    }

    public static void AddRunningTransitionEffect(string name,System.Func<bool> effectCompleter )
    {
        Singleton<TransitionManager>.Instance.runningTransitionEffects.Remove(name);
        Singleton<TransitionManager>.Instance.runningTransitionEffects.Add(name,effectCompleter);
    }

    public static bool AreTransitionsRunning
    {
        get
        {
            return Singleton<TransitionManager>.Instance.runningTransitionEffects.Count > 0;
        }
    }

    public static bool IsTransitionRunning ( string name )
    {
        return Singleton<TransitionManager>.Instance.runningTransitionEffects.ContainsKey( name );
    }

#endregion

#region 1. Jump and Scanning

#region 1.1 Jumping

    private void Start ( )
    {
        if ( scannerSound == null )
        {
            GameObject soundPlayer = new GameObject("Scanner Sound Player");
            scannerSound = soundPlayer.AddComponent<AudioSource>();
            scannerSound.clip = scannerSoundClip;
            soundPlayer.transform.parent = CameraManager.Camera.transform;
            soundPlayer.transform.localPosition = Vector3.zero;
            soundPlayer.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable;
        }

        StartCoroutine( CheckRunningTransitions() );

        for ( int p = 0;p < jumpParticleSystems.Length;p++ )
        {
            ParticleSystem ps = jumpParticleSystems[ p ];
            float distance = Vector3.Distance( CameraManager.Camera.transform.position,ps.transform.position );
            Vector3 psPosition = CameraManager.Camera.transform.forward * distance;

            if ( p == 1 )
            {
                jumpFieldOriginalPosition = psPosition;
            }

            ps.transform.position = psPosition;
            ps.transform.LookAt( CameraManager.Camera.transform );
        }

        gameCameraPosition = CameraManager.Camera.transform.position;
        gameCameraRotation = CameraManager.Camera.transform.rotation;

        worldCameraStartPosition = CameraManager.WorldCamera.transform.position;
        gameCameraStartPosition = CameraManager.Camera.transform.position;
    }

    private void Update ( )
    {
        // Skip transition implementation by pressing ESCAPE in appropriate states
        if ( Input.GetKeyDown( KeyCode.Escape ) && GameStateManager.IsGameStateActive<MidMissionGameState>( ) )
        {
            if ( InTransit || PerformingScan || ( DoingDeployment && DeploymentStage == 0 ) )
            {
                SkipTransition();
            }
        }

        if ( Input.GetKeyDown( KeyCode.KeypadPeriod ) )
        {
            DumpCurrentTransitionStates();
        }
    }

    public static void FixCameras()
    {
        CameraManager.Camera.transform.position = Singleton<TransitionManager>.Instance.gameCameraPosition;
        CameraManager.Camera.transform.rotation = Singleton<TransitionManager>.Instance.gameCameraRotation;
    }

    public static void ResetTransition ( )
    {
        Singleton<TransitionManager>.Instance.atDestination = false;
        Singleton<TransitionManager>.Instance.inTransit = false;
        Singleton<TransitionManager>.Instance.secondsUntilArrival = -1;
        Singleton<TransitionManager>.Instance.coursePlotted = false;
        MidMissionGameState.DisableNewCampaignIntroduction( );
    }

    public static void DebugAtDestination ( )
    {
        Singleton<TransitionManager>.Instance.atDestination = true;
    }

    public static bool IsCoursePlotted
    {
        get
        {
            return Singleton<TransitionManager>.Instance.coursePlotted;
        }
    }

    public static void MarkCourseAsPlotted()
    {
        if ( !Singleton<TransitionManager>.Instance.coursePlotted )
        {
            MFDWorldControl.FlashDeployButton();
        }
        
        Singleton<TransitionManager>.Instance.coursePlotted = true;
    }

    public static bool AtDestination
    {
        get
        {
            return Singleton<TransitionManager>.Instance.atDestination;
        }
    }

    public static bool InTransit
    {
        get
        {
            return Singleton<TransitionManager>.Instance.inTransit;
        }
    }

    public static float SecondsUntilArrival
    {
        get
        {
            return Singleton<TransitionManager>.Instance.secondsUntilArrival;
        }
    }

    public static bool HaveDestination
    {
        get
        {
            return Singleton<TransitionManager>.Instance.haveDestination;
        }
    }

    public static bool DoingExtraction
    {
        get
        {
            return Singleton<TransitionManager>.Instance.doingExtraction;
        }
    }

    public static void DoIntroText()
    {
        Singleton<TransitionManager>.Instance.StartCoroutine( Singleton<TransitionManager>.Instance.DoJump( true ) );
        TransitionManager.AddRunningTransitionEffect("jump",() => !InTransit && AtDestination && !Singleton<TransitionManager>.Instance.shakingCamera);
    }

    public static void DoNormalJump()
    {
        Singleton<TransitionManager>.Instance.StartCoroutine( Singleton<TransitionManager>.Instance.DoJump( false ) );
        TransitionManager.AddRunningTransitionEffect("jump",() => !InTransit && AtDestination && !Singleton<TransitionManager>.Instance.shakingCamera);
    }

#endregion

#region 1.2 Scanning

    public static void DoShipScan()
    {
        Singleton<TransitionManager>.Instance.StartCoroutine( Singleton<TransitionManager>.Instance.DoScan() );
        TransitionManager.AddRunningTransitionEffect("scanforship",() => !Singleton<TransitionManager>.Instance.performingScan);
    }

#endregion

#endregion

#region 2. Deadnaut Deployment

    public static void DoDeadnautExtraction()
    {
        Singleton<TransitionManager>.Instance.StartCoroutine( Singleton<TransitionManager>.Instance.DoExtraction() );
        TransitionManager.AddRunningTransitionEffect("extraction",() => !Singleton<TransitionManager>.Instance.doingExtraction);
    }

    public static void DoDeadnautDeployment()
    {
        Singleton<TransitionManager>.Instance.StartCoroutine( Singleton<TransitionManager>.Instance.DoDeployment() );
        TransitionManager.AddRunningTransitionEffect("deployment",() => !Singleton<TransitionManager>.Instance.doingDeployment);
    }

#region 2.1 Entrance Porthole

    public static bool MissionCompleted
    {
        get
        {
            return Singleton<TransitionManager>.Instance.missionCompleted;
        }
    }

    public static void MarkMissionCompleted()
    {
        Singleton<TransitionManager>.Instance.missionCompleted = true;
        Singleton<TransitionManager>.Instance.atDestination = false;
        Singleton<TransitionManager>.Instance.haveDestination = false;
        Singleton<TransitionManager>.Instance.coursePlotted = false;
    }

    public static void SkipTransition()
    {
        System.Action triggeredAction = null;

        if ( InTransit )
        {
            triggeredAction = () =>
            {
                Singleton<TransitionManager>.Instance.atDestination = true;
                Singleton<TransitionManager>.Instance.haveDestination = true;
                Singleton<TransitionManager>.Instance.coursePlotted = true;
                DoShipScan( );
            };
        }

        if ( PerformingScan )
        {
            triggeredAction = () =>
            {
                Singleton<TransitionManager>.Instance.atDestination = true;
                Singleton<TransitionManager>.Instance.haveDestination = true;
                Singleton<TransitionManager>.Instance.coursePlotted = true;
                DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseLocation( DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location );
                Singleton<TransitionManager>.Instance.scannerSound.Stop();
                Singleton<TransitionManager>.Instance.DoPostScanButtonFlashes();
            };
        }

        if ( DoingDeployment )
        {
            triggeredAction = ( ) =>
            {
                Singleton<TransitionManager>.Instance.atDestination = true;
                Singleton<TransitionManager>.Instance.haveDestination = true;
                Singleton<TransitionManager>.Instance.coursePlotted = true;
                Singleton<TransitionManager>.Instance.deploymentStage = 1;
                DoDeadnautDeployment( );
            };
        }

        if ( InTransit || DoingDeployment || PerformingScan )
        {
            Singleton<TransitionManager>.Instance.StopAllCoroutines( );
            Singleton<TransitionManager>.Instance.portholeLabelViewControl.ApplyPerMaterialProperty( "_Alpha",0f );

            foreach ( ParticleSystem jumpPs in Singleton<TransitionManager>.Instance.jumpParticleSystems )
            {
                jumpPs.Stop();
            }

            Singleton<TransitionManager>.Instance.starParticleSystem.Play();

            Singleton<TransitionManager>.Instance.secondsUntilArrival = -2;
            Singleton<TransitionManager>.Instance.inTransit = false;
            Singleton<TransitionManager>.Instance.atDestination = false;
            Singleton<TransitionManager>.Instance.shakingCamera = false;

            Singleton<TransitionManager>.Instance.coursePlotted = false;
            Singleton<TransitionManager>.instance.performingScan = false;
            Singleton<TransitionManager>.instance.doingDeployment = false;
            Singleton<TransitionManager>.instance.doingExtraction = false;
            Singleton<TransitionManager>.instance.missionCompleted = false;
            Singleton<TransitionManager>.Instance.haveDestination = false;
            Singleton<TransitionManager>.instance.deploymentStage = 0;
            Singleton<TransitionManager>.instance.extractionStage = 0;

            CameraManager.WorldCamera.transform.position = Singleton<TransitionManager>.Instance.worldCameraStartPosition;
            CameraManager.Camera.transform.position = Singleton<TransitionManager>.Instance.gameCameraStartPosition;

            LibraryWorldControl.UpdateCurrentStarMapLocation( DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex );
            MidMissionGameState.DisableNewCampaignIntroduction( );

            Singleton<TransitionManager>.Instance.StartCoroutine( Singleton<TransitionManager>.Instance.CheckRunningTransitions() );
        }

        if ( triggeredAction != null )
        {
            triggeredAction();
        }
    }

#endregion

#endregion

#region 3. Deadnaut Extraction

    /// <summary>
    /// Responsible for checking all running transition effects to see if they need removing.
    /// </summary>
    private IEnumerator CheckRunningTransitions()
    {
        WaitForSeconds wfs = new WaitForSeconds( 0.1f );
        var transitionList = new List<KeyValuePair<string,System.Func<bool>>>(8);

        while ( true )
        {
            if ( runningTransitionEffects.Count > 0 )
            {
                transitionList.Clear();
                transitionList.AddRange( runningTransitionEffects );

                for ( int p = 0;p < transitionList.Count;p++ )
                {
                    if ( transitionList[p].Value())
                    {
                        runningTransitionEffects.Remove( transitionList[p].Key );
                    }
                }
            }

            yield return wfs;
        }
    }

    private void DoPostScanButtonFlashes()
    {
        if ( MidMissionGameState.DoingIntroduction )
        {
            MFDWorldControl.FlashEquipButton();
        }
        else
        {
            IEnumerable<DeadnautAgentGameEntity> agents = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>();

            foreach ( DeadnautAgentGameEntity agent in agents )
            {
                string reason = string.Empty;

                if ( !agent.CanBeDeployed(out reason) )
                {
                    MFDWorldControl.FlashEquipButton();
                    break;
                }
            }
        }

        MFDWorldControl.FlashDeployButton();
    }

    #endregion

    #region 1.2 Scanning

    /// <summary>
    /// Check to see if we are performing a ship scan, used to make sure
    /// the game doesn't continue until we are done and don't trigger state
    /// changes when we are
    /// </summary>
    public static bool PerformingScan
    {
        get
        {
            return Singleton<TransitionManager>.Instance.performingScan;
        }
    }

    private IEnumerator DoScan()
    {
        performingScan = true;
        yield return new WaitForSeconds(3.5f);
        portholeLabelViewControl.Text = string.Empty;
        portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha",1);

        portholeLabelViewControl.Renderer.enabled = true;

        Material scanMaterial = SpecialEffectsManager.GetMaterial("ScannerMaterial",false);
        Vector3 startingScannerPosition = CameraManager.UserInterfaceCamera.transform.position + CameraManager.UserInterfaceCamera.transform.forward * 1;
        Vector3 scannerPosition = startingScannerPosition;

        System.Func<Vector3> newScanTarget = ( ) =>
        {
            return new Vector3( startingScannerPosition.x + Random.Range( -0.5f,0.5f ),startingScannerPosition.y + Random.Range( -0.5f,0.5f ),startingScannerPosition.z );
        };

        Vector3 scannerTarget = newScanTarget();

        float startingScale = 5.5f;
        float previousScale = startingScale;
        float scaleTarget = startingScale + Random.Range( -0.4f, 0.4f );

        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        if ( TransitionManager.scannerMesh == null )
        {
            TransitionManager.scannerMesh = new ScalableMesh( SpecialEffectsManager.GetQuadMesh(), true );
            TransitionManager.scannerMesh.Scale( startingScale );
        }

        var scanStrings = new List<string>(){
                                                "SCANNING FOR DERELICTS...",
                                                "SEARCHING FOR STRUCTURAL COMPOUNDS...",
                                                "ANAYLSING LOCAL METALLIC DEBRIS...",
                                                "ALIGNING SENSORS FOR ORGANIC SIGNATURES...",
                                                "SAMPLING BACKGROUND RADIATION FOR ANOMALIES..."
                                            };

        portholeLabelViewControl.Text += scanStrings.Random();

        Vector3 scanVelocity = Vector3.zero;
        float totalDistance = Vector3.Distance(scannerPosition, scannerTarget);
        int scansToPerform = Random.Range(3, 5);
        float meshScale = startingScale;
        float scanAlpha = 0;
        float scanAlphaTarget = 1f;
        float scanVolume = 1f;

        scannerSound.pan = 0f;
        scannerSound.time = 0;
        scannerSound.volume = 0.2f * scanVolume * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume;
        scannerSound.Play();

        while ( true )
        {
            float distance = Vector3.Distance( scannerPosition,scannerTarget );

            // Scan fade in/out of meshes
            propertyBlock.Clear();
            propertyBlock.AddFloat( "_Alpha",scanAlpha );
            scanAlpha = Mathf.MoveTowards( scanAlpha,scanAlphaTarget,1 * Time.deltaTime );

            scannerPosition = Vector3.SmoothDamp( scannerPosition,scannerTarget,ref scanVelocity,1 );

            meshScale = Mathf.MoveTowards( meshScale, scaleTarget, 0.95f * Time.deltaTime );

            scannerMesh.Scale( meshScale );

            Graphics.DrawMesh(scannerMesh.Mesh, scannerPosition, Quaternion.identity, scanMaterial, UserInterfaceManager.UserInterfaceLayer, CameraManager.UserInterfaceCamera, 0, propertyBlock);

            if ( Vector3.Distance( scannerPosition,scannerTarget ) <= 0.05f && scansToPerform > 0 )
            {
                scannerTarget = newScanTarget();

                previousScale = scaleTarget;
                scaleTarget = startingScale + Random.Range( -0.4f,0.4f );

                totalDistance = Vector3.Distance( scannerPosition,scannerTarget );

                scansToPerform--;
            }
            else if ( scansToPerform <= 0 )
            {
                break;
            }

            yield return null;
        }

        portholeLabelViewControl.Text += "\nSHIP DETECTED, GATHERING DATA...";

        scanAlpha = 1;
        scanAlphaTarget = 0.5f;
        float scanEndTime = Time.time + Random.Range( 5f,6.5f );
        bool fadeScan = false;

        while ( true )
        {
            if ( !fadeScan && Time.time >= scanEndTime)
            {
                fadeScan = true;
                scanAlphaTarget = 0;
            }
            else if ( fadeScan && scanAlpha == 0 && scanVolume == 0 )
            {
                scannerSound.Stop();
                break;
            }

            scannerSound.volume = 0.2f * scanVolume * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume;
            scanVolume = Mathf.MoveTowards( scanVolume,0f,0.5f * Time.deltaTime );

            // Scan fade in/out of meshes
            propertyBlock.Clear();
            propertyBlock.AddFloat( "_Alpha",scanAlpha );
            scanAlpha = Mathf.MoveTowards( scanAlpha,scanAlphaTarget,1.5f * Time.deltaTime );

            Graphics.DrawMesh(scannerMesh.Mesh, scannerPosition, Quaternion.identity, scanMaterial, UserInterfaceManager.UserInterfaceLayer, CameraManager.UserInterfaceCamera, 0, propertyBlock);

            if ( scanAlpha == scanAlphaTarget )
            {
                if ( scanAlpha == 1 )
                {
                    scanAlphaTarget = 0.5f;
                }
                else
                {
                    scanAlphaTarget = 1;
                }
            }

            yield return null;
        }

        portholeLabelViewControl.Text += "\n\nSCAN COMPLETE, RESULTS DOWNLOADED TO DATABASE";

        float labelAlpha = 1;
        float labelTargetAlpha = 0;

        DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseLocation( DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location );

        scannerSound.pan = 0.95f;
        scannerSound.volume = 1;
        scannerSound.PlayOneShot(scannerPing, 0.15f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);

        yield return new WaitForSeconds(0.5f);

        while(true)
        {
            portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha",labelAlpha);
            labelAlpha = Mathf.MoveTowards(labelAlpha,labelTargetAlpha,0.5f * Time.deltaTime);

            if ( labelAlpha == 0 )
            {
                portholeLabelViewControl.Renderer.enabled = false;
                break;
            }

            yield return null;
        }

        DoPostScanButtonFlashes();
        performingScan = false;
    }

    #endregion

    #region 2.1 Entrance Porthole

    /// <summary>
    /// Return which deployment stage we are at, mainly used for skipping the
    /// deployment animation.
    /// </summary>
    public static int DeploymentStage
    {
        get
        {
            return Singleton<TransitionManager>.Instance.deploymentStage;
        }
    }

    /// <summary>
    /// See if we are currently doing a deadnaut deployment animation.
    /// </summary>
    public static bool DoingDeployment
    {
        get
        {
            return Singleton<TransitionManager>.Instance.doingDeployment;
        }
    }

    private IEnumerator DoDeployment()
    {
        doingDeployment = true;
        CharacterBezelWorldControl.ConfigureEquipScreenForMap();

        // Stage 0, play the intro text and animations
        if ( deploymentStage == 0 )
        {
            portholeLabelViewControl.Text = string.Empty;
            portholeLabelViewControl.ApplyPerMaterialProperty( "_Alpha",1 );

            portholeLabelViewControl.Renderer.enabled = true;

            deploymentStage = 0;

            var introStrings = new string[]{"DEADNAUTS DISEMBARKING...",
                                            "RELEASING DOCKING CLAMPS...",
                                            string.Empty,
                                            "SHUTTLE IS NOW ENROUTE... STANDBY",
                                            string.Empty,
                                            "BREACH SUCCESSFUL, SWITCHING TO DEEP SCANNER..."};

            var stringDelays = new float[]{2,1.75f,0,6.5f,0,2};
            string introString = string.Empty;

            for ( int p = 0;p < introStrings.Length;p++ )
            {
                if ( p == 1 )
                {
                    StartCoroutine( CameraShake( 0.75f,0.008f,false,false ) );
                    UserInterfaceManager.PlayDockingClampSound();
                }

                introString += introStrings[ p ] + "\n";
                portholeLabelViewControl.Text = introString;
                yield return new WaitForSeconds( stringDelays[p] );
            }
        }

        GlitchManager.SetSpikeGlitchingState( false );

        float currentGlitchLevel = GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Data);
        float targetGlitchLevel = 0.75f;
        float black = 0;
        float blackTarget = 1f;
        float speed = 0.45f;

        while(true)
        {
            currentGlitchLevel = Mathf.MoveTowards(currentGlitchLevel, targetGlitchLevel, speed * Time.deltaTime);
            GlitchManager.SetSignalOverride(currentGlitchLevel);

            black = Mathf.MoveTowards(black, blackTarget, speed * Time.deltaTime);
            VirtualScreenManager.BlackLevel = black;

            if(currentGlitchLevel == targetGlitchLevel && black == blackTarget)
            {
                break;
            }

            yield return null;
        }

        deploymentStage = 1;
        MapGameState.PrepareNextMissionDuringActivation();
        GameStateManager.SetGameState<MapGameState>(true);

        blackTarget = 0;

        yield return new WaitForSeconds( 0.75f );

        while(true)
        {
            black = Mathf.MoveTowards(black, blackTarget, 1.25f * speed * Time.deltaTime);
            VirtualScreenManager.BlackLevel = black;

            if(black == blackTarget)
            {
                break;
            }

            yield return null;
        }

        deploymentStage = 0;

        portholeLabelViewControl.Renderer.enabled = false;

        GlitchManager.SetSignalOverride(-1);
        GlitchManager.SetSpikeGlitchingState( true );

        doingDeployment = false;
    }

    #endregion

    #region 3. Deadnaut Extraction

    /// <summary>
    /// Return which extraction stage we are at, mainly used for skipping the
    /// extraction animation.
    /// </summary>
    public static int ExtractionStage
    {
        get
        {
            return Singleton<TransitionManager>.Instance.extractionStage;
        }
    }

    private IEnumerator DoExtraction()
    {
        doingExtraction = true;
        extractionStage = 0;
        GlitchManager.SetSpikeGlitchingState( false );

        float currentGlitchLevel = GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Data);
        float targetGlitchLevel = 0.75f;

        portholeLabelViewControl.Text = string.Empty;
        portholeLabelViewControl.ApplyPerMaterialProperty( "_Alpha",1 );

        portholeLabelViewControl.Renderer.enabled = true;

        portholeLabelViewControl.Text = "EXTRACTION IN PROGRESS\nPLEASE STAND BY...";

        float black = 0;
        float blackTarget = 1f;
        float speed = 0.65f;

        while(true)
        {
            currentGlitchLevel = Mathf.MoveTowards(currentGlitchLevel, targetGlitchLevel, speed * Time.deltaTime);
            GlitchManager.SetSignalOverride(currentGlitchLevel);

            black = Mathf.MoveTowards(black, blackTarget, speed * Time.deltaTime);
            VirtualScreenManager.BlackLevel = black;

            if(black == blackTarget && currentGlitchLevel == targetGlitchLevel)
            {
                break;
            }

            yield return null;
        }

        extractionStage = 1;

        float extractionEndTime = Time.time + 7;
        float labelAlpha = 1;
        float labelAlphaTarget = 0.5f;
        blackTarget = 0;

        while(true)
        {
            black = Mathf.MoveTowards(black, blackTarget, 1.5f * speed * Time.deltaTime);
            VirtualScreenManager.BlackLevel = black;

            labelAlpha = Mathf.MoveTowards(labelAlpha,labelAlphaTarget,1.4f * speed * Time.deltaTime);
            portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha",labelAlpha);

            if ( labelAlpha == labelAlphaTarget )
            {
                if ( labelAlpha == 1 )
                {
                    labelAlphaTarget = 0.5f;
                }
                else
                {
                    labelAlphaTarget = 1;
                }
            }

            if(Time.time >= extractionEndTime && labelAlpha == 1 && black == blackTarget)
            {
                break;
            }

            yield return null;
        }

        targetGlitchLevel = 0.95f;
        labelAlphaTarget = 0;
        blackTarget = 0;
        extractionStage = 2;
        speed *= 0.35f;
        portholeLabelViewControl.Text = "EXTRACTION IN PROGRESS\nPLEASE STAND BY...\n\nEXTRACTION SUCCESSFUL\nRESTORING EXTERNAL SENSORS";

        while ( true )
        {
            currentGlitchLevel = Mathf.MoveTowards(currentGlitchLevel, targetGlitchLevel, speed * Time.deltaTime);
            GlitchManager.SetSignalOverride(currentGlitchLevel);

            labelAlpha = Mathf.MoveTowards(labelAlpha,labelAlphaTarget,1.5f * speed * Time.deltaTime);
            black = Mathf.MoveTowards(black, blackTarget, speed * Time.deltaTime);
            VirtualScreenManager.BlackLevel = black;

            portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha",labelAlpha);

            if(currentGlitchLevel == targetGlitchLevel && labelAlpha == labelAlphaTarget && black == blackTarget)
            {
                break;
            }

            yield return null;
        }

        extractionStage = 0;

        portholeLabelViewControl.Renderer.enabled = false;

        GlitchManager.SetSignalOverride(-1);
        GlitchManager.SetSpikeGlitchingState( true );

        atDestination = false;
        doingExtraction = false;

        if ( !GameStateManager.IsGameStateActive<GameWinGameState>() && !GameStateManager.IsGameStateActive<GameOverGameState>() )
        {
            StartCoroutine( CameraShake( 1,0.01f,false,false ) );
            UserInterfaceManager.PlayDockingClampSound();
            yield return new WaitForSeconds( 0.25f );
            MFDWorldControl.FlashDeployButton();
        }
    }

    #endregion

    #region 1.1 Jumping

    private IEnumerator DoJump( bool intro = false )
    {
        CameraManager.MakeWorldCameraLookAhead();

        missionCompleted = false;
        portholeLabelViewControl.Text = string.Empty;
        portholeLabelViewControl.ApplyPerMaterialProperty("_Alpha",1);

        portholeLabelViewControl.Renderer.enabled = true;

        var introStrings = new string[]{"RECEIVING COORDINATES FROM EARTH",
                                        "DATA UPLOADED, PLOTTING COURSE",
                                        "INITIATING JUMP SYSTEMS...",
                                        string.Empty,
                                        "JUMPING..."};

        var stringDelays = new float[]{1.0f,1.0f,1.0f,0,1.0f};

        if ( !intro )
        {
            introStrings = new string[]{"ADJUSTING INERTIAL DAMPENERS",
                                        "COMPENSATING FOR STELLAR DRIFT",
                                        "INITIATING JUMP SYSTEMS...",
                                        string.Empty,
                                        "JUMPING..."};

            stringDelays = new float[]{1.0f,1.0f,1.0f,0,1.0f};
        }

        inTransit = true;
        LibraryWorldControl.HidePlotCourseButton();

        string introString = string.Empty;

        for ( int p = 0;p < introStrings.Length;p++ )
        {
            if ( p > 0 )
            {
                haveDestination = true;
            }

            if ( p == 2 )
            {
                UserInterfaceManager.PlayShipShake();
                StartCoroutine( CameraShake( 3.5f,0.03f,false,false ) );
            }

            introString += introStrings[ p ] + "\n";
            portholeLabelViewControl.Text = introString;
            yield return new WaitForSeconds( stringDelays[p] );
        }

        int missionIndex = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex;

        secondsUntilArrival = 8f + UnityEngine.Random.Range((float)missionIndex,missionIndex * 1.5f);

        jumpParticleSystems[ 1 ].transform.position = jumpFieldOriginalPosition;

        foreach ( ParticleSystem ps in jumpParticleSystems )
        {
            ps.Play();
        }

        // Stop and clear the stars
        starParticleSystem.Stop();
        starParticleSystem.Clear();

        StartCoroutine(CountdownETA());

        while ( portholeLabelViewControl.MaterialBlockAlpha > 0 )
        {
            portholeLabelViewControl.Fade(-1 * Time.deltaTime, 0);

            yield return null;
        }
    }

    /// <summary>
    /// Does a camera shake using the game's own camera only, used to give the
    /// impression that the ship is shaking during the jump effect. If there is
    /// an existing camera shake effect active the new one is ignored.
    /// </summary>
    public static void DoGameCameraShake(float duration, float magnitude)
    {
        if(Singleton<TransitionManager>.Instance.shakingCamera)
        {
            return;
        }

        Singleton<TransitionManager>.Instance.shakingCamera = true;
        Singleton<TransitionManager>.Instance.StartCoroutine( Singleton<TransitionManager>.Instance.CameraShake( duration, magnitude, true,true ) );
    }

    /// <summary>
    /// Does a camera shake using both the game and world cameras, used to give the
    /// impression that the ship is shaking during the jump effect.  If there is
    /// an existing camera shake effect active the new one is ignored.
    /// </summary>
    public static void DoWorldCameraShake(float duration, float magnitude)
    {
        if(Singleton<TransitionManager>.Instance.shakingCamera)
        {
            return;
        }

        Singleton<TransitionManager>.Instance.shakingCamera = true;
        Singleton<TransitionManager>.Instance.StartCoroutine( Singleton<TransitionManager>.Instance.CameraShake( duration, magnitude, true,false ) );
    }

    private IEnumerator CameraShake(float cameraShakeTime, float magnitude, bool useCurrentCameraPositions, bool gameCameraOnly)
    {
        GameState activeGameState = GameStateManager.GetActiveGameState();

        // Helps determine how to dampen the shake effect at different levels
        float tick = 0.04f;
        float duration = cameraShakeTime;
        WaitForSeconds wfs = new WaitForSeconds(tick);

        Vector3 gameCamPos = CameraManager.Camera.transform.position;
        Vector3 worldCamPos = CameraManager.WorldCamera.transform.position;

        if(!useCurrentCameraPositions)
        {
            gameCamPos = this.gameCameraStartPosition;
            worldCamPos = this.worldCameraStartPosition;
        }

        while (cameraShakeTime > 0)
        {
            float complete = cameraShakeTime / duration;

            // Helps to reduce a jarring start and finish
            if(complete <= 0.4f)
            {
                complete = Mathf.Lerp(0,1,complete / 0.4f);
            }
            else if(complete >= 0.6f)
            {
                complete = Mathf.Lerp(0,1,(1 - complete) / 0.4f);
            }
            else
            {
                complete = 1;
            }

            float damper = complete;

            float x = Random.value * 2.0f - 1.0f;
            float y = Random.value * 2.0f - 1.0f;
            x *= magnitude * damper;
            y *= magnitude * damper;

            // Shake the cameras
            if(!gameCameraOnly)
            {
                CameraManager.WorldCamera.transform.position = new Vector3(worldCamPos.x + x, worldCamPos.y + y, worldCamPos.z);
            }

            CameraManager.Camera.transform.position = new Vector3(gameCamPos.x + x, gameCamPos.y + y, gameCamPos.z);

            cameraShakeTime = Mathf.Max(0, cameraShakeTime - tick);

            yield return wfs;
        }

        // Reset cameras to the correct positions
        if(!gameCameraOnly)
        {
            CameraManager.WorldCamera.transform.position = worldCamPos;
        }

        CameraManager.Camera.transform.position = gameCamPos;
        shakingCamera = false;
    }

    private IEnumerator CountdownETA()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);
        bool shakeTriggered = false;
        bool moveJumpTriggered = false;

        while(true)
        {
            secondsUntilArrival = Mathf.Max(0, secondsUntilArrival - 0.1f);

            if(shakeTriggered == false && secondsUntilArrival <= 2)
            {
                StartCoroutine(CameraShake(3,0.03f,false,false));
                UserInterfaceManager.PlayShipShakeJumpExit();
                shakeTriggered = true;
            }

            if(moveJumpTriggered == false)
            {
                StartCoroutine(MoveJumpEffect());
                moveJumpTriggered = true;
            }

            if(secondsUntilArrival == 0)
            {
                foreach ( ParticleSystem ps in jumpParticleSystems )
                {
                    ps.Stop();
                }

                starParticleSystem.Play();

                secondsUntilArrival = -2;
                inTransit = false;
                atDestination = true;
                MidMissionGameState.DisableNewCampaignIntroduction( );
                LibraryWorldControl.UpdateCurrentStarMapLocation( DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex );
                DoShipScan();
                break;
            }

            yield return wfs;
        }
    }

    private IEnumerator MoveJumpEffect()
    {
        float duration = secondsUntilArrival;
        Vector3 velocity = Vector3.zero;
        Vector3 target = CameraManager.Camera.transform.position - CameraManager.Camera.transform.forward * 1.5f;

        while(true)
        {
            float t = secondsUntilArrival / duration;

            t *= t * 5;

            jumpParticleSystems[1].transform.position = Vector3.SmoothDamp( jumpParticleSystems[1].transform.position, target, ref velocity, duration * t );

            if ( secondsUntilArrival == 0 )
            {
                break;
            }

            yield return null;
        }
    }

    #endregion
}
