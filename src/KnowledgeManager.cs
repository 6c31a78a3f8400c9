/*
 * Tracks a campaign's knowledge economy. Knowledge is earned from mirror objects for species,
 * individual agents, locations, partitions and missions, plus incidental gains, and reduced by
 * equipment purchases, cloning and siphoning. Register builds a mirror for a game object, stores
 * it in the matching dictionary and points the object back at it. BuildScoreCache sums each
 * dictionary's mirror scores into a per-type cache and the earned total, and recomputes spending
 * from the arsenal. Equipment moves between a market and an arsenal, each mapping an item to its
 * cost, while market generation draws random items and rejects names already offered or owned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class KnowledgeManager
{
    /// <summary>
    /// Stays null until AssignStatTracker is called, and the StatTracker property throws while it
    /// is null.
    /// </summary>
    private StatTracker _statTracker;
    public long dbRef = -1;
    /// <summary>
    /// Holds knowledge totals keyed by mirror type. Only BuildScoreCache fills it, with seven keys,
    /// and EarnKnowledge indexes it directly, so a type outside those seven throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<Type, int> _scoreCache = new Dictionary<Type, int>();

    public StatTracker StatTracker
    {
        get
        {
            if( _statTracker == null){throw new Exception("No stat tracker found; must assign to Knowledge Manager with existing deadnaut crew");}
            return _statTracker;
        }
    }

    private int earned;
    /// <summary>
    /// Example: earned 5000, incidental 200, spent 1500, cloning bill 3000 and siphoned 250 leave
    /// 5000 + 200 - 4750 = 450 available.
    /// </summary>
    public int KnowledgeAvailable { get { return earned + IncidentalKnowledge - ( spent + CloningBill + _siphoned); }}
    public int KnowledgeEarned { get { return earned; } }
    private int spent;
    public int KnowledgeSpent { get { return spent; } }
    private int _siphoned;
    public int Siphoned { get { return _siphoned; } }
    /// <summary>
    /// BuildScoreCache never touches this public field, so incidental gains survive a rebuild of
    /// the earned total.
    /// </summary>
    public int _incidentalKnowledge = 0;
    public int IncidentalKnowledge { get { return _incidentalKnowledge; } }
    private int _cloningBill = 0;
    public int CloningBill { get { return _cloningBill; } }
    /// <summary>
    /// Static, so every manager shares it, and each successful Mutate adds it once to the cloning
    /// bill.
    /// </summary>
    private static int cloneCost = 3000;
    
    
    public static int CloneCost {get { return 
        cloneCost ; } }

    /// <summary>
    /// Register fills these dictionaries, each mapping a game object to the mirror that scores what
    /// is known about it.
    /// </summary>
    public Dictionary<AgentTemplate, AlienSpeciesMirror> AlienSpeciesKnowledge = new Dictionary<AgentTemplate, AlienSpeciesMirror>();
    public Dictionary<AgentTemplate, EnemySpeciesMirror> EnemySpeciesKnowledge = new Dictionary<AgentTemplate, EnemySpeciesMirror>();
    public Dictionary<EnemyAgentGameModel, EnemyAgentMirror> EnemyAgentIndividuals = new Dictionary<EnemyAgentGameModel, EnemyAgentMirror>();
    public Dictionary<AlienAgentGameModel, AlienAgentMirror> HostAgentIndividuals = new Dictionary<AlienAgentGameModel, AlienAgentMirror>();
    public Dictionary<LocationGameModel, LocationMirror> Locations = new Dictionary<LocationGameModel, LocationMirror>();
    public Dictionary<PartitionGameModel, PartitionMirror> Partitions = new Dictionary<PartitionGameModel, PartitionMirror>();
    public Dictionary<Mission, MissionMirror> Missions = new Dictionary<Mission, MissionMirror>();
    
    /// <summary>
    /// Arsenal maps owned items to the cost recorded when they were bought, and spent is always
    /// recomputed as the sum of its values. Market maps offered items to the cost fixed when they
    /// were listed.
    /// </summary>
    private Dictionary<ArtifactGameModel, int> Arsenal = new Dictionary<ArtifactGameModel, int>();
    private Dictionary<ArtifactGameModel, int> Market = new Dictionary<ArtifactGameModel, int>();

    #region Manage

    /// <summary>
    /// The cache is built first so EarnKnowledge has keys straight away. Starting equipment is
    /// listed with a cost modifier of 0 and bought at once. At this point available knowledge is 0,
    /// so each purchase goes through only if its recorded cost is at most 0.
    /// </summary>
    public KnowledgeManager( bool loadStartingEquipment = true)
    {
        BuildScoreCache();
        
        if( loadStartingEquipment )
        {
            foreach(var startingEquipment in Singleton<RootTemplateManager>.Instance.agents.DeadnautTemplate.accessibleArtifacts.Keys)
            {
                AddItemToMarket( startingEquipment , 0);
                PurchaseItem( startingEquipment );
            }
        }
    }

    public void AssignStatTracker( StatTracker statTracker )
    {
        _statTracker = statTracker;
    }
    
    /// <summary>
    /// Scores change here but the cache is not rebuilt, so earned stays stale until BuildScoreCache
    /// runs.
    /// </summary>
    public void ForceSetKnownAll()
    {
        AlienSpeciesKnowledge.Values.ForEach( m => m.SetKnownAll());
        EnemySpeciesKnowledge.Values.ForEach( m => m.SetKnownAll());
        EnemyAgentIndividuals.Values.ForEach( m => m.SetKnownAll());
        HostAgentIndividuals.Values.ForEach( m => m.SetKnownAll());
        Locations.Values.ForEach( m => m.SetKnownAll());
        Partitions.Values.ForEach( m => m.SetKnownAll());
        Missions.Values.ForEach( m => m.SetKnownAll());
    }

    public void InitialiseMission( Mission mission , bool initialiseLocation )
    {
        // A level-1 mission also reveals every registered alien species.
        if( mission.Level == 1)
        {
            InitialiseCampaignKnowledge();
        }
    
        // Everything about the mission is revealed except ShipLog. The cache is then rebuilt so
        // earned reflects the new scores.
        mission.Knowledge.SetKnownAll( exclusions:new string[]{ "ShipLog" });
        if( initialiseLocation ) { InitialiseLocation( mission.Location ); }
        BuildScoreCache();
    }

    /// <summary>
    /// Both null checks throw before any mirror is touched.
    /// </summary>
    public void InitialiseLocation(LocationGameModel loc )
    {
        if( loc == null ) { throw new Exception( "Can't initialise mission, location is null"); }
        if( loc.Knowledge == null){throw new Exception("Can't initialise mission, location's mirror is null");}
        loc.Knowledge.SetKnownAll();
        BuildScoreCache();
    }

    void InitialiseCampaignKnowledge()
    {
        AlienSpeciesKnowledge.Values.ForEach( m => m.SetKnownAll());
    }

    #endregion

    #region Getters

    public List<AlienSpeciesMirror> GetAlienSpeciesKnowledge()
    {
        return AlienSpeciesKnowledge.Values.ToList();
    }
    /// <summary>
    /// Builds one entry per registered location. The crew mirrors are read from each location's own
    /// Crew list, not from HostAgentIndividuals.
    /// </summary>
    public Dictionary<LocationGameModel, List<AlienAgentMirror>> GetAliensCrewKnowledge()
    {
        return Locations
            .Select( loc => new { location = loc.Key, crew = loc.Key.Crew.Select(c => c.Knowledge).ToList() })
            .ToDictionary( l => l.location , l => l.crew );
    }
    public List<LocationMirror> GetLocationKnowledge()
    {
        // Sorts by the campaign level of each location's mission. OrderBy is stable, so locations
        // on the same level keep dictionary order.
        return Locations.OrderBy(loc => loc.Key.CampaignMission.Level).Select( loc => loc.Value).ToList();
    }
    public List<EnemySpeciesMirror> GetThreatKnowledge()
    {
        return EnemySpeciesKnowledge.Values.ToList();
    }
    public List<EnemyAgentGameModel> GetIndividualThreats(AgentTemplate ofTemplate)
    {
        // Templates are compared by reference, so only individuals built from this exact template
        // match.
        return EnemyAgentIndividuals.Keys.Where( e => e.template == ofTemplate ).ToList();
    }
    public List<MissionMirror> GetMissionKnowledge()
    {
        return Missions.OrderBy( m => m.Key.Level ).Select( m => m.Value ).ToList();
    }

    #endregion

    #region Manage Knowledge

    public void ReceiveIncidentalKnowledge( int amount )
    {
        _incidentalKnowledge += amount;
    }

    /// <summary>
    /// Takes a percentage of earned, rounded up, and applies it only if more than 1000 would
    /// remain. Example: earned 2000 at 5% gives 100, and 1900 &gt; 1000, so 100 is added. Earned
    /// 1050 gives 53, which leaves 997, so the call returns false. Earned itself is not reduced, so
    /// repeated calls keep taking the same amount.
    /// </summary>
    public bool SiphonKnowledge(float percent = 0.05f)
    {
        int amount = Mathf.CeilToInt(earned*percent);

        if( earned - amount > 1000 )
        {
            _siphoned += amount;
            return true;
        }else
        {
            return false;
        }
    }

    /// <summary>
    /// Overwrites the running total rather than adding to it.
    /// </summary>
    public void SetSiphoned( int totalSiphoned ){ _siphoned = totalSiphoned; }

    /// <summary>
    /// Clear followed by Add keeps each type key unique. Recomputing earned from mirror scores
    /// drops any bonus added through EarnKnowledge since the last rebuild.
    /// </summary>
    public void BuildScoreCache()
    {
        _scoreCache.Clear();
        _scoreCache.Add( typeof(AlienSpeciesMirror), GetTotalKnowledge( AlienSpeciesKnowledge.Values ) );
        _scoreCache.Add( typeof(EnemySpeciesMirror), GetTotalKnowledge( EnemySpeciesKnowledge.Values ) );
        _scoreCache.Add( typeof(EnemyAgentMirror), GetTotalKnowledge( EnemyAgentIndividuals.Values ) );
        _scoreCache.Add( typeof(AlienAgentMirror), GetTotalKnowledge( HostAgentIndividuals.Values ) );
        _scoreCache.Add( typeof(LocationMirror), GetTotalKnowledge( Locations.Values ) );
        _scoreCache.Add( typeof(PartitionMirror), GetTotalKnowledge( Partitions.Values ) );
        _scoreCache.Add( typeof(MissionMirror), GetTotalKnowledge( Missions.Values ) );

        // Incidental knowledge is kept apart and added by KnowledgeAvailable.
        earned = _scoreCache.Values.Sum();
        spent = Arsenal.Values.Sum();
    }

    /// <summary>
    /// Keeps the per-type cache and the overall earned total in step. The type must already be a
    /// cache key.
    /// </summary>
    public void EarnKnowledge( Type type, int bonus )
    {
        _scoreCache[type] += bonus;
        earned += bonus;
    }

    int GetTotalKnowledge<T>( IEnumerable<T> mirrors) where T : Mirror
    {
        // Each mirror reports its own score, and the results are summed. An empty collection gives
        // 0.
        return mirrors.Sum( m => m.GetKnowledgeScore() );
    }

    #endregion

    #region Equipment

    /// <summary>
    /// Returns new sets, so changing them does not alter the arsenal or the market.
    /// </summary>
    public HashSet<ArtifactGameModel> GetKnownItems()
    {
        return Arsenal.Keys.ToHashSet();
    }
    public Dictionary<ArtifactTemplateManager.EquipTypes, HashSet<ArtifactGameModel>> GetKnownItemsInCategories()
    {
        return GetKnownItems().SplitIntoEquipTypes();
    }
    public HashSet<ArtifactGameModel> GetMarketItems()
    {
        return Market.Keys.ToHashSet();
    }
    public Dictionary<ArtifactTemplateManager.EquipTypes, HashSet<ArtifactGameModel>> GetMarketItemsInCategories()
    {
        return GetMarketItems().SplitIntoEquipTypes();
    }
    public List<AgentGameModel> GetDeadDeadnauts()
    {
        // Relies on a current sector existing, and lists its dead agents.
        return SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().BringOutTheDead().ToList();
    }

    /// <summary>
    /// Needs at least cloneCost available. Example: 3500 available gives a 0.25 mutation and a bill
    /// 3000 higher, leaving 500.
    /// </summary>
    public bool Mutate(DeadnautAgentGameModel dn )
    {
        if( KnowledgeAvailable >= cloneCost )
        {
            dn.Mutate( 0.25f );
            _cloningBill += cloneCost;
            return true;
        }else
        {
            return false;
        }
    }

    // *** Market Creation

    public void GenerateNewItems( int? forceLevel = null )
    {
        // MarketManager is initialised first, then one suit round and one full market round are
        // generated at LOW quality.
        MarketManager.Initialise();

        var qual = MarketManager.Quality.LOW;
        GenerateSuitRound( qual );

        GenerateMarketRound( qual );
    }

    void GenerateSuitRound( MarketManager.Quality qual )
    {
        // The suit aims at the attachment type that existing suits cover least.
        var suitPriority = GetPrioritySuitAttachmentType();
        var item = TryGetMarketItem( () => MarketManager.GenerateNewSuit( suitPriority , qual ));
        if( item != null ) { AddItemToMarket( item ); }
    }

    /// <summary>
    /// With partial false every category is attempted. With partial true each category is attempted
    /// only on a coin toss. Each accepted item is listed before the next category is generated, so
    /// later attempts see it as a duplicate name.
    /// </summary>
    void GenerateMarketRound( MarketManager.Quality qual, bool partial = false )
    {
        // Creates a "round" of market items - after this there will be the same quantity of items in the market as there are types of equipment
        var method = EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>();

        //Specialist is damage type dependent; military is randomly either kinetic or sonic weapons
        if( !partial || Coin.Toss() )
        {
            var spec =  TryGetMarketItem( () => MarketManager.GenerateNewWeapon( method, EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageEffects>(),qual, true));
            if(spec != null ) { AddItemToMarket(spec );}
        }
        if( !partial || Coin.Toss() )
        {
            // If the first quality toss comes up true the quality is LOW. Otherwise a second toss
            // picks LOW or MED.
            var mil = TryGetMarketItem( () => MarketManager.GenerateNewWeapon( Coin.Toss() ? ArtifactTemplateManager.DamageMethods.BALLISTIC : ArtifactTemplateManager.DamageMethods.BLAST, EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageEffects>(), Coin.Toss() ? MarketManager.Quality.LOW : ( Coin.Toss() ? MarketManager.Quality.LOW : MarketManager.Quality.MED ) , false));
            if( mil != null ) { AddItemToMarket( mil ); }
        }
        if( !partial || Coin.Toss() )
        {
            var stim = TryGetMarketItem( () => MarketManager.GenerateNewStim( EnumExtensions.RandomEnum<AgentTemplate.Attributes>(), qual ));
            if( stim != null) { AddItemToMarket( stim );}
        }
        if( !partial || Coin.Toss() )
        {
            // The damage method and damage effect are each independently either left null or
            // chosen at random.
            var shield = TryGetMarketItem( () => MarketManager.GenerateNewShield( Coin.Toss() ? null : (ArtifactTemplateManager.DamageMethods?)EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>(), Coin.Toss() ? null : (ArtifactTemplateManager.DamageEffects?)EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageEffects>() , qual ));
            if( shield != null) { AddItemToMarket( shield );}
        }
        if( !partial || Coin.Toss() )
        {
            var field = TryGetMarketItem( () => MarketManager.GenerateNewField( Coin.Toss() ? null : (ArtifactTemplateManager.DamageMethods?)EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>(), Coin.Toss() ? null : (ArtifactTemplateManager.DamageEffects?)EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageEffects>() , qual ));
            if( field != null) { AddItemToMarket( field );}
        }
        if( !partial || Coin.Toss()  )
        {
            // The two detection types are each independently null or random. A further toss
            // supplies the last flag.
            var sensor = TryGetMarketItem( () => MarketManager.GenerateNewSensor( Coin.Toss() ? null : (ArtifactTemplateManager.DetectionTypes?)EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>(), Coin.Toss() ? null : (ArtifactTemplateManager.DetectionTypes?)EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>() , qual, Coin.Toss() ));
            if( sensor != null) { AddItemToMarket( sensor );}
        }
        if( !partial || Coin.Toss()  )
        {
            var cloak = TryGetMarketItem( () => MarketManager.GenerateNewCloak( Coin.Toss() ? null : (ArtifactTemplateManager.DetectionTypes?)EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>(), Coin.Toss() ? null : (ArtifactTemplateManager.DetectionTypes?)EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>() , qual ));
            if( cloak != null) { AddItemToMarket( cloak );}
        }
        if( !partial || Coin.Toss() )
        {
            var hack = TryGetMarketItem( () => MarketManager.GenerateNewHackTool( null, qual ));
            if( hack != null) { AddItemToMarket( hack );}
        }
        // LOW quality always tries for a generator. MED needs one toss to succeed and HIGH needs
        // two.
        if( !partial || Coin.Toss() )
        {
            ArtifactGameModel powerGen = null;
            if( qual == MarketManager.Quality.LOW )
            {
                powerGen =  TryGetMarketItem( () => MarketManager.GenerateNewPowerGenerator( qual));
            }else if( Coin.Toss() )
            {
                if( qual == MarketManager.Quality.MED )
                {
                    powerGen =  TryGetMarketItem( () => MarketManager.GenerateNewPowerGenerator( qual));
                }else if( qual == MarketManager.Quality.HIGH && Coin.Toss() )
                {
                    powerGen =  TryGetMarketItem( () => MarketManager.GenerateNewPowerGenerator( qual));
                }
            }
            if( powerGen != null) { AddItemToMarket( powerGen );}
        }
    }

    /// <summary>
    /// Names on the market and in the arsenal are snapshotted once per call. The generator runs up
    /// to attempts times and the first item with an unseen name is returned. If every attempt
    /// collides, or attempts is 0 or less, the result is null.
    /// </summary>
    public ArtifactGameModel TryGetMarketItem(Func<ArtifactGameModel> f, int attempts = 5)
    {
        var currentMarket = GetMarketItems().Select( i => i.name ).ToList().Concat( GetKnownItems().Select( i => i.name ) ).ToHashSet();
        
        for( int i = 0; i < attempts; i++)
        {
            var item = f();
            if( !currentMarket.Contains( item.name ))
            {
                return item;
            }
        }
        return null;
    }

    public void AddItemToMarket( ArtifactGameModel artifactModel, float costModifier = 1)
    {
        // The modifier is set before Cost is read, so the stored price is taken after the modifier
        // is applied. Market.Add throws if the same item is already listed.
        artifactModel.costModifier = costModifier;
        Market.Add( artifactModel, artifactModel.Cost );
    }
    
    public void PurchaseItem( ArtifactGameModel artifactModel )
    {
        // An item not on the market throws, while an unaffordable item is silently left on the
        // market. Callers must check where the item ended up.
        if( !Market.ContainsKey ( artifactModel ) )
        {
            throw new Exception("Cannot add item to arsenal, can't find on market. ");
        }
        var cost = Market[ artifactModel ];
        if( KnowledgeAvailable >= cost)
        {
            Market.Remove( artifactModel );
            Arsenal.Add( artifactModel, cost );
            spent = Arsenal.Values.Sum();
        }
    }
    /// <summary>
    /// Returns the item to the market at the price paid, with no check on available knowledge, and
    /// recomputes spent.
    /// </summary>
    public void UndoPurchaseItem( ArtifactGameModel artifactModel )
    {
        if( !Arsenal.ContainsKey( artifactModel ))
        {
            throw new Exception("Cannot sell item, not in arsenal. ");
        }
        var cost = Arsenal[artifactModel];
        Market.Add( artifactModel, cost );
        Arsenal.Remove( artifactModel );
        spent = Arsenal.Values.Sum();
    }


    public void CreateCloningBillWithBalance( int cloneBalance )
    {
        // Replaces the bill outright, so later Mutate calls add on top of this balance.
        _cloningBill = cloneBalance;
    }
    #endregion

    #region Interface
    
    public IKnowledgeMirror GetKnowledge( AgentTemplate source )
    { 
        // HOST templates are looked up among alien species and all others among enemy species.
        // DEADNAUT templates never get a mirror, so looking one up, or any unregistered template,
        // throws KeyNotFoundException.
        return source.baseAgentType == AgentTemplate.AgentClasses.HOST ? (IKnowledgeMirror)AlienSpeciesKnowledge[source] : EnemySpeciesKnowledge[source];
    }

    /// <summary>
    /// Dispatches on the compile-time T, not the object's runtime type, so any other T throws.
    /// Templates are deduplicated. Every other branch uses Add, so registering the same object
    /// twice throws ArgumentException.
    /// </summary>
    public void Register<T>( T reference )
    {
        if( typeof(T) == typeof(AgentTemplate) )
        {
            var src = (object)reference as AgentTemplate;
            switch( src.baseAgentType)
            {
                case AgentTemplate.AgentClasses.HOST:
                    if( !AlienSpeciesKnowledge.ContainsKey( src ) )
                    {
                        var knowledge = new AlienSpeciesMirror( src , this);
                        src.Knowledge = knowledge;
                        knowledge.KnowledgeManager = this;
                        AlienSpeciesKnowledge.Add( src, knowledge );
                    }
                    break;

                // Deadnaut templates are deliberately given no mirror.
                case AgentTemplate.AgentClasses.DEADNAUT:
                    break;
 
                default:
                    if( !EnemySpeciesKnowledge.ContainsKey( src ) )
                    {
                        var knowledge = new EnemySpeciesMirror( src , this);
                        src.Knowledge = knowledge;
                        knowledge.KnowledgeManager = this;
                        EnemySpeciesKnowledge.Add( src, knowledge );
                    }
                    break;
            }
        }else if( typeof(T) == typeof(EnemyAgentGameModel) )
        {
            var src = (object)reference as EnemyAgentGameModel;  
            var knowledge = new EnemyAgentMirror( src , this);
            src.Knowledge = knowledge;
            knowledge.KnowledgeManager = this;
            EnemyAgentIndividuals.Add(src, knowledge);        
            // The individual is stored first and its template is then registered. Repeated
            // templates are skipped by the ContainsKey check.
            Register<AgentTemplate>( src.template);
        }else if( typeof(T) == typeof(AlienAgentGameModel) )
        {
            var src = (object)reference as AlienAgentGameModel;  
            var knowledge = new AlienAgentMirror( src , this);
            src.Knowledge = knowledge;
            HostAgentIndividuals.Add(src, knowledge);
            knowledge.KnowledgeManager = this;
            Register<AgentTemplate>( src.template );
        }else if( typeof(T) == typeof(LocationGameModel) )
        {
            var src = (object)reference as LocationGameModel;
            var location = new LocationMirror( src, this );
            Locations.Add( src, location);
            location.KnowledgeManager = this;
            src.Knowledge = Locations[src];
        }else if( typeof(T) == typeof(PartitionGameModel) )
        {
            var src = (object)reference as PartitionGameModel;
            var partition = new PartitionMirror( src, this );
            partition.KnowledgeManager = this;
            Partitions.Add( src , partition);
            src.Knowledge = Partitions[src];
        }else if( typeof(T) == typeof(Mission) )
        {
            var src = (object)reference as Mission;
            var mission = new MissionMirror( src, this );
            mission.KnowledgeManager = this;            
            Missions.Add( src, mission);
            src.Knowledge = mission;
        }else{
            throw new Exception("Cannot store knowledge about " + typeof(T) );
        }
        
    }

    /// <summary>
    /// Counts non-Standard suits on the market and in the arsenal, crediting each suit to the
    /// attachment type it provides most, with ties going to the first in enumeration order. A
    /// random type with zero suits is returned if any exists. Otherwise each type is weighted 1 +
    /// (top - count). Example: counts W3 D1 T2 S3 give weights 1, 3, 2, 1.
    /// </summary>
    ArtifactTemplateManager.AttachmentTypes GetPrioritySuitAttachmentType()
    {
        var suits = GeneralUtilities.ToHashSet( GetMarketItems().Concat(GetKnownItems()).ToList()
        .Where( i => i.EquippableTypes.Contains( ArtifactTemplateManager.EquipTypes.SUIT ) && !i.name.StartsWith("Standard") ));
        var count = new Dictionary<ArtifactTemplateManager.AttachmentTypes, int>(){
            { ArtifactTemplateManager.AttachmentTypes.WEAPONS, 0},
            { ArtifactTemplateManager.AttachmentTypes.DEFENSE, 0},
            { ArtifactTemplateManager.AttachmentTypes.TECH, 0},
            { ArtifactTemplateManager.AttachmentTypes.SENSORS, 0}
        };

        foreach( var suit in suits )
        {
            var apps = suit.GetAttachPointsProvided();
            // Max throws InvalidOperationException if a suit provides no attach points.
            var max = apps.Max( kvp => kvp.Value );
            var maxType = apps.First( kvp => kvp.Value == max ).Key;
            count[maxType] = count[maxType] + 1;
        }

        var zeroes = count.Where( kvp => kvp.Value == 0 );
        var zeroTypes = zeroes.Select( l => l.Key );
        
        if( zeroTypes.Any() ){ 
            return zeroTypes.Random();
        }

        var topCount = count.Values.Max();

        return count.RandomElementByWeight( type => 1 + ( topCount - type.Value ) ).Key;
    }

    #endregion
}
