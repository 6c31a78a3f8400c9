using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static TextGenerator;
using System.Text;
/// <summary>
/// Handles logic relating to the resummoning of the Universe and Domain into existence at the start of the game and/or recreating
/// it from a savegame upon an application resume.
/// </summary>
public class UniverseGameState : GameState
{
    /// <summary>
    /// Runs various tests, primarily designed to purge exceptions from the codebase and ensure that components are interacting properly and providing expected values.
    /// </summary>
    private bool runTests = false;

    /// <summary>
    /// Records whether or not we're going to recreate the universe and domain from a save game, rather than restarting from scratch like we usually
    /// do when a quick start button is pressed.
    /// </summary>
    private static bool loadingDomain = false;

    public UniverseGameState() : base()
    {

    }

    /// <summary>
    /// Defer Domain initialisation until we are sure that we are loading it from a savegame.
    /// </summary>
    public static void EnableDomainLoadMode()
    {
        loadingDomain = true;
    }

    /// <summary>
    /// Initialises the GameState
    /// </summary>
    public override void OnInitialisation()
    {
        this.KeepAlive = true; //This one needs to stay on throughout the duration of the game so that it remains available to be transited to. It always keeps GameElements alive that should remain active throughout the entire game.
        AgentConversation.SetConversationTextOutputProvider(ChatterboxWorldControl.Instance);
    }

    /// <summary>
    /// Callback made when this GameState becomes active.
    /// </summary>
    public override void OnPostGameStateActivation()
    {
        //Do this to ensure we don't carry over from a game.
        CameraManager.ClearValidCameraControls();
       
        //Create the entities in the world which hold the Domain game model and serve as an anchor to stuff in the world
        if (loadingDomain == false)
        {
            // Returns at once if a domain already exists, so activating this state again keeps the
            // current universe.
            GenerateNewUniverse();
        }
        else
        {
            // Also returns at once if a domain already exists. Otherwise the domain is built from
            // saved data instead of being generated.
            RestorePreviousUniverse();
        }

        //Build up our list of card manager.
        var allCardsInScene = GameObject.FindGameObjectsWithTag("Cards").Select(x => x.GetComponent<CardViewControl>()).OrderBy(x => x.OrderID).ToList();

        //Reset the chat window        
        AgentConversation.ClearChat();

        //Reset the list of portraits used in char generation
        CharacterGenerationWorldControl.ClearUsedPortraits();

        //Initialise reporting.
        LibraryWorldControl.ResetLibraryForNewCampaign(DomainGameEntity.GetGameStateData("starMapData"));

        //The mission clock has to be reset at the start of the mission
        MissionClock.ResetMissionClock();

        // Hull snapshots are cleared only for a fresh universe, because clearing them while
        // loading disrupts the hull shape.
        if (loadingDomain == false) //This disrupts the hullshape if we do it on loading
        {
            //Reset the deadnaut screen
            LocationUserInterfaceObject.ClearLocationHullSnapshots();
        }

        //Reset glitches
        GlitchManager.ResetGlitchManagerForNewGame();
        //Reset the data about active equipment stickers
        EquipmentCamera.ClearActiveEquipment();
        //Clear old MFD position and colour data
        MFDWorldControl.ResetMFD();

        //Reset UserInterface entry states
        TransitionManager.ResetTransitions();

        // Clears any selection left over from a previous game, so no stale object stays selected
        // once the new crew is placed.
        UserInterfaceManager.ClearGameObjectSelection();
        

        //Generate the Deadnauts and add them to the game and knowledge. When we are loading a saved game, this will already be set.
        if (loadingDomain == false)
        {
            // The squad is capped at three deadnauts, whatever number GenerateDeadnautCrew
            // returns.
            var currentSpace = 3;
            //First get all the templates. How many do we need?
            var deadnauts = Singleton<RootTemplateManager>.Instance.rosterManager.GenerateDeadnautCrew(true);
            // Each deadnaut takes the first remaining card. Cards are sorted by OrderID, so the
            // first deadnaut gets the lowest OrderID. The scene needs at least as many "Cards"
            // tagged objects as deadnauts placed, up to three.
            foreach (var deadnaut in deadnauts)
            {
                // Stops once three deadnauts are placed, and any further templates are ignored.
                if (currentSpace == 0) break;
                // When both name parts are equal, the first name is dropped so the name is not
                // shown twice.
                if(deadnaut.FirstName == deadnaut.SecondName)
                {
                    //If these turn out the same, then remove the first name.
                    deadnaut.FirstName = null;
                }
                //Generate a Deadnaut.
                var dnEntity = EntityManager.GetNewGameEntityForWorld<DeadnautAgentGameEntity>(null);
                // The deadnaut is generated from the template before its power state is refreshed,
                // so the refresh works on the generated values.
                dnEntity.GenerateDeadnaut(deadnaut);
                dnEntity.RefreshPowerState();

                //Get the card for this deadnaut
                allCardsInScene.ElementAt(0).SetDockedGameObject(dnEntity.gameObject);

                // The key index rises by one for each deadnaut, because a card is removed after
                // each one. With 5 cards in the scene the keys are card0, card1 and card2. The key
                // is built before the card is removed, and a different card count shifts every
                // index.
                DomainGameEntity.SetGameStateData("card" + (5 - allCardsInScene.Count), deadnaut.GetHash());

                //Remove the card.
                allCardsInScene.RemoveAt(0);

                // Add them to the selectable game objects.
                SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().AddLivingDeadnaut(dnEntity.GetGameModel<AgentGameModel>());


                // Counts down from 3. The break above fires when this reaches 0.
                currentSpace--;
            }

            //Make sure the stat tracker knows about them.
            var allDnAgents = DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().sectors.SelectMany(s => s.AllDeadnauts);
            // The stat tracker is built from the deadnauts across all sectors, so this must run
            // after the loop has added the new crew to the current sector.
            DomainGameEntity.CurrentDomain.KnowledgeManager.AssignStatTracker(new StatTracker(allDnAgents));
        }

        // Cleared once read, so a later activation starts a fresh universe unless
        // EnableDomainLoadMode is called first.
        loadingDomain = false;

        //This needs to happen before game mode selection as mission initialisation relies on the campaign, which needs the domain which gets built when the universe finishes generation as part of Domain Creation.
        GameStateManager.SetGameState<MidMissionGameState>();

        // Mission initialisation needs a current location with a campaign mission. The domain
        // built above has to exist before this line runs.
        DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseMission(LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission, false);


        //Make a little output for archaeologists to have fun with 
        StringBuilder sb = new StringBuilder(256);
        // Writes the encoded domain status between [CAMPSTR] markers in the log, so the campaign
        // string can be found and pulled out of the log.
        sb.Append("---------------------------------------------\n");
        sb.Append("[CAMPSTR]\n"); //Campaign String
        sb.Append(StringUtilities.Encode(DomainGameEntity.CurrentDomain.DomainStatus()));
        sb.Append("\n[/CAMPSTR]\n");
        sb.Append("---------------------------------------------\n");
        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// Builds a fresh domain under WorldNode. Nothing happens if a domain already exists.
    /// </summary>
    private void GenerateNewUniverse()
    {
        if (DomainGameEntity.CurrentDomain != null) return;
        var domain = EntityManager.GetNewGameEntityForWorld<DomainGameEntity>(WorldNode.transform);
        domain.GenerateDomain();
    }

    /// <summary>
    /// Builds the domain from saved data under WorldNode. Nothing happens if a domain already
    /// exists.
    /// </summary>
    private void RestorePreviousUniverse()
    {
        //if Domain already initialised, don't execute this.
        if (DomainGameEntity.CurrentDomain != null) return;
        var domain = EntityManager.GetNewGameEntityForWorld<DomainGameEntity>(WorldNode.transform);
        domain.LoadDomain();
    }

    #region Testing logic - mostly hastily added to furnish existing unknown bugs


    private void RunDebugTests()
    {
        // Returns at once unless runTests is set.
        if (!runTests) return;
    }

    /// <summary>
    /// Logs combat figures for every deadnaut and one enemy. First() throws if no enemy entity
    /// exists or if the market gives no matching artifact or cold component.
    /// </summary>
    public void TestCombatStats()
    {
        var dnEntities = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>();
        foreach (var dn in dnEntities)
        {
            var dnModel = dn.GetGameModel<DeadnautAgentGameModel>();
            //Output their primary weapon
            var sb = new StringBuilder();
            sb.AppendLine($"{dn.FullName} - {dnModel.template.name}");
            sb.AppendLine($"Equipped: {dnModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY].name}");
            sb.AppendLine($"Primary: {dn.GetEquippedWeapon().ToString()}");
            if (dn.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK) != null)
            {
                sb.AppendLine($"Active item: {dn.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK).name}");
                sb.AppendLine($"Penetrations: {dn.GetDamagePenetrationsForAttack(false).Select(kvp => $"{kvp.Key} - {kvp.Value}").JoinAsString(" | ", false)}");
                sb.AppendLine($"Effects: {dn.GetDamageEffectsForAttack(false).Select(kvp => $"{kvp.Key} - {kvp.Value}").JoinAsString(" | ", false)}");
            }
            else
            {
                sb.AppendLine("No primary weapon");
            }
            if (dnModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE] != null)
            {
                sb.AppendLine($"Passive item: {dnModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE].name}");
            }
            sb.AppendLine($"Armour: {dn.GetPenetrationResistances().Select(kvp => $"{kvp.Key} - {kvp.Value}").JoinAsString(" | ", false)}");
            sb.AppendLine($"Resistances: {dn.GetDamageResistances().Select(kvp => $"{kvp.Key} - {kvp.Value}").JoinAsString(" | ", false)}");



            sb.AppendLine("NOW WITH MELEE! " + dn.GetBestMeleeWeapon());
            // Forces melee before the melee penetration and effect queries below, so their output
            // reflects melee rather than the primary weapon.
            dn.ForceMelee(true);
            sb.AppendLine($"Penetrations: {dn.GetDamagePenetrationsForMeleeAttack().Select(kvp => $"{kvp.Key} - {kvp.Value}").JoinAsString(" | ", false)}");
            sb.AppendLine($"Effects: {dn.GetDamageEffectsForMeleeAttack().Select(kvp => $"{kvp.Key} - {kvp.Value}").JoinAsString(" | ", false)}");

            Debug.Log(sb.ToString());
        }

        // Uses only the first enemy entity found. That enemy's template, detection and armament
        // are logged.
        var enemyTemplate = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().First().GetGameModel<AgentGameModel>().template;
        Watcher.Log(enemyTemplate.GetReporter().GetOutput());
        foreach (KeyValuePair<ArtifactTemplateManager.DetectionTypes, int> kvp in EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().First().GetDetectionThreshold())
        {
            Debug.Log("Detection: " + kvp.Key + ": " + kvp.Value);
        }

        Debug.Log(Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetArmamentDescription(ChatFormat.LIBRARY, EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().First().GetGameModel<AgentGameModel>()));


        // The market is initialised before the artifact queries below.
        MarketManager.Initialise();

        var methods = new HashSet<ArtifactTemplateManager.DamageMethods> { ArtifactTemplateManager.DamageMethods.BEAM };
        var effects = new HashSet<ArtifactTemplateManager.DamageEffects> { ArtifactTemplateManager.DamageEffects.BASE };

        // Only artifacts whose template has beam as its sole method and base as its sole effect,
        // and which fit the primary slot, are kept.
        var artifacts = MarketManager.GetArtifactWithThisAndOnlyThisTemplate(methods, effects, true).Where(t => t.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY));
        var coldParts = MarketManager.GetOffensiveComponents(ArtifactTemplateManager.DamageEffects.COLD);
        Debug.Log("Adding component: " + coldParts.First().name + " to base " +artifacts.First().name);
        var artifact = artifacts.First();
        // Changes the first matching artifact in place by adding the first cold offensive
        // component to it.
        artifact.AddComponent(coldParts.First(), false);
        Debug.Log("NEW ARTIFACT: " + MarketManager.GenerateWeaponName(artifact));

        var randomDeadnaut = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Random();
    }

    /// <summary>
    /// Attaches a crew clue to a corpse artifact and then discovers it. It logs the domain's
    /// knowledge total before and after, so the two figures show what the clue added.
    /// </summary>
    public void TestCrewLog()
    {
        var agent = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Crew.Random();

        var templates = Singleton<RootTemplateManager>.Instance.artifacts.templatesOfCorpses().FirstOrDefault();
        var artifact = new ArtifactGameModel();
        artifact.FromTemplate(templates);
        var cc = new CrewClue(DomainGameEntity.CurrentDomain.KnowledgeManager);
        artifact.AttachClue(cc, agent);


        // The crew log is opened before the event is loaded, because the next calls use
        // agent.CrewLog.
        agent.OpenCrewLog(DateTime.Now);

        Debug.Log("Testing crew log discover");
        agent.CrewLog.LoadLogEvent(DateTime.Now.AddDays(1), "This is the description of a log entry", CrewLog.SECRETS.LAYOUT_REVEAL);
        agent.CrewLog.AttachToArtifact(artifact);

        Debug.Log("TOTAL KNOWLEDGE: " + DomainGameEntity.CurrentDomain.KnowledgeManager.KnowledgeAvailable);
        artifact.GetClues().ForEach(clue => clue.Discover());
        Debug.Log("NEW KNOWLEDGE: " + DomainGameEntity.CurrentDomain.KnowledgeManager.KnowledgeAvailable);
        foreach (var knowable in agent.Knowledge.knowables)
        {
            Debug.Log("Knoweable: " + knowable.Key.Name);
        }
    }



    /// <summary>
    /// Dumps every mission's ship log, dates, description and title for the domain's current
    /// campaign.
    /// </summary>
    public void TestCampaign()
    {
        var campaign = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().CurrentCampaign;
        foreach (var mission in campaign.Missions)
        {
            DumpShipLogToConsole(mission);
            Debug.Log("DN discover date: " + mission.DeadnautDiscoveryDate.ToLongDateString());
            Debug.Log("Historical date: " + mission.HistoricalStartDate.ToLongDateString());
            Debug.Log("Desc: " + mission.Desc);
            Debug.Log("Name: " + mission.Title);

        }
    }

    /// <summary>
    /// Merges captain's log events and the logs of all crew into one list sorted by timestamp. Crew
    /// members with no crew log are skipped.
    /// </summary>
    private void DumpShipLogToConsole(Mission mission)
    {
        //Get all the crew logs and the main mission log.
        var entries = new List<Tuple<DateTime, string>>();

        //Add all the Captain's log entries.
        foreach (var captainEntry in mission.Events)
        {
            entries.Add(Tuple.New(captainEntry.Date, $" (CAPTAIN'S LOG) {captainEntry.EventCardText}"));
        }

        //Add all the crew entries
        foreach (var crew in mission.Location.Crew)
        {
            if(crew.CrewLog != null)
            {
                foreach(var log in crew.CrewLog.GetTimestampsAndStrings())
                {
                    entries.Add(Tuple.New(log.Key, $" ({crew.SecondNameAndRank}) {log.Value}"));
                }
            }
        }

        //Order them by date
        var sb = new StringBuilder();
        // Sorting is by date only. The order of entries that share a timestamp is not set by this
        // code.
        foreach(var entry in entries.OrderBy(entry => entry.First))
        {
            // Shows each timestamp to the minute, for example "[2024-05-01 13:07]".
            sb.AppendLine($"\n[{entry.First.ToString("yyyy-MM-dd HH:mm")}] {entry.Second}");
        }
        Debug.Log(sb.ToString());
    }

    private void TestWordGeneration()
    {
        List<string> words = new List<string>();

        for (int i = 0; i < 20; i++)
        {
            words.Add(AlmostEnglish.GenerateWord(2, 3));
        }

        Debug.Log("SLIGHTY BETTER RANDOM: " + words.JoinAsString(","));


        // Takes the word family at index 1. The list must hold at least two families.
        var loveWords = Singleton<RootTemplateManager>.Instance.wordFamilies[1].ToList();
        var lovecraftWords = new ThemedWords(loveWords);

        List<string> weirdWords = new List<string>();
        for (int i = 0; i < 100; i++)
        {
            weirdWords.Add(lovecraftWords.GenerateWord(4, 10, true));
        }

        Debug.Log("LOVECRAFT THEMED NAMES: " + weirdWords.JoinAsString(","));



        var phrase = "So far as the labour-process is purely individual, one and the same labourer unites in himself all the functions, that later on become separated. " +
        "When an individual appropriates natural objects for his livelihood, no one controls him but himself. Afterwards he is controlled by others. ";

        // Passes 0.5f as the garble amount, which the log label reports as 50%.
        var garbledText = Garbler.Garble(phrase, 0.5f);
        Debug.Log("GARBLED PHRASE (AT 50% GARBLE): " + garbledText);
        

        var mineralNames = new List<string>();
        for (int i = 0; i < 50; i++)
        {
            mineralNames.Add(MissionBuilder.GetRandomMineral());
        }

        Debug.Log("MINERAL NAMES: " + mineralNames.JoinAsString(","));

        var jargon = new List<string>();
        for (int i = 0; i < 50; i++)
        {
            jargon.Add(MissionBuilder.GetRandomTechJargon(true));
        }

        Debug.Log("TECH JARGON: " + jargon.JoinAsString(","));

        var chants = new List<string>();
        for (int i = 0; i < 5; i++)
        {
            chants.Add(MissionBuilder.GenerateCultistChant());
        }
        Debug.Log("CHANT: " + chants.JoinAsString(" "));


        //Check the threat list
        Debug.Log("ENEMY SPECIES RECORDED: " + DomainGameEntity.CurrentDomain.KnowledgeManager.GetThreatKnowledge().Count);

        // Initialises the mission again for the current location before the mission profiles are
        // printed.
        DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseMission(LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission, false);

        //Print out the basic mission profile of all missions in the campaign
        foreach (var mission in DomainGameEntity.CurrentDomain.CurrentCampaign.Missions)
        {
            Debug.Log(mission.GetMissionProfile());
        }

    }

    private void TestCorpseCreation()
    {
        var location = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        // Uses a separate KnowledgeManager, so this test does not touch the domain's knowledge.
        var km = new KnowledgeManager(true);
        var agent = location.Crew.Random();
        km.Register(agent);
        var templates = Singleton<RootTemplateManager>.Instance.artifacts.templatesOfCorpses().FirstOrDefault();
        var artifact = new ArtifactGameModel();
        artifact.FromTemplate(templates);
        var cc = new CrewClue(km);
        artifact.AttachClue(cc, agent);
    }

    /// <summary>
    /// The lines and chatType arguments are not used. There are always 15 lines, all of type
    /// ORDER_RECEIVE.
    /// </summary>
    private void TestChatter(int lines = 15, ChatType chatType = ChatType.ORDER_RECEIVE)
    {
        for (int i = 0; i < 15; i++)
        {
            var dn = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Random();

            dn.Say(ChatType.ORDER_RECEIVE);

        }
    }

    /// <summary>
    /// Used to check that layout zones are properly being assigned
    /// </summary>
    private void TestLayoutZone()
    {
        // Takes the first partition whose full name contains "Bridge". Nothing happens if there is
        // none.
        var bridge = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Partitions.Where(p => p.FullName.Contains("Bridge")).FirstOrDefault();
        if (bridge != null)
        {
            var layoutZones = bridge.ZoneLayout;

            var layoutString = bridge.ZoneLayoutReadable;
        }
    }

    private void TestCrewGeneration()
    {
        var location = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();

        var agents = location.Crew;

        Watcher.Log("=== Crew: " + agents.Count + " ===");
        Watcher.Log("== by branch ");
        // Counts the crew in each branch. Each group count is logged under the branch name.
        var byBranch = agents.GroupBy(c => c.Branch, c => c).Select(g => new { branch = g.Key, count = g.Count() });
        foreach (var g in byBranch)
        {
            Watcher.Log(g.branch.name + ": " + g.count);
        }

        Watcher.Log("== by rank ");
        var byRank = agents.GroupBy(c => c.Rank, c => c).Select(g => new { rank = g.Key, count = g.Count() });
        foreach (var g in byRank)
        {
            Watcher.Log(g.rank.name + ": " + g.count);
        }

        Watcher.Log("\n");

    }

    /// <summary>
    /// Reads the passive power, tries one active power use, and then recharges the deadnaut from
    /// the reserve of a random accessible room.
    /// </summary>
    private void TestDNPower()
    {
        var location = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        var deadnaut = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Random();
        //Get the starting power
        var initialPassive = deadnaut.PassivePower;

        //Testing using an active power
        var usedActivePower = deadnaut.TryAndUseActivePower();
        var currentReserve = deadnaut.CurrentReserve;

        //Test the recharge power effect
        //Find a partition where there is some reserve available
        var partition = location.PartitionsKnowableAccessibleRoomsOnly.Random();
        // The recharge amount is the RESERVE power factor of that partition.
        var reserveCharge = location.GetPowerDistributionInPartition(partition)[PlacesTemplateManager.PowerFactors.RESERVE];
        deadnaut.RechargePowerIncrement(reserveCharge, 1f);
    }

    private void TestHack()
    {
        var deadnaut = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Random();
        // Throws if no deadnaut can be picked, rather than failing later.
        if (deadnaut == null)
        {
            throw new Exception("Can't find a deadnaut");
        }

        var location = LocationGameEntity.CurrentLocation;

        //Find a door to hack
        var doorLocation = location.GetDoorsAtPoints().Random();
        var door = doorLocation.Value;


        var hackSpeed = deadnaut.GetActionBonus(ActionManager.ACTIONS.HACK);

        var difficulty = door.GetManipulations()[ActionManager.ACTIONS.HACK];

        // Speed is the hack bonus divided by door difficulty. A bonus of 6 against difficulty 4
        // gives 1.5. Both values are cast to float so the division is not an integer division.
        var result = (float)hackSpeed / (float)difficulty;

        //Do it
        door.FlipHackState();

        // The state is set to OPEN after the flip, so the logged state is always OPEN.
        door.SetHackState(HackableStates.OPEN);

        Debug.Log(deadnaut.FullName + " is hacking door at " + doorLocation.Key.ToString() + " with a speed of " + result + " resulting in new state: " + door.GetHackState().ToString());
    }

    private void OutputDNDetails(AgentGameModel deadnaut)
    {
        var sb = new StringBuilder();
        // Logs the name, age and base VAWG values on one line, followed by the backstory options
        // and the skill bonuses.
        sb.AppendLine($"CUSTOM DEADNAUT: {deadnaut.FullName} ({deadnaut.age}) > {deadnaut.VAWGBase.Select(kvp => $"{kvp.Key}: {kvp.Value}").JoinAsString(" |")}");
        sb.AppendLine(".. Backstory options ");
        foreach (var phaseOptions in deadnaut.BackstoryOptions)
        {
            foreach (var option in phaseOptions.Value)
            {
                sb.AppendLine($"{phaseOptions.Key.name}: {option.GetDescription()}");
            }
        }
        sb.AppendLine(".. Skill bonuses ");

        foreach (var entry in deadnaut.SkillBonuses)
        {
            sb.AppendLine($"{entry.Key.name}: {entry.Value}");
        }

        Debug.Log(sb.ToString());
    }

    private void TestEnemyTemplates()
    {
        //Enemy randomiser first
        var template =
            Singleton<RootTemplateManager>.Instance
                .agents.GetBaseAgentTemplatesOfVariant(AgentTemplate.AgentVariants.ENHANCED)
                .FirstOrDefault();

        // Throws if there is no ENHANCED base template, since everything below depends on it.
        if (template == null)
        {
            throw new Exception("Could not find enhanced template");
        }

        Debug.Log("Testing offensive effect weights: ");
        foreach (var kvp in template.damageEffectOffenseWeights)
        {
            Debug.Log(kvp.Key.label + ": " + kvp.Value);
        }

        // Evolves the template, then logs its weights so they can be compared with the original's.
        var newTemplate = DomainGameEntity.CurrentDomain.EvolveAgent(template, true);
        Debug.Log("Testing evolved... offensive effect weights: ");
        foreach (var kvp in newTemplate.damageEffectOffenseWeights)
        {
            Debug.Log(kvp.Key.label + ": " + kvp.Value);
        }

        Debug.Log("Testing evolved... offensive method weights: ");

        foreach (var kvp in newTemplate.damageMethodOffenseWeights)
        {
            Debug.Log(kvp.Key.label + ": " + kvp.Value);
        }

        var artifacts = Singleton<RootTemplateManager>.Instance.artifacts;

        var weapons = artifacts.templatesWithEquipType(ArtifactTemplateManager.EquipTypes.PRIMARY);

        List<ArtifactTemplate> methods = new List<ArtifactTemplate>();

        foreach (var method in newTemplate.damageMethodOffenseWeights.Keys)
        {
            methods.AddRange(artifacts.templatesWithOffensiveDamageMethod(method.label));
        }

        List<ArtifactTemplate> effects = new List<ArtifactTemplate>();

        foreach (var effect in newTemplate.damageEffectOffenseWeights.Keys)
        {
            effects.AddRange(artifacts.templatesWithOffensiveDamageEffect(effect.label));
        }

        // Keeps primary weapons that appear in both the method list and the effect list for the
        // evolved template's offensive keys.
        var availableWeapons = weapons.Intersect(methods).Intersect(effects);
        Debug.Log("Weapons available 1 ");
        foreach (var weapon in availableWeapons)
        {
            Debug.Log(weapon.name);
        }
        // A second filter on component data. A weapon is kept if at least one component effect and
        // one component method with a minimum value above 0 match the evolved template's offensive
        // keys.
        var availableTemplates = from t in weapons
                                 let componentDamages =
                                     from c in t.components
                                     from effect
                                     in c.offensiveDamageEffectMinMax.Where(kvp => kvp.Value[0] > 0).Select(kvp => kvp.Key)
                                     select new { damage = effect }
                                 let componentMethods =
                                     from c in t.components
                                     from method
                                     in c.offensiveDamageMethodMinMax.Where(kvp => kvp.Value[0] > 0).Select(kvp => kvp.Key)
                                     select new { damage = method }
                                 where
                                     //return artifact if the artifact and the enemies damage methods and effects all match together.
                                     componentDamages.Any(a => newTemplate.damageEffectOffenseWeights.Keys.Intersect(new[] { a.damage }).Any()) &&
                                     componentMethods.Any(b => newTemplate.damageMethodOffenseWeights.Keys.Intersect(new[] { b.damage }).Any())
                                 select t;
        Debug.Log("Weapons available 2 ");
        foreach (var weapon in availableTemplates)
        {
            Debug.Log(weapon.name);
        }

        //Now passives
        var passives = from t in artifacts.ArtifactTemplates
                       where
                       t.equipTypes.Contains(ArtifactTemplateManager.EquipTypes.PASSIVE)
                       let componentEffects =
                       from c in t.components
                       from effect in c.defensiveDamageEffectMinMax.Where(kvp => kvp.Value[0] > 0).Select(kvp => kvp.Key)
                       select new { damage = effect }
                       let componentMethods =
                       from c in t.components
                       from method in c.defensiveDamageMethodMinMax.Where(kvp => kvp.Value[0] > 0).Select(kvp => kvp.Key)
                       select new { damage = method }
                       where
                       //return artifact if the artifact and the enemies damage methods and effects all match together.
                       componentEffects.Any(a => newTemplate.damageEffectDefenseWeights.Keys.Intersect(new[] { a.damage }).Any()) &&
                       componentMethods.Any(b => newTemplate.damageMethodDefenseWeights.Keys.Intersect(new[] { b.damage }).Any())
                       select t;

        Debug.Log("Passives available  ");
        foreach (var weapon in passives)
        {
            Debug.Log(weapon.name);
        }
    }

    #endregion
}
