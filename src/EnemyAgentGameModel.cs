/*
 * Equips an enemy agent from its template. The constructor loads the template, and AutoEquip then
 * fills the equipment slots. Agents that can wield artifacts get a primary weapon, a passive item
 * and a sidearm, each drawn by weight from the template's accessible artifacts. Other agents use
 * their strongest damaging body part as the primary. Agents that can wear a suit also get one.
 * Each pick writes into the inherited EquippedItems map.
 */
using System;
using System.Linq;

public class EnemyAgentGameModel : AgentGameModel
{

    public EnemyAgentGameModel(AgentTemplate template) : base()
    {
        // The template is applied only after the base constructor has run.
        FromTemplate(template);
    }

    public void AutoEquip()
    {

        // Primary is filled before passive and sidearm, but the three picks do not depend on each
        // other. The suit check applies to both branches.
        if (template.canWieldArtifacts)
        {
            AutoEquipPrimaryItem();
            AutoEquipPassiveItem();
            AutoEquipSidearm();
        }
        else
        {
            AutoEquipBodyPartAsPrimary();
        }

        if (template.canWearSuit)
        {
            AutoEquipSuit();
        }
    }

    void AutoEquipBodyPartAsPrimary()
    {
        // A part's score is the sum of its offensive damage-effect bonuses plus its damage-method
        // bonuses. Parts scoring 3+4=7 and 5 rank 7 first, and a part scoring 0 is dropped. Equal
        // scores keep their original order, because LINQ ordering is stable.
        var bestBodyPart = bodyParts.Select(bp => new { bp = bp, damage = bp.GetOffensiveDamageEffectBonuses().Values.Sum() + bp.GetOffensiveDamageMethodBonuses().Values.Sum() }).Where(a => a.damage > 0).OrderByDescending(a => a.damage).Select(a => a.bp);



        // The query is deferred, so Any and First each evaluate it again.
        if (!bestBodyPart.Any())
            throw new Exception("Could not find damage dealing body part for " + template.Morphology);

        EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY] = bestBodyPart.First();
    }



    void AutoEquipPrimaryItem()
    {
        if (template == null)
        {
            throw new Exception("dn template is null");
        }

        if (template.accessibleArtifacts == null)
        {
            throw new Exception("dn template accessible is null");
        }


        if (!template.accessibleArtifacts.Any())
            throw new Exception("no accessibles");

        // A primary must both require a WEAPONS attach point and list PRIMARY as an equip type.
        // The dictionary value of each template entry is its draw weight.
        var item = template.accessibleArtifacts.Where(kvp => kvp.Key.GetAttachPointsRequired().ContainsKey(ArtifactTemplateManager.AttachmentTypes.WEAPONS) && kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY)).RandomElementByWeight(kvp => kvp.Value).Key;

        if (item != null)
        {
            // The slot receives the Clone result, not the template's own artifact.
            EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY] = item.Clone();
        }
        else
        {
            // The message names the morphology and every accessible artifact, to show why none
            // qualified.
            throw new Exception("Could not equip primary weapon " + template.Morphology + " has artifacts: " + template.accessibleArtifacts.Select(a=>a.Key.name).JoinAsString(","));
        }
    }


    void AutoEquipSidearm()
    {
        if (template == null)
        {
            throw new Exception("dn template is null");
        }

        if (template.accessibleArtifacts == null)
        {
            throw new Exception("dn template accessible is null");
        }


        if (!template.accessibleArtifacts.Any())
            throw new Exception("no accessibles");

        // A sidearm only needs SIDE_ARM among its equip types; no attach point is checked. If no
        // item is found, the slot is left as it was and no exception is thrown.
        var item = template.accessibleArtifacts.Where(kvp => kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM)).RandomElementByWeight(kvp => kvp.Value).Key;

        if (item != null)
        {
            EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM] = item.Clone();
        }
    }


    void AutoEquipPassiveItem()
    {
        // The passive and suit picks follow the sidearm pattern with their own equip type, without
        // the template checks.
        var item = template.accessibleArtifacts.Where(kvp => kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PASSIVE)).RandomElementByWeight(kvp => kvp.Value).Key;

        if (item != null)
        {
            EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE] = item.Clone();
        }
    }


    void AutoEquipSuit()
    {
        var item = template.accessibleArtifacts.Where(kvp => kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT)).RandomElementByWeight(kvp => kvp.Value).Key;
        if (item != null)
        {
            EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] = item.Clone();
        }
    }

    public ArtifactGameModel StartMarker { get; set; }

    public EnemyAgentMirror Knowledge { get; set; }

    public void Kill()
    {
        // Only the flag is set; equipment and other state are left untouched.
        IsDead = true;
    }

    public void OutputStatus()
    {
    }
}
