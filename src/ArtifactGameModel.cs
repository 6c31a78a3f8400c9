/*
 * Represents one game item at runtime, built from an ArtifactTemplate, from a database row or by
 * cloning. What it does comes from its list of ComponentGameModel objects, each of which exposes
 * its properties grouped by type in PropertiesOfType. A lazily built index,
 * ComponentsWithProperty, maps each property type to the components that carry it, and most
 * queries read from it: they collect the matching properties, cast them, and then sum, group or
 * pick from their values. Several results are cached in fields, and Flush clears them whenever
 * components are added or removed or offensive bonuses are adjusted. Clues attach through a set,
 * and crew clues also store a reference agent on a corpse property.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using UnityEngine;

/// <summary>
/// Identity, cost and layout data live in plain fields, while combat, hacking, power, stealth and
/// slot figures are worked out from the components on each request or from a cache.
/// </summary>
public class ArtifactGameModel : GameModel 
{
    //basic things
    public ArtifactTemplate template { get; set; }
    public string          name { get; set; }
    public string          pluralName { get; set; }
    public string          desc { get; set; }
    public EquipmentLabels EquipmentLabel { get; set; }
    /// <summary>
    /// Stays -1 until FromDB sets it from column 0, so -1 marks an artifact that was not loaded
    /// from a row; Clone leaves it at -1 as well.
    /// </summary>
    public long            dbRef = -1;
    /// <summary>
    /// Set by FromDB and copied by Clone; FromTemplate does not touch it.
    /// </summary>
    public float           baseCost; 

    public int Cost
    {
        // Scales the base cost and rounds with Mathf.RoundToInt, which returns the even integer on
        // an exact half: baseCost 40 with costModifier 1.25 gives 50, and 10.5 with 1.0 gives 10.
        get { return Mathf.RoundToInt( baseCost * costModifier ); }
    }

    /// <summary>
    /// -1 means not yet computed, which keeps 0 free as a real cached result for items with no
    /// furniture property.
    /// </summary>
    private int _height = -1;
    public int Height
    {
        get 
        {
            // The height is computed only once and then reused until Flush sets it back to -1.
            if( _height < 0 )
            {
                //height not cached
                if( !ComponentsWithProperty.ContainsKey( typeof( FurnitureProperty ) ) )
                {
                    // Artifacts without a furniture property cache 0, so this branch is not taken
                    // again until the next Flush.
                    _height = 0;
                }
                else
                {
                    // Height is the sum over every furniture property on every component, so
                    // stacking adds up: two furniture properties of height 2 and 3 give 5.
                    _height = ComponentsWithProperty[ typeof( FurnitureProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( FurnitureProperty ) ] ).Select( c => ( ( FurnitureProperty ) c ).height ).Sum();
                }
            }

            return _height;
        }
    }

    /// <summary>
    /// Uses the same -1 marker as the height cache, and Flush resets both together.
    /// </summary>
    private int _width = -1;
    public int Width
    {
        get 
        {
            if( _width < 0 )
            {
                //width not cached
                if( !ComponentsWithProperty.ContainsKey( typeof( FurnitureProperty ) ) )
                {
                    _width = 0;
                }
                else
                {
                    // Width takes the largest value instead of the sum, so furniture properties of
                    // width 2 and 3 give 3.
                    _width = ComponentsWithProperty[ typeof( FurnitureProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( FurnitureProperty ) ] ).Select( c => ( ( FurnitureProperty ) c ).width ).Max();
                }
            }

            return _width;
        }
    }

    /// <summary>
    /// UNASSIGNED means not yet computed; NONE is cached when there is no furniture property, so
    /// the two values must stay distinct.
    /// </summary>
    ArtifactTemplateManager.FurnitureProfiles _profile = ArtifactTemplateManager.FurnitureProfiles.UNASSIGNED;
    public ArtifactTemplateManager.FurnitureProfiles Profile
    {
        get
        {
            // The check runs again after each Flush, which resets the profile to UNASSIGNED.
            if( _profile == ArtifactTemplateManager.FurnitureProfiles.UNASSIGNED )
            {
                //profile not cached
                if( this.HasComponentProperty( typeof( FurnitureProperty ) ) )
                {
                    // Only the first furniture property in component order decides the profile;
                    // any later ones are ignored.
                    _profile = ComponentsWithProperty[ typeof( FurnitureProperty ) ].SelectMany( p => p.PropertiesOfType[ typeof( FurnitureProperty ) ] ).Select( fp => ( ( FurnitureProperty ) fp ).profile ).First();
                }
                else
                {
                    // Caching NONE stops the lookup from being repeated until the components
                    // change.
                    _profile = ArtifactTemplateManager.FurnitureProfiles.NONE;
                }
            }

            return _profile;            
        }
    }

    //general mechanics
    public HashSet< ArtifactTemplateManager.EquipTypes > EquippableTypes { get; set; }
    /// <summary>
    /// Owned list. Changes should go through AddComponent and RemoveComponent, because they call
    /// Flush and keep the caches in step.
    /// </summary>
    private List< ComponentGameModel > components = new List<ComponentGameModel>();
    public List< ComponentGameModel > Components
    {
        get
        {
            // Hands out a new list each time, so adding to or removing from the returned list does
            // not change the artifact or skip Flush; the component objects themselves are shared.
            return new List< ComponentGameModel >( this.components );
        }
    }

    /// <summary>
    /// The type-to-components index. Flush empties it instead of setting it to null, and the getter
    /// rebuilds it on the next read.
    /// </summary>
    private Dictionary< Type, List< ComponentGameModel > > _componentsWithProperty;
    public Dictionary< Type, List< ComponentGameModel > > ComponentsWithProperty
    {
        get
        {
            //if not cached
            if( _componentsWithProperty == null || _componentsWithProperty.Count == 0 )
            {
                //if it's not found, create the cache
                _componentsWithProperty = new Dictionary< Type, List< ComponentGameModel > >( ReflectionUtilities.TypeComparer.Comparer );
                // A rebuild happens when the index is null or empty, so an artifact whose
                // components carry no properties rebuilds an empty index on every read.
                foreach( ComponentGameModel c in this.components )
                {
                    foreach( var propertyKvp in c.PropertiesOfType )
                    {
                        if( !_componentsWithProperty.ContainsKey( propertyKvp.Key ) )
                        {
                            _componentsWithProperty.Add( propertyKvp.Key, new List< ComponentGameModel >() );
                        }

                        // A component is listed once under each property type it has; a component
                        // with both an offensive and a range property appears in both lists.
                        _componentsWithProperty[ propertyKvp.Key ].Add( c );
                    }
                }
            }

            //return it
            return _componentsWithProperty;
        }
    }

    
    //BODY PART STUFF
    public BodyPart        bodyPartCategory { get; set; }
    public BodyComposition bodyComposition { get; set; }

    /// <summary>
    /// Multiplier used by Cost. It defaults to 1.0, FromDB reads it from column 5, and Clone resets
    /// it to 1.0 unless asked to keep it.
    /// </summary>
    public float  costModifier = 1.0f;


    //CORE UTILITY METHODS
    private void Flush()
    {
        //flush the cache
        if( _componentsWithProperty != null )
        {
            // Clearing the index, together with the cache resets below, makes every derived value
            // reflect the new component set on its next read.
            _componentsWithProperty.Clear();
        }

        // Setting these to null forces the four bonus getters to recompute their dictionaries on
        // the next call.
        this._damageMethodDefensiveBonuses = null;
        this._damageMethodOffensiveBonuses = null;
        this._damageEffectDefensiveBonuses = null;
        this._damageEffectOffensiveBonuses = null;

        //also flush these so they can be recalculated
        _height  = -1;
        _width   = -1;
        _profile = ArtifactTemplateManager.FurnitureProfiles.UNASSIGNED;
    }

    /// <summary>
    /// Sets the back-reference before storing the clue; because clues is a set, attaching the same
    /// clue twice stores it once.
    /// </summary>
    public void AttachClue( IClue clue )
    {
        clue.AttachedTo = this;
        clues.Add( clue );
    }

    /// <summary>
    /// A crew clue needs a corpse property. The reference agent goes onto the first corpse property
    /// found, and only then is the clue attached.
    /// </summary>
    public void AttachClue( CrewClue clue, AgentGameModel referenceAgent )
    {
        // Only components that have the corpse property type are searched; with none, the null
        // check below throws.
        ComponentProperty corpse = this.components.Where( c => c.PropertiesOfType.ContainsKey( typeof( CorpseProperty ) ) ).SelectMany( c => c.PropertiesOfType[ typeof( CorpseProperty ) ] ).FirstOrDefault();
        if( corpse == null )
        {
            throw new Exception( "Cannot attach crew clue to artifact without corpse property: " + this.name );
        }

        ((CorpseProperty)corpse).referenceAgent = referenceAgent;

        // Goes through the general overload so the back-reference and set membership are handled
        // the same way for both kinds of clue.
        AttachClue( clue );
    }

    private HashSet< IClue > clues = new HashSet<IClue>();
    /// <summary>
    /// Returns the live set rather than a copy, so changes made by callers change the artifact's
    /// clues.
    /// </summary>
    public HashSet< IClue > GetClues()
    {
        return clues;
    }

    public void RemoveClue( IClue clue )
    {
        if( clues.Contains( clue ) )
        {
            clues.Remove( clue );
        }
    }

    /// <summary>
    /// Builds a fresh component from the template and passes it to the model overload, so the
    /// duplicate rule and Flush apply in the same way.
    /// </summary>
    public void AddComponent( ComponentTemplate componentTemplate, bool restrictDuplicates = false )
    {
        ComponentGameModel componentModel = new ComponentGameModel();
        componentModel.FromTemplate( componentTemplate );
        
        AddComponent( componentModel, restrictDuplicates );
    }

    public void AddComponent( ComponentGameModel componentModel, bool restrictDuplicates = false )
    {
        // With restrictDuplicates set, a component is skipped when any existing component has a
        // template equal (==) to the new one's; by default duplicates are kept.
        if( restrictDuplicates && components.Any( c => c.template == componentModel.template ) )
        {
            //don't dupe
            return;
        }

        this.components.Add( componentModel );
        // Flush runs after every add, so sums such as Height or the damage bonuses include the new
        // component on their next read.
        Flush();
    }

    /// <summary>
    /// With all set, every component whose name equals the given component's name is removed, even
    /// if it is a different object; otherwise only the given instance is removed.
    /// </summary>
    public void RemoveComponent( ComponentGameModel componentModel, bool all )
    {
        if( all )
        {
            // The matches are copied into a list before removal, so the source list is not changed
            // while it is being enumerated.
            IEnumerable< ComponentGameModel > components = this.components.Where( c => c.name == componentModel.name ).ToList();
            components.ForEach( c => this.components.Remove( c ) );
        }
        else
        {
            // First throws InvalidOperationException when the given component is not in the list,
            // so removing one that is absent fails instead of doing nothing.
            ComponentGameModel component = this.components.First( c => c == componentModel );
            this.components.Remove( component );
        }

        Flush();
    }

    /// <summary>
    /// Copies identity fields, builds components from the template's component list and takes a
    /// copy of its equip types; baseCost, costModifier and bodyComposition keep their current
    /// values.
    /// </summary>
    public void FromTemplate( ArtifactTemplate artifactTemplate )
    {
        template = artifactTemplate;

        name               = artifactTemplate.name;
        pluralName         = artifactTemplate.pluralName;
        desc               = artifactTemplate.desc;
        this.EquipmentLabel = artifactTemplate.equipmentLabel;
        foreach( ComponentTemplate component in artifactTemplate.components )
        {
            // Each add calls Flush, and duplicate templates in the list are kept because
            // restrictDuplicates defaults to false.
            AddComponent( component );
        }

        bodyPartCategory   = artifactTemplate.bodyPartCategory ;

        // ToHashSet gives this artifact its own set, so changing it does not affect the template.
        this.EquippableTypes = artifactTemplate.equipTypes.ToHashSet();

        // Reading Height and Width fills both caches while the components are freshly set; the
        // values themselves are thrown away.
        int tmp = this.Height;
        int tmp2 = this.Width;
    }

    /// <summary>
    /// Reads columns by position: 0 row id, 1 template id, 2 name, 3 plural name, 4 base cost, 5
    /// cost modifier, 6 equipment label text, 7 body part id, 8 body composition id. desc is not
    /// read here.
    /// </summary>
    public void FromDB( DataRow data, List< ComponentTemplate > componentsToAdd = null )
    {
        this.dbRef = Convert.ToInt32( data[ 0 ] );
        // The template is resolved through the shared RootTemplateManager lookup by the integer id
        // in column 1.
        template = Singleton< RootTemplateManager >.Instance.artifacts.ArtifactTemplateIDLookup[ Convert.ToInt32( data[ 1 ] ) ];
        name         = ( string ) data[ 2 ];
        pluralName   = ( string ) data[ 3 ];
        baseCost  = ( float ) Convert.ToDouble( data[ 4 ] );
        costModifier = ( float ) Convert.ToDouble( data[ 5 ] );
        // Parses the label text without regard to case, so "weapon" and "WEAPON" map to the same
        // value, and a name that does not match makes Enum.Parse throw.
        this.EquipmentLabel = ( EquipmentLabels ) ( int ) Enum.Parse( typeof( EquipmentLabels ), ( string ) data[ 6 ], true );
        int bpID = Convert.ToInt32( data[ 7 ] );
        // An id of 0 or less means no body part, and the field keeps whatever value it had.
        if( bpID > 0 )
        {
            this.bodyPartCategory = Singleton< RootTemplateManager >.Instance.artifacts.BodyPartIDLookup[ bpID ];
        }

        int bcID =  Convert.ToInt32( data[ 8 ] );
        // The body composition follows the same rule: ids of 0 or less leave it unchanged.
        if( bcID > 0 )
        {
            this.bodyComposition = Singleton< RootTemplateManager >.Instance.artifacts.BodyCompositionIDLookup[ bcID ];
        }

        //add components
        if( componentsToAdd != null )
        {
            // Components come from the caller's list, not from the template's, so a null or empty
            // list leaves the artifact with only the components it already had.
            foreach( ComponentTemplate component in componentsToAdd )
            {
                AddComponent( component );
            }
        }

        // Assigns the template's own set, whereas FromTemplate and Clone take a copy, so after
        // this call changes to EquippableTypes are shared with the template.
        this.EquippableTypes =  template.equipTypes;

        // Fills the height and width caches after the components are in place, as FromTemplate
        // does.
        int tmp = this.Height;
        int tmp2 = this.Width;

    }

    /// <summary>
    /// Makes a new artifact that shares this one's template and text fields. Each component is
    /// rebuilt from its template with FromTemplate instead of being copied, and clues, dbRef and
    /// bodyComposition are not carried over.
    /// </summary>
    public ArtifactGameModel Clone( bool cloneCostModifier = false )
    {
        ArtifactGameModel clone = new ArtifactGameModel();

        clone.template = this.template;
        clone.name               = this.name;
        clone.pluralName         = this.pluralName;
        clone.desc               = this.desc;
        clone.baseCost       = this.baseCost;
        // With baseCost 40 and costModifier 1.5, the clone's Cost is 40 by default and 60 when
        // cloneCostModifier is true.
        clone.costModifier = cloneCostModifier ? this.costModifier : 1.0f;
        clone.EquipmentLabel = this.EquipmentLabel;

        foreach( ComponentGameModel component in components )
        {
            // This local hides the template property inside the loop; it refers to the component's
            // template.
            ComponentTemplate template = component.template;
            ComponentGameModel componentGameModel = new ComponentGameModel();
            componentGameModel.FromTemplate( template );
            // Goes through AddComponent so the clone's caches are flushed as each component
            // arrives.
            clone.AddComponent( componentGameModel );
        }

        // Taken from the template, not from this artifact, so a body part set from a database row
        // is replaced by the template's value.
        clone.bodyPartCategory       = clone.template.bodyPartCategory;
        // The clone gets its own copy of the template's equip types rather than a copy of this
        // artifact's current set.
        clone.EquippableTypes = this.template.equipTypes.ToHashSet();

        // These read this artifact's Height and Width, not the clone's; the clone computes its own
        // the first time they are read.
        int tmp = this.Height;
        int tmp2 = this.Width;

        // The clone is returned with its own components and caches and with no clues attached.
        return clone;
    }

    public int GetActionBonus( ActionManager.ACTIONS action )
    {
        // Adds up each component's bonus for the action; DefaultIfEmpty(0) makes an artifact with
        // no components return 0.
        return components.Select( component => component.GetComponentActionBonus( action ) ).DefaultIfEmpty( 0 ).Sum();
    }

    /// <summary>
    /// Cached until Flush. Callers receive this same instance, so changing the returned dictionary
    /// changes the cache.
    /// </summary>
    private Dictionary< ArtifactTemplateManager.DamageMethods, int > _damageMethodOffensiveBonuses;
    public Dictionary< ArtifactTemplateManager.DamageMethods, int > GetOffensiveDamageMethodBonuses()
    {
        if( _damageMethodOffensiveBonuses == null )
        {
                // Without any offensive property an empty dictionary is cached, and it is returned
                // until the next Flush.
                if( !ComponentsWithProperty.ContainsKey( typeof( OffensiveProperty ) ) )
                {
                    _damageMethodOffensiveBonuses = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
                    return _damageMethodOffensiveBonuses;
                }

                // Pairs each offensive property with each of its (DamageMethod, bonus) entries,
                // groups the pairs by method object, sums each group and keys the result by the
                // method's label: entries of 2 and 3 for the same method give 5. ToDictionary
                // throws if two different method objects share a label.
                _damageMethodOffensiveBonuses = ComponentsWithProperty[ typeof( OffensiveProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( OffensiveProperty ) ] )
                                                   .SelectMany( p => ( ( OffensiveProperty ) p ).offensiveMethodBonuses, ( ComponentProperty p, KeyValuePair< DamageMethod, int > kvp ) => new { p = p, kvp = kvp } )
                                                   .GroupBy( a => a.kvp.Key, a => a.kvp )
                                                   .Select( g => new { DamageMethod = g.Key.label, Bonus = g.Sum( v => v.Value ) } )
                                                   .ToDictionary( kvp => kvp.DamageMethod, kvp => kvp.Bonus );
        }

        return _damageMethodOffensiveBonuses;
    }

    /// <summary>
    /// Adds strengthAdjustment to the entry for the method on every offensive property that already
    /// has one, rather than setting it; properties without an entry are left alone. Entries of 2
    /// and 3 with an adjustment of -1 become 1 and 2.
    /// </summary>
    public void SetOffensiveDamageMethodBonus( ArtifactTemplateManager.DamageMethods method, int strengthAdjustment )
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( OffensiveProperty ) ) )
        {
            return;
        }

            // Converts the enum to the shared DamageMethod object, because the property
            // dictionaries are keyed by those objects.
            DamageMethod methodObj = Singleton< RootTemplateManager >.Instance.artifacts.damageMethods[ method ];
            // The owning properties are collected into a list first, so none of the bonus
            // dictionaries is being enumerated when its values are written below.
            IEnumerable< ComponentProperty > properties = ComponentsWithProperty[ typeof( OffensiveProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( OffensiveProperty ) ] )
                                                               .SelectMany( p => ( ( OffensiveProperty ) p ).offensiveMethodBonuses, ( ComponentProperty p, KeyValuePair< DamageMethod, int > kvp ) => new { p = p, kvp = kvp } )
                                                               .Where( a => a.kvp.Key == methodObj )
                                                               .Select( a => a.p )
                                                               .ToList();
            foreach( ComponentProperty p in properties )
            {
                ( ( OffensiveProperty ) p ).offensiveMethodBonuses[ methodObj ] += strengthAdjustment;
            }     

            // Flush discards the cached bonus dictionaries, which would otherwise still show the
            // old sums.
            this.Flush();
    }

    /// <summary>
    /// Sums activeRange when active is true and passiveRange otherwise, over every range property;
    /// active ranges of 2 and 3 give 5, and 0 is returned when there is no range property.
    /// </summary>
    public int GetRange( bool active )
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( RangeProperty ) ) )
        {
            return 0;
        }

        return ComponentsWithProperty[ typeof( RangeProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( RangeProperty ) ] )
                                                                .Select( p => active ? ( (RangeProperty)p ).activeRange: ( (RangeProperty)p ).passiveRange )
                                                                .Sum();
    }

    /// <summary>
    /// Returns the summed active range, the same value that GetRange(true) gives.
    /// </summary>
    public int GetAOE()
    {
        return GetRange( true );
    }

    /// <summary>
    /// Also returns the summed active range, so it always equals GetAOE.
    /// </summary>
    public int GetDuration()
    {
        return GetRange( true );
    }

    /// <summary>
    /// Cached until Flush, like the method bonuses; the returned dictionary is the cached instance.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageEffects, int> _damageEffectOffensiveBonuses;
    public Dictionary< ArtifactTemplateManager.DamageEffects, int > GetOffensiveDamageEffectBonuses()
    {
        if( _damageEffectOffensiveBonuses == null )
        {
                if( !ComponentsWithProperty.ContainsKey( typeof( OffensiveProperty ) ) )
                {
                    _damageEffectOffensiveBonuses = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
                    return _damageEffectOffensiveBonuses;
                }

                // Same grouping as the method bonuses but over offensiveEffectBonuses, summed per
                // DamageEffect and keyed by the effect's label.
                _damageEffectOffensiveBonuses = ComponentsWithProperty[ typeof( OffensiveProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( OffensiveProperty ) ] )
                                                   .SelectMany( p => ( ( OffensiveProperty ) p ).offensiveEffectBonuses, ( ComponentProperty p, KeyValuePair< DamageEffect, int > kvp ) => new { p = p, kvp = kvp } )
                                                   .GroupBy( a => a.kvp.Key, a => a.kvp )
                                                   .Select( g => new { DamageEffect = g.Key.label, Bonus = g.Sum( v => v.Value ) } )
                                                   .ToDictionary( kvp => kvp.DamageEffect, kvp => kvp.Bonus );
        }

        return _damageEffectOffensiveBonuses;
    }

    /// <summary>
    /// Defensive method totals, cached until Flush.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageMethods, int> _damageMethodDefensiveBonuses;
    public Dictionary< ArtifactTemplateManager.DamageMethods, int > GetDefensiveDamageMethodBonuses()
    {
        if( _damageMethodDefensiveBonuses == null )
        {
                if( !ComponentsWithProperty.ContainsKey( typeof( DefensiveProperty ) ) )
                {
                    _damageMethodDefensiveBonuses = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
                    return _damageMethodDefensiveBonuses;
                }

                // Sums defensiveMethodBonuses per DamageMethod across all defensive properties and
                // keys the totals by the method's label.
                _damageMethodDefensiveBonuses = ComponentsWithProperty[ typeof( DefensiveProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( DefensiveProperty ) ] )
                                                                                                     .SelectMany( p => ( ( DefensiveProperty ) p ).defensiveMethodBonuses, ( ComponentProperty p, KeyValuePair< DamageMethod, int > kvp ) => new { p = p, kvp = kvp } )
                                                                                                     .GroupBy( a => a.kvp.Key, a => a.kvp )
                                                                                                     .Select( g => new { DamageMethod = g.Key.label, Bonus = g.Sum( v => v.Value ) } )
                                                                                                     .ToDictionary( kvp => kvp.DamageMethod, kvp => kvp.Bonus );
        }

        return _damageMethodDefensiveBonuses;
    }

    /// <summary>
    /// Defensive effect totals, cached until Flush.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageEffects, int> _damageEffectDefensiveBonuses;
    public Dictionary< ArtifactTemplateManager.DamageEffects, int > GetDefensiveDamageEffectBonuses()
    {
        if( _damageEffectDefensiveBonuses == null )
        {
                if( !ComponentsWithProperty.ContainsKey( typeof( DefensiveProperty ) ) )
                {
                    _damageEffectDefensiveBonuses = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
                    return _damageEffectDefensiveBonuses;
                }

                // Sums defensiveEffectBonuses per DamageEffect and keys the totals by the effect's
                // label.
                _damageEffectDefensiveBonuses = ComponentsWithProperty[ typeof( DefensiveProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( DefensiveProperty ) ] )
                                                                 .SelectMany( p => ( ( DefensiveProperty ) p ).defensiveEffectBonuses, ( ComponentProperty p, KeyValuePair< DamageEffect, int > kvp ) => new { p = p, kvp = kvp } )
                                                                 .GroupBy( a => a.kvp.Key, a => a.kvp )
                                                                 .Select( g => new { DamageEffect = g.Key.label, Bonus = g.Sum( v => v.Value ) } )
                                                                 .ToDictionary( kvp => kvp.DamageEffect, kvp => kvp.Bonus );
        }

        return _damageEffectDefensiveBonuses;
    }

    /// <summary>
    /// Not cached: each call rebuilds the totals, so the result always reflects the current
    /// property values.
    /// </summary>
    public Dictionary< ArtifactTemplateManager.DamageMethods, int > GetRatesOfFire()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( OffensiveProperty ) ) )
        {
            return new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
        }

        // Rate of fire per method is summed across offensive properties: 2 and 1 for the same
        // method give 3.
        return ComponentsWithProperty[ typeof( OffensiveProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( OffensiveProperty ) ] )
                                               .SelectMany( p => ( ( OffensiveProperty ) p ).rateOfFire, ( ComponentProperty p, KeyValuePair< DamageMethod, int > kvp ) => new { p = p, kvp = kvp } )
                                               .GroupBy( a => a.kvp.Key, a => a.kvp )
                                               .Select( g => new { DamageMethod = g.Key.label, Bonus = g.Sum( v => v.Value ) } )
                                               .ToDictionary( kvp => kvp.DamageMethod, kvp => kvp.Bonus );
    }

    /// <summary>
    /// Scatter is totalled the same way, per method label and without caching.
    /// </summary>
    public Dictionary< ArtifactTemplateManager.DamageMethods, int > GetScatter()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( OffensiveProperty ) ) )
        {
            return new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
        }

        return ComponentsWithProperty[ typeof( OffensiveProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( OffensiveProperty ) ] )
                                               .SelectMany( p => ( ( OffensiveProperty ) p ).scatter, ( ComponentProperty p, KeyValuePair< DamageMethod, int > kvp ) => new { p = p, kvp = kvp } )
                                               .GroupBy( a => a.kvp.Key, a => a.kvp )
                                               .Select( g => new { DamageMethod = g.Key.label, Bonus = g.Sum( v => v.Value ) } )
                                               .ToDictionary( kvp => kvp.DamageMethod, kvp => kvp.Bonus );
    }

    /// <summary>
    /// Groups by the action's type rather than by the Action object, so different Action objects of
    /// the same type merge: 4 and 6 give 10.
    /// </summary>
    public Dictionary< ActionManager.ACTIONS, int > GetManipulations()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( ActionProperty ) ) )
        {
            return new Dictionary< ActionManager.ACTIONS, int >();
        }

        return ComponentsWithProperty[ typeof( ActionProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ActionProperty ) ] )
                                               .SelectMany( p => ( ( ActionProperty ) p ).manipulations, ( ComponentProperty p, KeyValuePair< Action, int > kvp ) => new { p = p, kvp = kvp } )
                                               .GroupBy( a => a.kvp.Key.type, a => a.kvp )
                                               .Select( g => new { Action = g.Key, Difficulty = g.Sum( v => v.Value ) } )
                                               .ToDictionary( kvp => kvp.Action, kvp => kvp.Difficulty );
    }

    /// <summary>
    /// Reports the current state of the first action property whose default is not NOT_HACKABLE;
    /// First throws if every action property has NOT_HACKABLE as its default.
    /// </summary>
    public HackableStates GetHackState()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( ActionProperty ) ) )
        {
            return HackableStates.NOT_HACKABLE;
        }

        return ComponentsWithProperty[ typeof( ActionProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ActionProperty ) ] ).Where( p => ( ( ActionProperty ) p ).defaultHackState != HackableStates.NOT_HACKABLE ).Select( p => ( ( ActionProperty ) p ).currentHackState ).First();
    }

    /// <summary>
    /// Uses FirstOrDefault, so when no action property has a hackable default the result is the
    /// enum's default value instead of an exception.
    /// </summary>
    public HackableStates GetDefaultHackState()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( ActionProperty ) ) )
        {
            return HackableStates.NOT_HACKABLE;
        }

        return ComponentsWithProperty[ typeof( ActionProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ActionProperty ) ] )
                                                                 .Where( p => ( ( ActionProperty ) p ).defaultHackState != HackableStates.NOT_HACKABLE )
                                                                 .Select( p => ( ( ActionProperty ) p ).defaultHackState )
                                                                 .FirstOrDefault();
 
    }

    /// <summary>
    /// Builds a new set each call, holding every state listed in any action property's options;
    /// duplicate states across properties collapse.
    /// </summary>
    public HashSet< HackableStates > GetHackableStates()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( ActionProperty ) ) )
        {
            return new HashSet<HackableStates>();
        }

        return ComponentsWithProperty[ typeof( ActionProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ActionProperty ) ] )
                                                                 .SelectMany( p => ( ( ActionProperty ) p ).hackStateOptions, ( ComponentProperty p, HackableStates state ) => state )
                                                                 .ToHashSet();
 
    }

    /// <summary>
    /// Filled once on first use. Flush does not reset this field, so the first result is returned
    /// from then on.
    /// </summary>
    private HashSet<HackableStates> cachedHackStates;
    public HashSet< HackableStates > GetCachingHackableStates()
    {
        if( this.cachedHackStates == null )
        {
            if( !ComponentsWithProperty.ContainsKey( typeof( ActionProperty ) ) )
            {
                // The empty set still uses EnumComparer, matching the comparer used when the set
                // is filled.
                this.cachedHackStates = new HashSet<HackableStates>( EnumComparer< HackableStates >.Comparer );
                return this.cachedHackStates;
            }

            // Gathers the same states as GetHackableStates, but into a set built with
            // EnumComparer.
            this.cachedHackStates =  new HashSet< HackableStates >( ComponentsWithProperty[ typeof( ActionProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ActionProperty ) ] )
                                                                .SelectMany( p => ( ( ActionProperty ) p ).hackStateOptions, ( ComponentProperty p, HackableStates state ) => state ),
                                                                EnumComparer< HackableStates >.Comparer);      
        }

        return this.cachedHackStates;
    }

    /// <summary>
    /// Each action property changes only if the requested state is among its hackStateOptions; with
    /// asDefault the default state changes too. Properties that lack the option keep their state.
    /// </summary>
    public void SetHackState( HackableStates hackState, bool asDefault = false )
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( ActionProperty ) ) )
        {
            return;
        }

        IEnumerable< ActionProperty > properties = ComponentsWithProperty[ typeof( ActionProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ActionProperty ) ] )
                                                                                                      .Select( p => ( ActionProperty ) p );

        foreach( ActionProperty prop in properties )
        {
            if( prop.hackStateOptions.Contains( hackState ) )
            {
                prop.currentHackState = hackState;
                if( asDefault )
                {
                    prop.defaultHackState = hackState;
                }
            }
        }
    }

    /// <summary>
    /// Each action property must have exactly one option other than its current state: options A
    /// and B with current A becomes B. Without any action property the dictionary indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public void FlipHackState()
    {
        IEnumerable< ActionProperty > properties = ComponentsWithProperty[ typeof( ActionProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ActionProperty ) ] ).Select( p => ( ActionProperty ) p );
        foreach( ActionProperty prop in properties )
        {
            // The filter is lazy, so Count and First both check the options against the current
            // state before it is changed.
            IEnumerable< HackableStates > oppositeState = prop.hackStateOptions.Where( option => option != prop.currentHackState );
            if( oppositeState.Count() == 1 )
            {
                prop.currentHackState = oppositeState.First();
            }
            else
            {
                // Thrown on the first property with more than one other option or none; properties
                // already handled keep their flipped state.
                throw new Exception( "Cannot flip hack state" );
            }
        }
    }

    /// <summary>
    /// Only properties whose present bonus for the action is above 0 are passed the value; those
    /// with 0 or less are skipped.
    /// </summary>
    public void SetActionBonus( ActionManager.ACTIONS action, int bonusAdjustment )
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( ActionProperty ) ) )
        {
            return;
        }

        IEnumerable< ActionProperty > componentsWithAction = ComponentsWithProperty[ typeof( ActionProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ActionProperty ) ] ).Select( p => ( ActionProperty ) p );
        foreach( ActionProperty prop in componentsWithAction )
        {
            if( prop.GetPropertyActionBonus( action ) > 0 )
            {
                prop.SetActionBonus( action, bonusAdjustment );
            }
        }
    }

    /// <summary>
    /// Likewise, only properties whose present challenge for the action is above 0 are adjusted.
    /// </summary>
    public void SetManipulationChallenge( ActionManager.ACTIONS action, int adjustment )
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( ActionProperty ) ) )
        {
            return;
        }

        IEnumerable< ActionProperty > componentsWithAction = ComponentsWithProperty[ typeof( ActionProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ActionProperty ) ] ).Select( p => ( ActionProperty ) p );
        foreach( ActionProperty prop in componentsWithAction )
        {
            if( prop.GetPropertyManipulationChallenge( action ) > 0 )
            {
                prop.AdjustManipulationChallenge( action, adjustment );
            }
        }
    }

    /// <summary>
    /// The sum of active power use is clamped to 0..50: 30 and 40 give 50, and a total of -5 gives
    /// 0.
    /// </summary>
    public int GetPowerUseActive()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( PowerProperty ) ) )
        {
            return 0;
        }

       int powerUse = ComponentsWithProperty[ typeof( PowerProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( PowerProperty ) ] ).Select( p => ( ( PowerProperty ) p ).activePowerUse ).Sum();

       return Mathf.Clamp( powerUse, 0, 50 );
    }

    /// <summary>
    /// Items equippable as a suit report no passive use, whatever their power properties hold.
    /// </summary>
    public int GetPowerUsePassive()
    {
        if( this.EquippableTypes.Contains( ArtifactTemplateManager.EquipTypes.SUIT ) )
        {
            return 0;
        }

        if( !ComponentsWithProperty.ContainsKey( typeof( PowerProperty ) ) )
        {
            return 0;
        }

       // Clamped to 0..50 in the same way as the active figure.
       int powerUse = ComponentsWithProperty[ typeof( PowerProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( PowerProperty ) ] ).Select( p => ( ( PowerProperty ) p ).passivePowerUse ).Sum();

       return Mathf.Clamp( powerUse, 0, 50 );
    }

    /// <summary>
    /// Generation is summed without any clamp, so it can exceed 50 or be negative.
    /// </summary>
    public int GetPowerGeneration()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( PowerProperty ) ) )
        {
            return 0;
        }

       return ComponentsWithProperty[ typeof( PowerProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( PowerProperty ) ] ).Select( p => ( ( PowerProperty ) p ).powerRegenerationRate ).Sum();
    }

    /// <summary>
    /// Returns null when there is no stealth property, while most other getters here return an
    /// empty dictionary, so callers must check for null.
    /// </summary>
    public Dictionary< ArtifactTemplateManager.DetectionTypes, int > GetStealthProfile()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( StealthProperty ) ) )
        {
            return null;
        }

        // Sums each detection type across every stealth property's profile.
        return ComponentsWithProperty[ typeof( StealthProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( StealthProperty ) ] )
                                                                  .SelectMany( p => ( ( StealthProperty ) p ).GetStealthProfile(), ( p, kvp ) => new { p = p, kvp = kvp } )
                                                                  .GroupBy( a => a.kvp.Key, a => a.kvp )
                                                                 .Select( g => new { StealthType = g.Key, Bonus = g.Sum( v => v.Value ) } )
                                                                 .ToDictionary( kvp => kvp.StealthType, kvp => kvp.Bonus );
    }

    /// <summary>
    /// Totals per detection type are floored at 0: 5 and -8 give 0 rather than -3. The empty and
    /// filled dictionaries both use EnumComparer.
    /// </summary>
    public Dictionary< ArtifactTemplateManager.DetectionTypes, int > GetDetectionThresholds()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( DetectionProperty ) ) )
        {
            return new Dictionary< ArtifactTemplateManager.DetectionTypes, int >( EnumComparer< ArtifactTemplateManager.DetectionTypes >.Comparer );
        }

        return ComponentsWithProperty[ typeof( DetectionProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( DetectionProperty ) ] )
                                                                .SelectMany( p => ( ( DetectionProperty ) p ).GetDetectionThreshold(), ( p, kvp ) => new { p = p, kvp = kvp } )
                                                                    .GroupBy( a => a.kvp.Key, a => a.kvp )
                                                                    .Select( g => new { StealthType = g.Key, Bonus = Mathf.Max( 0, g.Sum( v => v.Value ) ) } )
                                                                    .ToDictionary( kvp => kvp.StealthType, kvp => kvp.Bonus, EnumComparer< ArtifactTemplateManager.DetectionTypes >.Comparer );
    }

    /// <summary>
    /// Takes the reference agent of the first corpse property, or null when there is none.
    /// </summary>
    public AgentGameModel GetCorpseReference()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( CorpseProperty ) ) )
        {
            return null;
        }

        return ComponentsWithProperty[ typeof( CorpseProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( CorpseProperty ) ] ).Select( p => ( ( CorpseProperty ) p ).referenceAgent ).FirstOrDefault();
    }

    /// <summary>
    /// Returns null when there is no controller property; otherwise it returns the union of enemies
    /// attached to all controller properties.
    /// </summary>
    public HashSet< EnemyAgentGameModel > GetControlledEnemies()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( ControllerProperty ) ) )
        {
            return null;
        }

        return ComponentsWithProperty[ typeof( ControllerProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ControllerProperty ) ] )
                                                                     .SelectMany( p => ( ( ControllerProperty ) p ).GetAttachedEnemies(), ( p, e ) => e )
                                                                     .ToHashSet();
    }

    /// <summary>
    /// True only when every given type maps to a non-empty component list; called with no types it
    /// returns true.
    /// </summary>
    public bool HasComponentProperty( params Type[] properties )
    {
        bool allPresent = true;
        foreach( Type property in properties )
        {
            List< ComponentGameModel > propertyList;
            if( !this.ComponentsWithProperty.TryGetValue( property, out propertyList ) || propertyList.Count == 0 )
            {
                allPresent = false;
            }
        }

        return allPresent;
    }

    /// <summary>
    /// Scans component properties directly and matches exact runtime types with GetType, so a
    /// subclass of a listed type does not count. Any excluded type returns false at once, and the
    /// result is true when every included type was found.
    /// </summary>
    public bool HasComponentProperty( HashSet< Type > inclusions, HashSet< Type > exclusions )
    {
        HashSet< Type > found = new HashSet<Type>();
        foreach( ComponentProperty property in components.SelectMany( c => c.properties ).ToArray() )
        {
            Type pType = property.GetType();
            if( inclusions.Contains( pType ) )
            {
                found.Add( pType );
            }

            if( exclusions.Contains( pType ) )
            {
                return false;
            }
        }

        // Compares sets, so an empty inclusion set passes whenever no excluded type is present.
        return inclusions.SetEquals( found );
    }


    /// <summary>
    /// Totals each attribute's boost across all stimulant properties, keyed by attribute.
    /// </summary>
    public Dictionary< AgentTemplate.Attributes, int > GetStimulantBonuses()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( StimulantProperty ) ) )
        {
            return new Dictionary<AgentTemplate.Attributes, int>();
        }

        return ComponentsWithProperty[ typeof( StimulantProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( StimulantProperty ) ] )
                                                                  .SelectMany( p => ( ( StimulantProperty ) p ).vawgBoosts, ( p, kvp ) => new { p = p, kvp = kvp } )
                                                                  .GroupBy( a => a.kvp.Key, a => a.kvp )
                                                                 .Select( g => new { VAWG = g.Key, boost = g.Sum( v => v.Value ) } )
                                                                 .ToDictionary( kvp => kvp.VAWG, kvp => kvp.boost );
    }

    /// <summary>
    /// Sums the travel bonus over all hack effect properties; 0 when there are none.
    /// </summary>
    public int GetHackingTravelSpeed()
    {
        int val = 0;
        if( !ComponentsWithProperty.ContainsKey( typeof( HackEffectProperty ) ) )
        {
            return val;
        }

        return ComponentsWithProperty[ typeof( HackEffectProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( HackEffectProperty ) ] )
                                                                    .Select( p => ( ( HackEffectProperty ) p ).TravelBonus )
                                                                    .Sum();
    }

    /// <summary>
    /// Firewall bonuses are summed in the same way.
    /// </summary>
    public int GetFirewallBonus()
    {
        int val = 0;
        if( !ComponentsWithProperty.ContainsKey( typeof( HackEffectProperty ) ) )
        {
            return val;
        }

        return ComponentsWithProperty[ typeof( HackEffectProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( HackEffectProperty ) ] )
                                                                    .Select( p => ( ( HackEffectProperty ) p ).FirewallBonus )
                                                                    .Sum();
    }
    /// <summary>
    /// Scramble bonuses are summed in the same way.
    /// </summary>
    public int GetScrambleBonus()
    {
        int val = 0;
        if( !ComponentsWithProperty.ContainsKey( typeof( HackEffectProperty ) ) )
        {
            return val;
        }

        return ComponentsWithProperty[ typeof( HackEffectProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( HackEffectProperty ) ] )
                                                                     .Select( p => ( ( HackEffectProperty ) p ).ScrambleBonus )
                                                                     .Sum();
    }

    /// <summary>
    /// Attaches the enemy to the first controller property only; without one the call does nothing.
    /// </summary>
    public void AttachEnemyForControl( EnemyAgentGameModel enemy )
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( ControllerProperty ) ) )
        {
            return;
        }

        ControllerProperty controller = ( ControllerProperty ) ComponentsWithProperty[ typeof( ControllerProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ControllerProperty ) ] ).First();

        controller.AttachEnemy( enemy );
    }

   /// <summary>
   /// The agent goes onto the first start marker property; without one the call does nothing.
   /// </summary>
   public void AttachAgentToStartMarker( AgentGameModel agent )
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( StartMarkerProperty ) ) )
        {
            return;
        }

        StartMarkerProperty controller = ( StartMarkerProperty ) ComponentsWithProperty[ typeof( StartMarkerProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( StartMarkerProperty ) ] ).First();

        controller.AttachAgent( agent );
    }

   /// <summary>
   /// Reads the reference agent from that same first start marker property, so this pairs with
   /// AttachAgentToStartMarker.
   /// </summary>
   public AgentGameModel GetAgentOnStartMarker()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( StartMarkerProperty ) ) )
        {
            return null;
        }

        StartMarkerProperty controller = ( StartMarkerProperty ) ComponentsWithProperty[ typeof( StartMarkerProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( StartMarkerProperty ) ] ).First();

        return controller.referenceAgent;
    }

    /// <summary>
    /// Adds up weights per agent template across all spawn properties: two spawners giving template
    /// T weight 100 each yield 200.
    /// </summary>
    public Dictionary< AgentTemplate, int > GetSpawnedAgentTemplates()
    {
        Dictionary< AgentTemplate, int > spawnedTemplateWeights = new Dictionary<AgentTemplate, int>(); 

        if( !ComponentsWithProperty.ContainsKey( typeof( SpawnProperty ) ) )
        {
            return spawnedTemplateWeights;
        }

        foreach( SpawnProperty prop in ComponentsWithProperty[ typeof( SpawnProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( SpawnProperty ) ] ) )
        {
            foreach( KeyValuePair< AgentTemplate, int > kvp in prop.agentSpawnWeights )
            {
                if( !spawnedTemplateWeights.ContainsKey( kvp.Key ) )
                {
                    spawnedTemplateWeights.Add( kvp.Key, 0 );
                }

                spawnedTemplateWeights[ kvp.Key ] += kvp.Value;
            }
        }

        return spawnedTemplateWeights;
    }

    /// <summary>
    /// Adds the template to the first spawn property only, with a default weight of 100; an
    /// artifact without a spawn property throws.
    /// </summary>
    public void AddSpawnedAgentTemplate( AgentTemplate agentTemplate, int weight = 100 )
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( SpawnProperty ) ) )
        {
            throw new Exception( "Cannot add spawned agent template to artifact because it's not a spawner. " );
        }

        SpawnProperty prop = ( SpawnProperty ) ComponentsWithProperty[ typeof( SpawnProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( SpawnProperty ) ] ).First();
        prop.AddAgentTemplate( agentTemplate, weight );
    }

    /// <summary>
    /// Totals slots provided per attachment type across slot properties, keyed by the type's label.
    /// </summary>
    public Dictionary< ArtifactTemplateManager.AttachmentTypes, int > GetAttachPointsProvided()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( SlotProperty ) ) )
        {
            return new Dictionary< ArtifactTemplateManager.AttachmentTypes, int >();
        }

        return ComponentsWithProperty[ typeof( SlotProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( SlotProperty ) ] )
                                               .SelectMany( p => ( ( SlotProperty ) p ).slotsProvided, ( ComponentProperty p, KeyValuePair< AttachmentType, int > kvp ) => new { p = p, kvp = kvp } )
                                               .GroupBy( a => a.kvp.Key, a => a.kvp )
                                               .Select( g => new { slot = g.Key.label, number = g.Sum( v => v.Value ) } )
                                               .ToDictionary( kvp => kvp.slot, kvp => kvp.number );
    }

    /// <summary>
    /// Suit-equippable items require no attach points, so an empty dictionary is returned for them.
    /// </summary>
    public Dictionary< ArtifactTemplateManager.AttachmentTypes, int > GetAttachPointsRequired()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( SlotProperty ) ) || this.EquippableTypes.Contains( ArtifactTemplateManager.EquipTypes.SUIT ) )
        {
            return new Dictionary< ArtifactTemplateManager.AttachmentTypes, int >();
        }

        return ComponentsWithProperty[ typeof( SlotProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( SlotProperty ) ] )
                                               .SelectMany( p => ( ( SlotProperty ) p ).slotsRequired, ( ComponentProperty p, KeyValuePair< AttachmentType, int > kvp ) => new { p = p, kvp = kvp } )
                                               .GroupBy( a => a.kvp.Key, a => a.kvp )
                                               .Select( g => new { slot = g.Key.label, number = g.Sum( v => v.Value ) } )
                                               .ToDictionary( kvp => kvp.slot, kvp => kvp.number );
    }

    /// <summary>
    /// Picks the attachment type with the largest positive total; on a tie the first one enumerated
    /// wins, and the result is null when no total is above 0.
    /// </summary>
    public ArtifactTemplateManager.AttachmentTypes? GetDominantPointProvision()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( SlotProperty ) ) )
        {
            return null;
        }

        ArtifactTemplateManager.AttachmentTypes? asType = null;
        int value = 0;
        // Starting value at 0 means types whose total is 0 or less are never chosen: {A:2, B:5}
        // gives B, and {A:0} gives null.
        foreach( KeyValuePair< ArtifactTemplateManager.AttachmentTypes, int > kvp in this.GetAttachPointsProvided() )
        {
            if( kvp.Value > value )
            {
                value = kvp.Value;
                asType = kvp.Key;
            }
        }
        return asType;
    }

    /// <summary>
    /// Same selection over required points, so a suit-equippable item always yields null.
    /// </summary>
    public ArtifactTemplateManager.AttachmentTypes? GetDominantPointRequirement()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( SlotProperty ) ) )
        {
            return null;
        }

        ArtifactTemplateManager.AttachmentTypes? asType = null;
        int value = 0;
        foreach( KeyValuePair< ArtifactTemplateManager.AttachmentTypes, int > kvp in this.GetAttachPointsRequired() )
        {
            if( kvp.Value > value )
            {
                value = kvp.Value;
                asType = kvp.Key;
            }
        }
        return asType;
    }

    /// <summary>
    /// Sets the flag on every action property; with none, nothing happens.
    /// </summary>
    public void SetSystemFunctional( bool isFunctional )
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( ActionProperty ) ) )
        {
            return;
        }

        ComponentsWithProperty[ typeof( ActionProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ActionProperty ) ] )
                                                                 .Select( p => ( ActionProperty ) p )
                                                                 .ForEach( p => p.SystemFunctional = isFunctional );
    }

    /// <summary>
    /// Throws when there is no action property; otherwise true only if every action property is
    /// functional, stopping at the first one that is not.
    /// </summary>
    public bool IsSystemFunctional()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( ActionProperty ) ) )
        {
            throw new Exception( "Artifact is not hackable" );
        }

        bool result = true;

        foreach( ComponentProperty property in ComponentsWithProperty[ typeof( ActionProperty ) ].SelectMany( c => c.PropertiesOfType[ typeof( ActionProperty ) ] ) )
        {
            ActionProperty actProp = ( ActionProperty ) property;
            if( result && !actProp.SystemFunctional )
            {
                result = false;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Only furniture has a partition, and null is also returned when no location is current.
    /// </summary>
    public PartitionGameModel GetOccupiedPartition()
    {
        if( !ComponentsWithProperty.ContainsKey( typeof( FurnitureProperty ) ) )
        {
            return null;
        }

        if( LocationGameEntity.CurrentLocation == null )
        {
            return null;
        }

        LocationGameModel current = LocationGameEntity.CurrentLocation.GetGameModel< LocationGameModel >();

        // Finds the point whose stored artifact is this one, then maps that point to a partition
        // in the current location.
        Point? pKey = current.ArtifactPositions.FirstOrDefault( kvp => kvp.Value == this ).Key;

        if( pKey == null )
        {
            throw new Exception( "Can't find partition for furniture: " + this.name );
        }

        PartitionGameModel result = null;
        // A point found in the positions but missing from the partition map throws rather than
        // returning null.
        if( !current.PointsToPartitions.TryGetValue( pKey.Value, out result ) )
        {
            throw new Exception( "Point not associated with partition" );
        }

        return result;
    }

    /// <summary>
    /// Shows the artifact's name, which is null until FromTemplate, FromDB or a direct assignment
    /// sets it.
    /// </summary>
    public override string ToString()
    {
        return this.name;
    }
}
