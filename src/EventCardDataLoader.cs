/*
 * Builds branching chains of event card templates and adds them to the card decks held by a
 * campaign template manager. Each chain is a set of new template objects linked through
 * FollowsFromEvents, which lists the cards a card may follow; most chains start at a card "0",
 * split into A and B branches that split again, rejoin at "2" cards and meet at a final card. Some
 * chains go into every campaign of one category, some extend a single campaign found by name after
 * its current last card, and two fill peripheral mission decks. Four threat-vector chains are then
 * shared across every non-empty peripheral mission deck, each hooked onto an end card found by a
 * random walk limited to cards that allow that vector. LoadTemplates fixes the order, which
 * matters because later loaders read what earlier ones added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps no state of its own besides the manager; every loader changes the manager's decks in
/// place, so calling LoadTemplates a second time adds another full set of fresh card objects rather
/// than replacing the first.
/// </summary>
public class EventCardDataLoader {
    /// <summary>
    /// Manager whose CampaignTemplateLookup and PeripheralMissionLookup supply the decks that every
    /// loader below adds cards to.
    /// </summary>
    CampaignTemplateManager cTM;

    /// <summary>
    /// Stores the reference as given; nothing is checked, so a null manager only fails when a
    /// loader first reads a lookup.
    /// </summary>
    public EventCardDataLoader(CampaignTemplateManager campaignTemplateManager) {
        this.cTM = campaignTemplateManager;
    }

    /// <summary>
    /// Order matters here. The name-based loaders (wormhole, grave, harness, eugenics, genetic)
    /// look for the end of a chain already in their campaign's deck, and the four vector loaders at
    /// the bottom skip empty peripheral decks and attach to chains already there, so passive
    /// distress and escape pods must run before them.
    /// </summary>
    public void LoadTemplates() {
        LoadPortalTemplates();
        LoadTranscendenceTemplates();
        LoadManhattanTemplates();
        LoadKilledTheCatTemplates();
        LoadWormholeTemplates();
        LoadHellsDoorTemplates();
        LoadAnotherPlaneTemplates();
        LoadGraveRobbersTemplates();
        LoadOverrunTemplates();
        LoadAncientFoesTemplates();
        LoadDemonicPactTemplates();
        LoadPlayingGodTemplates();
        LoadHarnessTemplates();
        LoadSoldSoulTemplates();
        LoadEugenicsTemplates();
        LoadGeneticImpTemplates();
        LoadCargoDrop();
        LoadCargoPickup();
        LoadPassiveDistress();
        LoadActiveDistress();
        LoadCrewTransfer();
        LoadTechDeliver();
        LoadTechUpgrade();
        LoadEscapePods();
        LoadCrypticMessage();
        LoadCentralOrder();
        LoadArtifactVector();
        LoadPortalVector();
        LoadPathogenVector();
        LoadInvasionVector();
    }

    /// <summary>
    /// Builds one ten-card chain and hands the very same objects to every PORTAL campaign, so any
    /// later change to one of these cards is seen by all of those campaigns.
    /// </summary>
    void LoadPortalTemplates() {
        List<EventCardTemplate> elements = new List<EventCardTemplate>();

        // Lazy query: it is not run until the foreach at the bottom, so it picks up the campaigns
        // whose category is PORTAL at that point; if none match, the cards built here go nowhere.
        IEnumerable<CampaignTemplate> portalCampaigns = cTM.CampaignTemplateLookup.Values.Where((t) => t.category == CampaignTemplateManager.CampaignCategories.PORTAL);


        // Has no predecessors, which is what marks it as the start of the chain for any code that
        // searches for a card with an empty FollowsFromEvents.
        Portal0 portal0 = new Portal0();
        elements.Add(portal0);

        Portal1a portal1a = new Portal1a();                                     //"1a"
        // Two cards follow 0 (1a here and 1b below), giving the chain its first fork.
        portal1a.FollowsFromEvents.Add(portal0);
        elements.Add(portal1a);

        Portal1aa portal1aa = new Portal1aa();                                  //"1aa"
        portal1aa.FollowsFromEvents.Add(portal1a);
        elements.Add(portal1aa);

        Portal1ab portal1ab = new Portal1ab();                                  //"1ab"
        portal1ab.FollowsFromEvents.Add(portal1a);
        elements.Add(portal1ab);

        Portal2a portal2a = new Portal2a();                                     //"2a"
        // Listing both 1aa and 1ab makes 2a reachable from either choice under 1a, so the branch
        // rejoins.
        portal2a.FollowsFromEvents.Add(portal1aa);
        portal2a.FollowsFromEvents.Add(portal1ab);
        elements.Add(portal2a);

        Portal1b portal1b = new Portal1b();                                     //"1b"
        portal1b.FollowsFromEvents.Add(portal0);
        elements.Add(portal1b);

        Portal1ba portal1ba = new Portal1ba();                                  //"1ba"
        portal1ba.FollowsFromEvents.Add(portal1b);
        elements.Add(portal1ba);

        Portal1bb portal1bb = new Portal1bb();                                  //"1bb"
        portal1bb.FollowsFromEvents.Add(portal1b);
        elements.Add(portal1bb);

        Portal2b portal2b = new Portal2b();                                     //"2b"
        portal2b.FollowsFromEvents.Add(portal1ba);
        portal2b.FollowsFromEvents.Add(portal1bb);
        elements.Add(portal2b);

        // Joins the A and B halves; nothing lists 3 as a predecessor, so it is the single card
        // with no successor once this chain is loaded.
        Portal3 portal3 = new Portal3();                                        //"3"
        portal3.FollowsFromEvents.Add(portal2a);
        portal3.FollowsFromEvents.Add(portal2b);
        elements.Add(portal3);
        
        // Each card is added once per matching campaign; with two PORTAL campaigns both decks hold
        // the same ten instances.
        foreach (CampaignTemplate campaign in portalCampaigns) {
            foreach (EventCardTemplate card in elements) {
                campaign.eventCardTemplateDeck.Add(card);
            }
        }
        

    }

    /// <summary>
    /// Extends one existing campaign instead of building a fresh one: the new cards start after
    /// whichever card currently ends that campaign's deck.
    /// </summary>
    void LoadWormholeTemplates() {
		// Case-insensitive substring match on the name; First throws InvalidOperationException
		// when no campaign name contains "wormhole", and with several matches the first in the
		// lookup's value order wins.
		CampaignTemplate campaign = cTM.CampaignTemplateLookup.Values.Where((CampaignTemplate t)=> t.CampaignTemplateName.ToLower().Contains("wormhole")).First();
        // Every card that some other card follows. This is lazy and is enumerated again inside the
        // query on the next line, but both run before any wormhole card is added, so they see only
        // the deck as it was on entry.
        IEnumerable<EventCardTemplate> eventsThatLeadToOtherEvents =  campaign.eventCardTemplateDeck.SelectMany((t) => t.FollowsFromEvents);
        // A card no other card follows is a chain end. For example, if the deck held only a
        // ten-card chain shaped like the portal one, every card but its 3 is some card's
        // predecessor, so 3 is chosen. With several ends the first in the deck's order is taken;
        // an empty deck makes First throw.
        EventCardTemplate lastEventInChain = campaign.eventCardTemplateDeck.Where((t) => !eventsThatLeadToOtherEvents.Contains(t)).First();
		
		
		// Hooking 0 onto the found end is what continues the existing chain rather than starting a
		// separate one.
		WH0 wh0 = new WH0();                  						 //"0"
		wh0.FollowsFromEvents.Add(lastEventInChain);
		campaign.eventCardTemplateDeck.Add(wh0);
		
        WH1A wh1a = new WH1A();                  						 //"1a"
        wh1a.FollowsFromEvents.Add(wh0);
        campaign.eventCardTemplateDeck.Add(wh1a);

        WH1AA wh1aa = new WH1AA();                  					 //"1aa"
        wh1aa.FollowsFromEvents.Add(wh1a);
        campaign.eventCardTemplateDeck.Add(wh1aa);

        WH1AB wh1ab = new WH1AB();                  					 //"1ab"
        wh1ab.FollowsFromEvents.Add(wh1a);
        campaign.eventCardTemplateDeck.Add(wh1ab);

        WH2A wh2a = new WH2A();                  						 //"2a"
        wh2a.FollowsFromEvents.Add(wh1aa);
        wh2a.FollowsFromEvents.Add(wh1ab);
        campaign.eventCardTemplateDeck.Add(wh2a);
		
		// Unlike the other chains, each half splits a second time: 2a forks into 2aa and 2ab,
		// which rejoin at 3a.
		WH2AA wh2aa = new WH2AA();                  					 //"2aa"
        wh2aa.FollowsFromEvents.Add(wh2a);
        campaign.eventCardTemplateDeck.Add(wh2aa);

        WH2AB wh2ab = new WH2AB();                  					 //"2ab"
        wh2ab.FollowsFromEvents.Add(wh2a);
        campaign.eventCardTemplateDeck.Add(wh2ab);
		
		WH3A wh3a = new WH3A();                  						 //"3a"
        wh3a.FollowsFromEvents.Add(wh2aa);
        wh3a.FollowsFromEvents.Add(wh2ab);
        campaign.eventCardTemplateDeck.Add(wh3a);

        WH1B wh1b = new WH1B();                  						 //"1b"
        wh1b.FollowsFromEvents.Add(wh0);
        campaign.eventCardTemplateDeck.Add(wh1b);

        WH1BA wh1ba = new WH1BA();                  					 //"1ba"
        wh1ba.FollowsFromEvents.Add(wh1b);
        campaign.eventCardTemplateDeck.Add(wh1ba);

        WH1BB wh1bb = new WH1BB();                  					 //"1bb"
        wh1bb.FollowsFromEvents.Add(wh1b);
        campaign.eventCardTemplateDeck.Add(wh1bb);

        WH2B wh2b = new WH2B();                  						 //"2b"
        wh2b.FollowsFromEvents.Add(wh1ba);
        wh2b.FollowsFromEvents.Add(wh1bb);
        campaign.eventCardTemplateDeck.Add(wh2b);
		
		// Mirror of the 2aa/2ab/3a tier for the B half, rejoining at 3b.
		WH2BA wh2ba = new WH2BA();                  					 //"2ba"
        wh2ba.FollowsFromEvents.Add(wh2b);
        campaign.eventCardTemplateDeck.Add(wh2ba);

        WH2BB wh2bb = new WH2BB();                  					 //"2bb"
        wh2bb.FollowsFromEvents.Add(wh2b);
        campaign.eventCardTemplateDeck.Add(wh2bb);
		
		WH3B wh3b = new WH3B();                  						 //"3b"
        wh3b.FollowsFromEvents.Add(wh2ba);
        wh3b.FollowsFromEvents.Add(wh2bb);
        campaign.eventCardTemplateDeck.Add(wh3b);

        // Joins 3a and 3b, giving sixteen new cards in all, and becomes the card with no
        // successor, so a later search for this deck's last card would land here.
        WH4 wh4b = new WH4();                  						 //"4"
        wh4b.FollowsFromEvents.Add(wh3a);
        wh4b.FollowsFromEvents.Add(wh3b);
        campaign.eventCardTemplateDeck.Add(wh4b);
		
    }
    /// <summary>
    /// Same ten-card shape and sharing rule as the portal chain, for campaigns in the TRANSCENDENCE
    /// category.
    /// </summary>
    void LoadTranscendenceTemplates() {
        List<EventCardTemplate> elements = new List<EventCardTemplate>();

        // Evaluated only when the foreach at the end runs, like the portal query.
        IEnumerable<CampaignTemplate> transCampaigns = cTM.CampaignTemplateLookup.Values.Where((t) => t.category == CampaignTemplateManager.CampaignCategories.TRANSCENDENCE);

        // Start card: the only one of this chain with an empty FollowsFromEvents.
        Trans0 trans0 = new Trans0();
        elements.Add(trans0);

        Trans1A trans1A = new Trans1A();                                        //"1A"
        trans1A.FollowsFromEvents.Add(trans0);
        elements.Add(trans1A);

        Trans1AA trans1AA = new Trans1AA();                                     //"1AA"
        trans1AA.FollowsFromEvents.Add(trans1A);
        elements.Add(trans1AA);

        Trans1AB trans1AB = new Trans1AB();                                     //"1AB"
        trans1AB.FollowsFromEvents.Add(trans1A);
        elements.Add(trans1AB);

        Trans2A trans2A = new Trans2A();                                        //"2a"
        trans2A.FollowsFromEvents.Add(trans1AA);
        trans2A.FollowsFromEvents.Add(trans1AB);
        elements.Add(trans2A);

        Trans1B trans1B = new Trans1B();                                //"1B"
        trans1B.FollowsFromEvents.Add(trans0);
        elements.Add(trans1B);

        Trans1BA trans1BA = new Trans1BA();                             //"1BA"
        trans1BA.FollowsFromEvents.Add(trans1B);
        elements.Add(trans1BA);

        Trans1BB trans1BB = new Trans1BB();                             //"1BB"
        trans1BB.FollowsFromEvents.Add(trans1B);
        elements.Add(trans1BB);

        Trans2B trans2B = new Trans2B();                                //"2B"
        trans2B.FollowsFromEvents.Add(trans1BA);
        trans2B.FollowsFromEvents.Add(trans1BB);
        elements.Add(trans2B);

        // Final card of the chain, reachable through either 2A or 2B.
        Trans3 trans3 = new Trans3();                                       //"3"
        trans3.FollowsFromEvents.Add(trans2A);
        trans3.FollowsFromEvents.Add(trans2B);
        elements.Add(trans3);

        // Every TRANSCENDENCE campaign receives these same instances; with no such campaign the
        // chain is built and dropped.
        foreach (CampaignTemplate campaign in transCampaigns) {
            foreach (EventCardTemplate card in elements) {
                campaign.eventCardTemplateDeck.Add(card);
            }
        }
    }

    /// <summary>
    /// Same ten-card shape and sharing rule, for the MANHATTAN category.
    /// </summary>
    void LoadManhattanTemplates() {
        List<EventCardTemplate> elements = new List<EventCardTemplate>();

        IEnumerable<CampaignTemplate> manhattanCampaigns = cTM.CampaignTemplateLookup.Values.Where((t) => t.category == CampaignTemplateManager.CampaignCategories.MANHATTAN);

        Manhattan0 manhattan0 = new Manhattan0();
        elements.Add(manhattan0);

        // Variables here share their type's name exactly; each one refers to the instance created
        // on its own line.
        Manhattan1A Manhattan1A = new Manhattan1A();                                //"1A"
        Manhattan1A.FollowsFromEvents.Add(manhattan0);
        elements.Add(Manhattan1A);

        Manhattan1AA Manhattan1AA = new Manhattan1AA();                             //"1AA"
        Manhattan1AA.FollowsFromEvents.Add(Manhattan1A);
        elements.Add(Manhattan1AA);

        Manhattan1AB Manhattan1AB = new Manhattan1AB();                             //"1AB"
        Manhattan1AB.FollowsFromEvents.Add(Manhattan1A);
        elements.Add(Manhattan1AB);

        Manhattan2A Manhattan2A = new Manhattan2A();                                //"2a"
        Manhattan2A.FollowsFromEvents.Add(Manhattan1AA);
        Manhattan2A.FollowsFromEvents.Add(Manhattan1AB);
        elements.Add(Manhattan2A);

        Manhattan1B Manhattan1B = new Manhattan1B();                        //"1B"
        Manhattan1B.FollowsFromEvents.Add(manhattan0);
        elements.Add(Manhattan1B);

        Manhattan1BA Manhattan1BA = new Manhattan1BA();                     //"1BA"
        Manhattan1BA.FollowsFromEvents.Add(Manhattan1B);
        elements.Add(Manhattan1BA);

        Manhattan1BB Manhattan1BB = new Manhattan1BB();                     //"1BB"
        Manhattan1BB.FollowsFromEvents.Add(Manhattan1B);
        elements.Add(Manhattan1BB);

        Manhattan2B Manhattan2B = new Manhattan2B();                        //"2B"
        Manhattan2B.FollowsFromEvents.Add(Manhattan1BA);
        Manhattan2B.FollowsFromEvents.Add(Manhattan1BB);
        elements.Add(Manhattan2B);

        // Joins 2A and 2B into the chain's single end.
        Manhattan3 Manhattan3 = new Manhattan3();                                   //"3"
        Manhattan3.FollowsFromEvents.Add(Manhattan2A);
        Manhattan3.FollowsFromEvents.Add(Manhattan2B);
        elements.Add(Manhattan3);

        // Adds the shared instances to every MANHATTAN campaign found by the lazy query.
        foreach (CampaignTemplate campaign in manhattanCampaigns) {
            foreach (EventCardTemplate card in elements) {
                campaign.eventCardTemplateDeck.Add(card);
            }
        }
    }
    /// <summary>
    /// Same ten-card shape and sharing rule, for the KILLEDTHECAT category.
    /// </summary>
    void LoadKilledTheCatTemplates() {
        List<EventCardTemplate> elements = new List<EventCardTemplate>();

        IEnumerable<CampaignTemplate> killCampaigns = cTM.CampaignTemplateLookup.Values.Where((t) => t.category == CampaignTemplateManager.CampaignCategories.KILLEDTHECAT);

        KillCat0 killCat0 = new KillCat0();
        elements.Add(killCat0);

        KillCat1A KillCat1A = new KillCat1A();                                  //"1A"
        KillCat1A.FollowsFromEvents.Add(killCat0);
        elements.Add(KillCat1A);

        KillCat1AA KillCat1AA = new KillCat1AA();                               //"1AA"
        KillCat1AA.FollowsFromEvents.Add(KillCat1A);
        elements.Add(KillCat1AA);

        KillCat1AB KillCat1AB = new KillCat1AB();                               //"1AB"
        KillCat1AB.FollowsFromEvents.Add(KillCat1A);
        elements.Add(KillCat1AB);

        KillCat2A KillCat2A = new KillCat2A();                                  //"2a"
        KillCat2A.FollowsFromEvents.Add(KillCat1AA);
        KillCat2A.FollowsFromEvents.Add(KillCat1AB);
        elements.Add(KillCat2A);

        KillCat1B KillCat1B = new KillCat1B();                          //"1B"
        KillCat1B.FollowsFromEvents.Add(killCat0);
        elements.Add(KillCat1B);

        KillCat1BA KillCat1BA = new KillCat1BA();                       //"1BA"
        KillCat1BA.FollowsFromEvents.Add(KillCat1B);
        elements.Add(KillCat1BA);

        KillCat1BB KillCat1BB = new KillCat1BB();                       //"1BB"
        KillCat1BB.FollowsFromEvents.Add(KillCat1B);
        elements.Add(KillCat1BB);

        KillCat2B KillCat2B = new KillCat2B();                          //"2B"
        KillCat2B.FollowsFromEvents.Add(KillCat1BA);
        KillCat2B.FollowsFromEvents.Add(KillCat1BB);
        elements.Add(KillCat2B);

        // Final join of the two halves; no card in this chain follows it.
        KillCat3 KillCat3 = new KillCat3();                                     //"3"
        KillCat3.FollowsFromEvents.Add(KillCat2A);
        KillCat3.FollowsFromEvents.Add(KillCat2B);
        elements.Add(KillCat3);

        // Each matching campaign's deck gets the same ten objects.
        foreach (CampaignTemplate campaign in killCampaigns) {
            foreach (EventCardTemplate card in elements) {
                campaign.eventCardTemplateDeck.Add(card);
            }
        }
    }
    void LoadHellsDoorTemplates() {
		
    }
    void LoadAnotherPlaneTemplates() {
		
    }
    /// <summary>
    /// Extends one campaign found by name, after its current last card, with the standard ten-card
    /// shape.
    /// </summary>
    void LoadGraveRobbersTemplates() {
		// Throws InvalidOperationException if no campaign name contains "grave" in any letter
		// case; when several do, the first in lookup order is used.
		CampaignTemplate campaign = cTM.CampaignTemplateLookup.Values.Where((CampaignTemplate t)=> t.CampaignTemplateName.ToLower().Contains("grave")).First();
        IEnumerable<EventCardTemplate> eventsThatLeadToOtherEvents =  campaign.eventCardTemplateDeck.SelectMany((t) => t.FollowsFromEvents);
        // Picks the first card that no other card follows; evaluated here, before any grave cards
        // are added, so it cannot pick one of them.
        EventCardTemplate lastEventInChain = campaign.eventCardTemplateDeck.Where((t) => !eventsThatLeadToOtherEvents.Contains(t)).First();
		
		
		GraveRob0 graverob0 = new GraveRob0();                  						 //"0"
		// Links the new start onto the found end so play can continue from the existing chain into
		// this one.
		graverob0.FollowsFromEvents.Add(lastEventInChain);
		campaign.eventCardTemplateDeck.Add(graverob0);
		
        GraveRob1A graverob1a = new GraveRob1A();                  						 //"1a"
        graverob1a.FollowsFromEvents.Add(graverob0);
        campaign.eventCardTemplateDeck.Add(graverob1a);

        GraveRob1AA graverob1aa = new GraveRob1AA();                  					 //"1aa"
        graverob1aa.FollowsFromEvents.Add(graverob1a);
        campaign.eventCardTemplateDeck.Add(graverob1aa);

        GraveRob1AB graverob1ab = new GraveRob1AB();                  					 //"1ab"
        graverob1ab.FollowsFromEvents.Add(graverob1a);
        campaign.eventCardTemplateDeck.Add(graverob1ab);

        GraveRob2A graverob2a = new GraveRob2A();                  						 //"2a"
        graverob2a.FollowsFromEvents.Add(graverob1aa);
        graverob2a.FollowsFromEvents.Add(graverob1ab);
        campaign.eventCardTemplateDeck.Add(graverob2a);
		
		GraveRob1B graverob1b = new GraveRob1B();                  						 //"1b"
        graverob1b.FollowsFromEvents.Add(graverob0);
        campaign.eventCardTemplateDeck.Add(graverob1b);

        GraveRob1BA graverob1ba = new GraveRob1BA();                  					 //"1ba"
        graverob1ba.FollowsFromEvents.Add(graverob1b);
        campaign.eventCardTemplateDeck.Add(graverob1ba);

        GraveRob1BB graverob1bb = new GraveRob1BB();                  					 //"1bb"
        graverob1bb.FollowsFromEvents.Add(graverob1b);
        campaign.eventCardTemplateDeck.Add(graverob1bb);

        GraveRob2B graverob2b = new GraveRob2B();                  						 //"2b"
        graverob2b.FollowsFromEvents.Add(graverob1ba);
        graverob2b.FollowsFromEvents.Add(graverob1bb);
        campaign.eventCardTemplateDeck.Add(graverob2b);
		
		
        // Becomes the new end of the campaign's deck once added.
        GraveRob3 graverob3 = new GraveRob3();                  						 //"3"
        graverob3.FollowsFromEvents.Add(graverob2a);
        graverob3.FollowsFromEvents.Add(graverob2b);
        campaign.eventCardTemplateDeck.Add(graverob3);
    }
    void LoadOverrunTemplates() {
		
    }
    void LoadAncientFoesTemplates() {
		
    }
    void LoadDemonicPactTemplates() {
		
    }
    void LoadPlayingGodTemplates() {
		
    }
    /// <summary>
    /// Extends the campaign whose name contains "harness" with the standard ten-card shape, after
    /// its current last card.
    /// </summary>
    void LoadHarnessTemplates() {
		CampaignTemplate campaign = cTM.CampaignTemplateLookup.Values.Where((CampaignTemplate t)=> t.CampaignTemplateName.ToLower().Contains("harness")).First();
        IEnumerable<EventCardTemplate> eventsThatLeadToOtherEvents =  campaign.eventCardTemplateDeck.SelectMany((t) => t.FollowsFromEvents);
        // The end is found before harness cards are added; an empty deck or a deck whose every
        // card is followed by another makes First throw.
        EventCardTemplate lastEventInChain = campaign.eventCardTemplateDeck.Where((t) => !eventsThatLeadToOtherEvents.Contains(t)).First();
		
		
		Harness0 harness0 = new Harness0();                  						 //"0"
		// The found end becomes this chain's only predecessor, so the chain is reached only from
		// there.
		harness0.FollowsFromEvents.Add(lastEventInChain);
		campaign.eventCardTemplateDeck.Add(harness0);
		
        Harness1A harness1a = new Harness1A();                  						 //"1a"
        harness1a.FollowsFromEvents.Add(harness0);
        campaign.eventCardTemplateDeck.Add(harness1a);

        Harness1AA harness1aa = new Harness1AA();                  					 //"1aa"
        harness1aa.FollowsFromEvents.Add(harness1a);
        campaign.eventCardTemplateDeck.Add(harness1aa);

        Harness1AB harness1ab = new Harness1AB();                  					 //"1ab"
        harness1ab.FollowsFromEvents.Add(harness1a);
        campaign.eventCardTemplateDeck.Add(harness1ab);

        Harness2A harness2a = new Harness2A();                  						 //"2a"
        harness2a.FollowsFromEvents.Add(harness1aa);
        harness2a.FollowsFromEvents.Add(harness1ab);
        campaign.eventCardTemplateDeck.Add(harness2a);
		
		Harness1B harness1b = new Harness1B();                  						 //"1b"
        harness1b.FollowsFromEvents.Add(harness0);
        campaign.eventCardTemplateDeck.Add(harness1b);

        Harness1BA harness1ba = new Harness1BA();                  					 //"1ba"
        harness1ba.FollowsFromEvents.Add(harness1b);
        campaign.eventCardTemplateDeck.Add(harness1ba);

        Harness1BB harness1bb = new Harness1BB();                  					 //"1bb"
        harness1bb.FollowsFromEvents.Add(harness1b);
        campaign.eventCardTemplateDeck.Add(harness1bb);

        Harness2B harness2b = new Harness2B();                  						 //"2b"
        harness2b.FollowsFromEvents.Add(harness1ba);
        harness2b.FollowsFromEvents.Add(harness1bb);
        campaign.eventCardTemplateDeck.Add(harness2b);
		
		
        // New end of the campaign's deck.
        Harness3 harness3 = new Harness3();                  						 //"3"
        harness3.FollowsFromEvents.Add(harness2a);
        harness3.FollowsFromEvents.Add(harness2b);
        campaign.eventCardTemplateDeck.Add(harness3);
    }
    void LoadSoldSoulTemplates() {
		
    }
    /// <summary>
    /// The campaign is found by the substring "eugenics" and receives the chain of Diseased cards.
    /// </summary>
    void LoadEugenicsTemplates() {
		CampaignTemplate campaign = cTM.CampaignTemplateLookup.Values.Where((CampaignTemplate t)=> t.CampaignTemplateName.ToLower().Contains("eugenics")).First();
        IEnumerable<EventCardTemplate> eventsThatLeadToOtherEvents =  campaign.eventCardTemplateDeck.SelectMany((t) => t.FollowsFromEvents);
        // First card with no successor, taken from the deck as it stood before this method.
        EventCardTemplate lastEventInChain = campaign.eventCardTemplateDeck.Where((t) => !eventsThatLeadToOtherEvents.Contains(t)).First();
		
		
		Diseased0 diseased0 = new Diseased0();                  						 //"0"
		// Attaches the chain after that end card.
		diseased0.FollowsFromEvents.Add(lastEventInChain);
		campaign.eventCardTemplateDeck.Add(diseased0);
		
        Diseased1A diseased1a = new Diseased1A();                  						 //"1a"
        diseased1a.FollowsFromEvents.Add(diseased0);
        campaign.eventCardTemplateDeck.Add(diseased1a);

        Diseased1AA diseased1aa = new Diseased1AA();                  					 //"1aa"
        diseased1aa.FollowsFromEvents.Add(diseased1a);
        campaign.eventCardTemplateDeck.Add(diseased1aa);

        Diseased1AB diseased1ab = new Diseased1AB();                  					 //"1ab"
        diseased1ab.FollowsFromEvents.Add(diseased1a);
        campaign.eventCardTemplateDeck.Add(diseased1ab);

        Diseased2A diseased2a = new Diseased2A();                  						 //"2a"
        diseased2a.FollowsFromEvents.Add(diseased1aa);
        diseased2a.FollowsFromEvents.Add(diseased1ab);
        campaign.eventCardTemplateDeck.Add(diseased2a);
		
		Diseased1B diseased1b = new Diseased1B();                  						 //"1b"
        diseased1b.FollowsFromEvents.Add(diseased0);
        campaign.eventCardTemplateDeck.Add(diseased1b);

        Diseased1BA diseased1ba = new Diseased1BA();                  					 //"1ba"
        diseased1ba.FollowsFromEvents.Add(diseased1b);
        campaign.eventCardTemplateDeck.Add(diseased1ba);

        Diseased1BB diseased1bb = new Diseased1BB();                  					 //"1bb"
        diseased1bb.FollowsFromEvents.Add(diseased1b);
        campaign.eventCardTemplateDeck.Add(diseased1bb);

        Diseased2B diseased2b = new Diseased2B();                  						 //"2b"
        diseased2b.FollowsFromEvents.Add(diseased1ba);
        diseased2b.FollowsFromEvents.Add(diseased1bb);
        campaign.eventCardTemplateDeck.Add(diseased2b);
		
		
        // New end of the campaign's deck after this loader.
        Diseased3 diseased3 = new Diseased3();                  						 //"3"
        diseased3.FollowsFromEvents.Add(diseased2a);
        diseased3.FollowsFromEvents.Add(diseased2b);
        campaign.eventCardTemplateDeck.Add(diseased3);
    }
    /// <summary>
    /// The campaign is found by the substring "genetic"; the chain of GeneManip cards goes after
    /// its current last card.
    /// </summary>
    void LoadGeneticImpTemplates() {
		CampaignTemplate campaign = cTM.CampaignTemplateLookup.Values.Where((CampaignTemplate t)=> t.CampaignTemplateName.ToLower().Contains("genetic")).First();
        IEnumerable<EventCardTemplate> eventsThatLeadToOtherEvents =  campaign.eventCardTemplateDeck.SelectMany((t) => t.FollowsFromEvents);
        // As in the other name-based loaders, First throws if the deck is empty or has no card
        // without a successor.
        EventCardTemplate lastEventInChain = campaign.eventCardTemplateDeck.Where((t) => !eventsThatLeadToOtherEvents.Contains(t)).First();
		
		
		GeneManip0 genemanip0 = new GeneManip0();                  						 //"0"
		// Links the new start to the existing end.
		genemanip0.FollowsFromEvents.Add(lastEventInChain);
		campaign.eventCardTemplateDeck.Add(genemanip0);
		
        GeneManip1A genemanip1a = new GeneManip1A();                  						 //"1a"
        genemanip1a.FollowsFromEvents.Add(genemanip0);
        campaign.eventCardTemplateDeck.Add(genemanip1a);

        GeneManip1AA genemanip1aa = new GeneManip1AA();                  					 //"1aa"
        genemanip1aa.FollowsFromEvents.Add(genemanip1a);
        campaign.eventCardTemplateDeck.Add(genemanip1aa);

        GeneManip1AB genemanip1ab = new GeneManip1AB();                  					 //"1ab"
        genemanip1ab.FollowsFromEvents.Add(genemanip1a);
        campaign.eventCardTemplateDeck.Add(genemanip1ab);

        GeneManip2A genemanip2a = new GeneManip2A();                  						 //"2a"
        genemanip2a.FollowsFromEvents.Add(genemanip1aa);
        genemanip2a.FollowsFromEvents.Add(genemanip1ab);
        campaign.eventCardTemplateDeck.Add(genemanip2a);
		
		GeneManip1B genemanip1b = new GeneManip1B();                  						 //"1b"
        genemanip1b.FollowsFromEvents.Add(genemanip0);
        campaign.eventCardTemplateDeck.Add(genemanip1b);

        GeneManip1BA genemanip1ba = new GeneManip1BA();                  					 //"1ba"
        genemanip1ba.FollowsFromEvents.Add(genemanip1b);
        campaign.eventCardTemplateDeck.Add(genemanip1ba);

        GeneManip1BB genemanip1bb = new GeneManip1BB();                  					 //"1bb"
        genemanip1bb.FollowsFromEvents.Add(genemanip1b);
        campaign.eventCardTemplateDeck.Add(genemanip1bb);

        GeneManip2B genemanip2b = new GeneManip2B();                  						 //"2b"
        genemanip2b.FollowsFromEvents.Add(genemanip1ba);
        genemanip2b.FollowsFromEvents.Add(genemanip1bb);
        campaign.eventCardTemplateDeck.Add(genemanip2b);
		
		
        // New end of the campaign's deck.
        GeneManip3 genemanip3 = new GeneManip3();                  						 //"3"
        genemanip3.FollowsFromEvents.Add(genemanip2a);
        genemanip3.FollowsFromEvents.Add(genemanip2b);
        campaign.eventCardTemplateDeck.Add(genemanip3);
    }
    void LoadCargoDrop() {
		
    }
    void LoadCargoPickup() {

    }
    /// <summary>
    /// Fills a peripheral mission deck directly: the set is the mission's own deck, so each Add
    /// lands in it at once. This deck and the escape pod deck have to be filled before the vector
    /// loaders run, because those loaders skip empty decks.
    /// </summary>
    void LoadPassiveDistress() {
        // The lookup is indexed by mission type; each call here reads the deck the lookup already
        // holds rather than creating one.
        HashSet<EventCardTemplate> passiveDistressList = cTM.PeripheralMissionLookup[PeripheralMissionTypes.DISTRESS_PASSIVE].eventCardTemplateDeck;

        // Added with no predecessors, so GetLastCardTemplateForVector later treats it as this
        // deck's start card.
        Distress0 distress0 = new Distress0();
        passiveDistressList.Add(distress0);
        Distress1A Distress1A = new Distress1A();
        // Each card is added before its links are set; the links are stored on the same object the
        // set holds.
        passiveDistressList.Add(Distress1A);
        Distress1A.FollowsFromEvents.Add(distress0);
        Distress1AA Distress1AA = new Distress1AA();
        passiveDistressList.Add(Distress1AA);
        Distress1AA.FollowsFromEvents.Add(Distress1A);
        Distress1AB Distress1AB = new Distress1AB();
        passiveDistressList.Add(Distress1AB);
        Distress1AB.FollowsFromEvents.Add(Distress1A);
        Distress2A Distress2A = new Distress2A();
        passiveDistressList.Add(Distress2A);
        Distress2A.FollowsFromEvents.Add(Distress1AA);
        Distress2A.FollowsFromEvents.Add(Distress1AB);
        Distress1B Distress1B = new Distress1B();
        passiveDistressList.Add(Distress1B);
        Distress1B.FollowsFromEvents.Add(distress0);
        Distress1BA Distress1BA = new Distress1BA();
        passiveDistressList.Add(Distress1BA);
        Distress1BA.FollowsFromEvents.Add(Distress1B);
        Distress1BB Distress1BB = new Distress1BB();
        passiveDistressList.Add(Distress1BB);
        Distress1BB.FollowsFromEvents.Add(Distress1B);
        Distress2B Distress2B = new Distress2B();
        passiveDistressList.Add(Distress2B);
        Distress2B.FollowsFromEvents.Add(Distress1BA);
        Distress2B.FollowsFromEvents.Add(Distress1BB);
        // Joins 2A and 2B; after the vector loaders run, the vector start cards list this card
        // among their predecessors.
        Distress3 Distress3 = new Distress3();
        passiveDistressList.Add(Distress3);
        Distress3.FollowsFromEvents.Add(Distress2A);
        Distress3.FollowsFromEvents.Add(Distress2B);
    }
    void LoadActiveDistress() {

    }
    void LoadCrewTransfer() {

    }
    void LoadTechDeliver() {

    }
    void LoadTechUpgrade() {

    }
    /// <summary>
    /// Same ten-card shape as passive distress, written straight into the POD_DISCOVER mission
    /// deck.
    /// </summary>
    void LoadEscapePods() {
        HashSet<EventCardTemplate> escapeList = cTM.PeripheralMissionLookup[PeripheralMissionTypes.POD_DISCOVER].eventCardTemplateDeck;

        // Start card of this deck for the walk in GetLastCardTemplateForVector.
        Escape0 Escape0 = new Escape0();
        escapeList.Add(Escape0);
        Escape1A Escape1A = new Escape1A();
        escapeList.Add(Escape1A);
        Escape1A.FollowsFromEvents.Add(Escape0);
        Escape1AA Escape1AA = new Escape1AA();
        escapeList.Add(Escape1AA);
        Escape1AA.FollowsFromEvents.Add(Escape1A);
        Escape1AB Escape1AB = new Escape1AB();
        escapeList.Add(Escape1AB);
        Escape1AB.FollowsFromEvents.Add(Escape1A);
        Escape2A Escape2A = new Escape2A();
        escapeList.Add(Escape2A);
        Escape2A.FollowsFromEvents.Add(Escape1AA);
        Escape2A.FollowsFromEvents.Add(Escape1AB);
        Escape1B Escape1B = new Escape1B();
        escapeList.Add(Escape1B);
        Escape1B.FollowsFromEvents.Add(Escape0);
        Escape1BA Escape1BA = new Escape1BA();
        escapeList.Add(Escape1BA);
        Escape1BA.FollowsFromEvents.Add(Escape1B);
        Escape1BB Escape1BB = new Escape1BB();
        escapeList.Add(Escape1BB);
        Escape1BB.FollowsFromEvents.Add(Escape1B);
        Escape2B Escape2B = new Escape2B();
        escapeList.Add(Escape2B);
        Escape2B.FollowsFromEvents.Add(Escape1BA);
        Escape2B.FollowsFromEvents.Add(Escape1BB);
        // Last card of the deck's own chain; a vector walk that passes through it ends here unless
        // a vector card allowing that vector follows it.
        Escape3 Escape3 = new Escape3();
        escapeList.Add(Escape3);
        Escape3.FollowsFromEvents.Add(Escape2A);
        Escape3.FollowsFromEvents.Add(Escape2B);
    }
    void LoadCrypticMessage() {

    }
    void LoadCentralOrder() {

    }

    /// <summary>
    /// Builds one artifact chain and shares it across every non-empty peripheral mission deck,
    /// hooking its start onto each deck's end card.
    /// </summary>
    void LoadArtifactVector() {
        HashSet<EventCardTemplate> elements = new HashSet<EventCardTemplate>() { };

        // Starts with no predecessors, but gains one per mission in the loop below, so later walks
        // no longer treat it as a start card.
        VectorArtifact0 vectorArtifact0 = new VectorArtifact0();
        elements.Add(vectorArtifact0);

        VectorArtifact1A VectorArtifact1A = new VectorArtifact1A();                    //"1A"
        VectorArtifact1A.FollowsFromEvents.Add(vectorArtifact0);
        elements.Add(VectorArtifact1A);

        VectorArtifact1AA VectorArtifact1AA = new VectorArtifact1AA();                 //"1AA"
        VectorArtifact1AA.FollowsFromEvents.Add(VectorArtifact1A);
        elements.Add(VectorArtifact1AA);

        VectorArtifact1AB VectorArtifact1AB = new VectorArtifact1AB();                 //"1AB"
        VectorArtifact1AB.FollowsFromEvents.Add(VectorArtifact1A);
        elements.Add(VectorArtifact1AB);

        VectorArtifact2A VectorArtifact2A = new VectorArtifact2A();                    //"2a"
        VectorArtifact2A.FollowsFromEvents.Add(VectorArtifact1AA);
        VectorArtifact2A.FollowsFromEvents.Add(VectorArtifact1AB);
        elements.Add(VectorArtifact2A);

        VectorArtifact1B VectorArtifact1B = new VectorArtifact1B();              //"1B"
        VectorArtifact1B.FollowsFromEvents.Add(vectorArtifact0);
        elements.Add(VectorArtifact1B);

        VectorArtifact1BA VectorArtifact1BA = new VectorArtifact1BA();           //"1BA"
        VectorArtifact1BA.FollowsFromEvents.Add(VectorArtifact1B);
        elements.Add(VectorArtifact1BA);

        VectorArtifact1BB VectorArtifact1BB = new VectorArtifact1BB();           //"1BB"
        VectorArtifact1BB.FollowsFromEvents.Add(VectorArtifact1B);
        elements.Add(VectorArtifact1BB);

        VectorArtifact2B VectorArtifact2B = new VectorArtifact2B();              //"2B"
        VectorArtifact2B.FollowsFromEvents.Add(VectorArtifact1BA);
        VectorArtifact2B.FollowsFromEvents.Add(VectorArtifact1BB);
        elements.Add(VectorArtifact2B);

        VectorArtifact3 VectorArtifact3 = new VectorArtifact3();                       //"3"
        VectorArtifact3.FollowsFromEvents.Add(VectorArtifact2A);
        VectorArtifact3.FollowsFromEvents.Add(VectorArtifact2B);
        elements.Add(VectorArtifact3);
		
	
		// Connect this vector to others
		foreach(PeripheralMissionTemplate missionTemplate in cTM.PeripheralMissionLookup.Values) {
			
			// Empty decks are skipped, since the walk below throws on an empty deck and there
			// would be no end card to attach to.
			if (missionTemplate.eventCardTemplateDeck.Count == 0) {
				continue;
			}
			// Runs before this vector's cards go into the deck, so the end card is picked from
			// what the mission already held. For example, in the passive distress deck, if every
			// distress card allows ARTIFACTS, the walk goes 0, 1A or 1B, one of the two cards
			// below that, 2A or 2B, then 3, finds no allowed successor and returns Distress3.
			EventCardTemplate lastEventInChain = GetLastCardTemplateForVector(missionTemplate.eventCardTemplateDeck, ThreatVectors.ARTIFACTS);

			// The same start object is used for every mission, so after two non-empty decks its
			// FollowsFromEvents holds two ends, one from each deck, even though each deck contains
			// only one of them.
			vectorArtifact0.FollowsFromEvents.Add(lastEventInChain);
			
			foreach(EventCardTemplate card in elements) {
				// Replaces the set on every mission pass with a fresh one holding only ARTIFACTS;
				// because walks for other vectors require their own vector, they stop before
				// entering these cards.
				card.AllowableThreatVectors = new HashSet<ThreatVectors>() { ThreatVectors.ARTIFACTS };
				// Every non-empty mission deck receives the same eleven instances.
				missionTemplate.eventCardTemplateDeck.Add(card);
			}
		}
		
		
	}
    /// <summary>
    /// Same construction as the artifact vector, tagged PORTAL. It runs after the artifact loader,
    /// so each mission deck now also holds the artifact chain.
    /// </summary>
    void LoadPortalVector() {
        HashSet<EventCardTemplate> elements = new HashSet<EventCardTemplate>() { };

        // Gains one predecessor per non-empty mission deck in the loop below.
        VectorPortal0 VectorPortal0 = new VectorPortal0();
        elements.Add(VectorPortal0);

        VectorPortal1A VectorPortal1A = new VectorPortal1A();                    //"1A"
        VectorPortal1A.FollowsFromEvents.Add(VectorPortal0);
        elements.Add(VectorPortal1A);

        VectorPortal1AA VectorPortal1AA = new VectorPortal1AA();                 //"1AA"
        VectorPortal1AA.FollowsFromEvents.Add(VectorPortal1A);
        elements.Add(VectorPortal1AA);

        VectorPortal1AB VectorPortal1AB = new VectorPortal1AB();                 //"1AB"
        VectorPortal1AB.FollowsFromEvents.Add(VectorPortal1A);
        elements.Add(VectorPortal1AB);

        VectorPortal2A VectorPortal2A = new VectorPortal2A();                    //"2a"
        VectorPortal2A.FollowsFromEvents.Add(VectorPortal1AA);
        VectorPortal2A.FollowsFromEvents.Add(VectorPortal1AB);
        elements.Add(VectorPortal2A);

        VectorPortal1B VectorPortal1B = new VectorPortal1B();              //"1B"
        VectorPortal1B.FollowsFromEvents.Add(VectorPortal0);
        elements.Add(VectorPortal1B);

        VectorPortal1BA VectorPortal1BA = new VectorPortal1BA();           //"1BA"
        VectorPortal1BA.FollowsFromEvents.Add(VectorPortal1B);
        elements.Add(VectorPortal1BA);

        VectorPortal1BB VectorPortal1BB = new VectorPortal1BB();           //"1BB"
        VectorPortal1BB.FollowsFromEvents.Add(VectorPortal1B);
        elements.Add(VectorPortal1BB);

        VectorPortal2B VectorPortal2B = new VectorPortal2B();              //"2B"
        VectorPortal2B.FollowsFromEvents.Add(VectorPortal1BA);
        VectorPortal2B.FollowsFromEvents.Add(VectorPortal1BB);
        elements.Add(VectorPortal2B);

        VectorPortal3 VectorPortal3 = new VectorPortal3();                       //"3"
        VectorPortal3.FollowsFromEvents.Add(VectorPortal2A);
        VectorPortal3.FollowsFromEvents.Add(VectorPortal2B);
        elements.Add(VectorPortal3);
		
		// Connect this vector to others
		foreach(PeripheralMissionTemplate missionTemplate in cTM.PeripheralMissionLookup.Values) {
			
			// Decks left empty by the loaders above are skipped.
			if (missionTemplate.eventCardTemplateDeck.Count == 0) {
				continue;
			}
			// The artifact cards in the deck allow only ARTIFACTS, so a PORTAL walk cannot step
			// into them and ends on the mission's own chain, such as Distress3 when every distress
			// card allows PORTAL, not on the artifact chain's end.
			EventCardTemplate lastEventInChain = GetLastCardTemplateForVector(missionTemplate.eventCardTemplateDeck, ThreatVectors.PORTAL);

			// Links this vector's start after that end, once per mission.
			VectorPortal0.FollowsFromEvents.Add(lastEventInChain);
			
			foreach(EventCardTemplate card in elements) {
				// Only walks for PORTAL can pass through these cards.
				card.AllowableThreatVectors = new HashSet<ThreatVectors>() { ThreatVectors.PORTAL };
				missionTemplate.eventCardTemplateDeck.Add(card);
			}
		}
    }
    /// <summary>
    /// Same construction, tagged PATHOGEN; each deck now also holds the artifact and portal chains,
    /// which the walk filters out by vector.
    /// </summary>
    void LoadPathogenVector() {
        HashSet<EventCardTemplate> elements = new HashSet<EventCardTemplate>() { };

        // Start of the pathogen chain; its predecessors are filled in per mission below.
        VectorPathogen0 vectorPath0 = new VectorPathogen0();
        elements.Add(vectorPath0);

        VectorPathogen1A VectorPath1A = new VectorPathogen1A();                    //"1A"
        VectorPath1A.FollowsFromEvents.Add(vectorPath0);
        elements.Add(VectorPath1A);

        VectorPathogen1AA VectorPath1AA = new VectorPathogen1AA();                 //"1AA"
        VectorPath1AA.FollowsFromEvents.Add(VectorPath1A);
        elements.Add(VectorPath1AA);

        VectorPathogen1AB VectorPath1AB = new VectorPathogen1AB();                 //"1AB"
        VectorPath1AB.FollowsFromEvents.Add(VectorPath1A);
        elements.Add(VectorPath1AB);

        VectorPathogen2A VectorPath2A = new VectorPathogen2A();                    //"2a"
        VectorPath2A.FollowsFromEvents.Add(VectorPath1AA);
        VectorPath2A.FollowsFromEvents.Add(VectorPath1AB);
        elements.Add(VectorPath2A);

        VectorPathogen1B VectorPath1B = new VectorPathogen1B();              //"1B"
        VectorPath1B.FollowsFromEvents.Add(vectorPath0);
        elements.Add(VectorPath1B);

        VectorPathogen1BA VectorPath1BA = new VectorPathogen1BA();           //"1BA"
        VectorPath1BA.FollowsFromEvents.Add(VectorPath1B);
        elements.Add(VectorPath1BA);

        VectorPathogen1BB VectorPath1BB = new VectorPathogen1BB();           //"1BB"
        VectorPath1BB.FollowsFromEvents.Add(VectorPath1B);
        elements.Add(VectorPath1BB);

        VectorPathogen2B VectorPath2B = new VectorPathogen2B();              //"2B"
        VectorPath2B.FollowsFromEvents.Add(VectorPath1BA);
        VectorPath2B.FollowsFromEvents.Add(VectorPath1BB);
        elements.Add(VectorPath2B);

        VectorPathogen3 VectorPath3 = new VectorPathogen3();                       //"3"
        VectorPath3.FollowsFromEvents.Add(VectorPath2A);
        VectorPath3.FollowsFromEvents.Add(VectorPath2B);
        elements.Add(VectorPath3);
		
		// Connect this vector to others
		foreach(PeripheralMissionTemplate missionTemplate in cTM.PeripheralMissionLookup.Values) {
			
			// Skips decks with no cards, which the walk would reject with an exception.
			if (missionTemplate.eventCardTemplateDeck.Count == 0) {
				continue;
			}
			// Found before the pathogen cards are added to this deck.
			EventCardTemplate lastEventInChain = GetLastCardTemplateForVector(missionTemplate.eventCardTemplateDeck, ThreatVectors.PATHOGEN);

			// One predecessor per non-empty mission, all on the same shared start card.
			vectorPath0.FollowsFromEvents.Add(lastEventInChain);
			
			foreach(EventCardTemplate card in elements) {
				card.AllowableThreatVectors = new HashSet<ThreatVectors>() { ThreatVectors.PATHOGEN };  // each vector has same ending cards, but different allowable threat vectors
				missionTemplate.eventCardTemplateDeck.Add(card);
			}
		}
	}
    /// <summary>
    /// Same construction, tagged INVASION; it runs last, after the three other vector chains are in
    /// every non-empty deck.
    /// </summary>
    void LoadInvasionVector() {
        HashSet<EventCardTemplate> elements = new HashSet<EventCardTemplate>() { };

        // Start of the invasion chain; it gets a predecessor from each non-empty mission deck.
        Invasion0 vectorInvasion0 = new Invasion0();
        elements.Add(vectorInvasion0);

        Invasion1A VectorInvasion1A = new Invasion1A();                    //"1A"
        VectorInvasion1A.FollowsFromEvents.Add(vectorInvasion0);
        elements.Add(VectorInvasion1A);

        Invasion1AA VectorInvasion1AA = new Invasion1AA();                 //"1AA"
        VectorInvasion1AA.FollowsFromEvents.Add(VectorInvasion1A);
        elements.Add(VectorInvasion1AA);

        Invasion1AB VectorInvasion1AB = new Invasion1AB();                 //"1AB"
        VectorInvasion1AB.FollowsFromEvents.Add(VectorInvasion1A);
        elements.Add(VectorInvasion1AB);

        Invasion2A VectorInvasion2A = new Invasion2A();                    //"2a"
        VectorInvasion2A.FollowsFromEvents.Add(VectorInvasion1AA);
        VectorInvasion2A.FollowsFromEvents.Add(VectorInvasion1AB);
        elements.Add(VectorInvasion2A);

        Invasion1B VectorInvasion1B = new Invasion1B();              //"1B"
        VectorInvasion1B.FollowsFromEvents.Add(vectorInvasion0);
        elements.Add(VectorInvasion1B);

        Invasion1BA VectorInvasion1BA = new Invasion1BA();           //"1BA"
        VectorInvasion1BA.FollowsFromEvents.Add(VectorInvasion1B);
        elements.Add(VectorInvasion1BA);

        Invasion1BB VectorInvasion1BB = new Invasion1BB();           //"1BB"
        VectorInvasion1BB.FollowsFromEvents.Add(VectorInvasion1B);
        elements.Add(VectorInvasion1BB);

        Invasion2B VectorInvasion2B = new Invasion2B();              //"2B"
        VectorInvasion2B.FollowsFromEvents.Add(VectorInvasion1BA);
        VectorInvasion2B.FollowsFromEvents.Add(VectorInvasion1BB);
        elements.Add(VectorInvasion2B);

        Invasion3 VectorInvasion3 = new Invasion3();                       //"3"
        VectorInvasion3.FollowsFromEvents.Add(VectorInvasion2A);
        VectorInvasion3.FollowsFromEvents.Add(VectorInvasion2B);
        elements.Add(VectorInvasion3);
		
		// Connect this vector to others
		foreach(PeripheralMissionTemplate missionTemplate in cTM.PeripheralMissionLookup.Values) {
			
			// Empty decks have no start card and are skipped.
			if (missionTemplate.eventCardTemplateDeck.Count == 0) {
				continue;
			}
			// Vector cards for ARTIFACTS, PORTAL and PATHOGEN are excluded by the INVASION filter,
			// so the end comes from the mission's own cards.
			EventCardTemplate lastEventInChain = GetLastCardTemplateForVector(missionTemplate.eventCardTemplateDeck, ThreatVectors.INVASION);

			// Links this vector's start after that end.
			vectorInvasion0.FollowsFromEvents.Add(lastEventInChain);
			
			foreach(EventCardTemplate card in elements) {
				// Only INVASION walks can reach these cards, which keeps them from being chosen as
				// another vector's end.
				card.AllowableThreatVectors = new HashSet<ThreatVectors>() { ThreatVectors.INVASION };
				missionTemplate.eventCardTemplateDeck.Add(card);
			}
		}
	}
	
	
	/// <summary>
	/// Walks the deck from its start card, each step moving to a randomly chosen card that follows
	/// the current one and allows the given threat vector, and returns the last card reached before
	/// no such successor exists.
	/// </summary>
	private EventCardTemplate GetLastCardTemplateForVector(IEnumerable<EventCardTemplate> cardDeck, ThreatVectors threatVector) {
		
		// An empty deck has no start card to walk from, so it is rejected before searching.
		if (cardDeck.Any() == false) {
			throw new System.Exception("No templates found in deck. ");
		}
		
		// A start card is any card with no predecessors; its own AllowableThreatVectors is not
		// checked. If several cards qualify, the one returned is whichever the hash set yields
		// first.
		EventCardTemplate currentCard = cardDeck.Where(e => (e.FollowsFromEvents.Count == 0)).ToHashSet().FirstOrDefault();
		if (currentCard == null) {
			throw new System.Exception("Could not find start card in card deck.");
		}
				
		
		// Caps the walk at 100 steps so that links forming a cycle cannot loop forever.
		int maxCount = 100;
		EventCardTemplate prevCard = null;
		while (currentCard != null && maxCount > 0) {
			maxCount--;
			prevCard = currentCard;
			// OrderBy on a new Guid per card shuffles the allowed successors, so when a card has
			// two, as Distress0 has 1A and 1B, either may be taken. The lambda reads currentCard
			// before the assignment completes, because FirstOrDefault runs the query at once.
			currentCard = cardDeck.Where(e => (e.FollowsFromEvents.Contains(currentCard) && e.AllowableThreatVectors.Contains(threatVector)))
							.OrderBy(e => Guid.NewGuid()).FirstOrDefault();
			if (currentCard == null ) {    // We found the last card for this threat vector
				break;
			}
		}
		if (prevCard == null) {
			if (maxCount == 0) {
				throw new System.Exception("Could not find ending card with threat vector, did not pass sanity check. ");
			}
			throw new System.Exception("Could not find ending card with threat vector");
		}
		// The last card visited, which has no allowed successor; if the 100-step cap ran out
		// first, it is the card reached at that point instead.
		return prevCard;
	}
}
