/*
 * Builds a sector model from a template and keeps the campaign template so that locations can be
 * created later by index. Each location gets a weighted-random template and a placement ratio
 * derived from its index, and is parented to this sector. Locations lazily caches the location
 * entities that belong to this sector. On awake, the sector parents itself under the current
 * domain, and the first sector to wake becomes the static current sector.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class SectorGameEntity : GameEntity
{
	/// <summary>
	/// Set by GenerateSector; CreateLocationInSector needs it, so GenerateSector must run first.
	/// </summary>
	private CampaignTemplate currentCampaignTemplate;
    /// <summary>
    /// Only the first sector to wake is stored here; later sectors do not replace it.
    /// </summary>
    private static SectorGameEntity currentSector;
    public static SectorGameEntity CurrentSector { get { return currentSector; } }

    #region BUILD LOCATIONS AND THEIR PARTITIONS

    /// <summary>
    /// This method builds the sector model from the given sector template and keeps the
    /// campaign template for creating the sector's locations later on.
    /// </summary>
	public void GenerateSector(SectorTemplate sectorTemplate, CampaignTemplate campaignTemplate)
    {
		this.currentCampaignTemplate = campaignTemplate;

        SectorGameModel sectorModel = new SectorGameModel();
        sectorModel.FromTemplate(sectorTemplate);
        this.AssignModel(sectorModel);
    }

	private LocationGameModel CreateNewLocationInSector(SectorGameModel sectorModel, CampaignTemplate campaignTemplate, int idx)
    {
        // select type of location model
		LocationTemplate locationTemplate = campaignTemplate.locationTypesByWeight.Random().Key;

        // for testing multiple location placement.
        const float locationPlacementRingRatio = 0.2f;
        // Placement grows by 0.2 per index: idx 0 gives 0.5, idx 1 gives 0.7 and idx 3 gives 1.1.
        float locationPlacementRatio = 0.5f + (idx * locationPlacementRingRatio);
        
        // add location model with selected type to sector
        LocationGameModel locationModel = new LocationGameModel(locationTemplate, sectorModel, locationPlacementRatio);

        sectorModel.locations.Add(locationModel);

        // add location entity to world
        LocationGameEntity locationEntity = EntityManager.GetNewGameEntityForWorld<LocationGameEntity>(this.transform);
        // A parent sector is required, because the Locations getter throws for any location entity
        // without one.
        locationEntity.SetParentSector(this);
        locationEntity.AssignModel(locationModel);
        locationEntity.locationGenerated = true;    // used by the hackpoint
        return locationModel;
    }

	public void CreateLocationInSector(int idx)
	{
		// Relies on the sector model assigned by GenerateSector.
		SectorGameModel sectorModel = this.GetGameModel<SectorGameModel>();
		this.CreateNewLocationInSector(sectorModel, currentCampaignTemplate, idx);
	}

    #endregion

    #region PARENT DOMAIN

    private DomainGameEntity parentDomain;
    public DomainGameEntity ParentDomain { get { return this.parentDomain; } }

    public void SetParentDomain(DomainGameEntity domain)
    {
        this.parentDomain = domain;
        this.transform.parent = this.parentDomain.transform;
    }

    #endregion

    #region CACHED SECTOR LOCATIONS

    private LocationGameEntity[] cachedLocations;
    public LocationGameEntity[] Locations
    {
        get
        {
            // Built on first access and never cleared, so locations created after this point are
            // not included.
            if (this.cachedLocations == null)
            {
                using (PooledList<LocationGameEntity> locations = new PooledList<LocationGameEntity>())
                {
                    IEnumerable<LocationGameEntity> locationEntities = EntityManager.GetEntitiesOfType<LocationGameEntity>();
                    foreach (LocationGameEntity locationEntity in locationEntities)
                    {
                        // Location entities of other sectors are skipped; a location entity with
                        // no parent sector throws.
                        if (locationEntity.ParentSector == this)
                        {
                            locations.Add(locationEntity);
                        }
                        else if (locationEntity.ParentSector == null)
                        {
                            throw new System.Exception("Location exists with no parent sector! You must assign a parent sector to all generated locations!");
                        }
                    }
                    this.cachedLocations = locations.ToArray();
                }
            }
            return this.cachedLocations;
        }
    }

    #endregion

    protected override void OnAwake()
    {
        this.SetParentDomain(DomainGameEntity.CurrentDomain);
        // Later sectors keep the domain parenting but do not become CurrentSector.
        if (currentSector == null)
        {
            currentSector = this;
        }
    }
}
