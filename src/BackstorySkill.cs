/*
 * Holds a skill's id, texts, label and per-attribute VAWG bonuses, along with an attachment bias
 * and a set of boosted actions. BackstoryManager compares VAWGBonuses with a character's VAWGBase
 * by cosine similarity to rank trainers.
 */
using System.Collections.Generic;

public class BackstorySkill
{
    public int skillId { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public string boostDesc { get; set; }
    public string reduceDesc { get; set; }
    public Skills label { get; set; }

    /// <summary>
    /// All four attributes start with a bonus of 0, so every skill begins with the same four keys.
    /// </summary>
    public Dictionary<AgentTemplate.Attributes, int> VAWGBonuses = new Dictionary<AgentTemplate.Attributes, int>()
    {
        {AgentTemplate.Attributes.VIGOR, 0},
        {AgentTemplate.Attributes.ACUITY, 0},
        {AgentTemplate.Attributes.WITS, 0},
        {AgentTemplate.Attributes.GRIT, 0}
    };
    
    public Dictionary<ArtifactTemplateManager.AttachmentTypes, int> attachmentBias = new Dictionary<ArtifactTemplateManager.AttachmentTypes, int>();

    public HashSet<ActionManager.ACTIONS> ActionBoosts = new HashSet<ActionManager.ACTIONS>();
}
