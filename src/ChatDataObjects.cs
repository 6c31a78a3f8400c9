/*
 * Data objects for in-game chatter. ChatTemplate lists the chat types, tones and variables it
 * fits, along with its text strings. ChatEntry records one spoken line: the speaker, a time, a
 * tone and sets of the agents, aliens, artifacts and partitions it involves, split into primary
 * and secondary.
 */
using System;
using System.Collections.Generic;

public class ChatTemplate {
	public int id { get; set; }

	//sets of the particular things that are valid in this kind of chat as primary
	public HashSet<ChatType> ChatTypes = new HashSet<ChatType>();
	public HashSet<ChatTones> ChatTones = new HashSet<ChatTones>();
	public HashSet<ChatVariables> ChatVariables = new HashSet<ChatVariables>();

	//these are all of the strings to choose from
	public string OtherPrimarySingle { get; set; }
	public string OtherSecondarySingle { get; set; }
	public string OtherPrimaryMultiple { get; set; }
	public string OtherSecondaryMultiple { get; set; }
	public string OtherPrimaryAlienSingle { get; set; }

	public string ItemsPrimary { get; set; }
	public string ItemsSecondary { get; set; }
	public string PartitionsPrimary { get;set; }
	public string PartitionsSecondary { get; set; }
	public string TemplateString { get; set; }
}

public class ChatEntry {

	public ChatType ChatType { get; set; }
	public DateTime Time { get; set; }
	public AgentGameModel Speaker { get; set; }
	/// <summary>
	/// Entries are neutral unless a tone is set.
	/// </summary>
	public ChatTones ChatTone = ChatTones.NEUTRAL;
	public HashSet<AgentGameModel> OthersPrimary = new HashSet<AgentGameModel>();
	public HashSet<AgentGameModel> OthersSecondary = new HashSet<AgentGameModel>();

	public HashSet<AlienAgentGameModel> OthersPrimaryAliens = new HashSet<AlienAgentGameModel>();
	public HashSet<ArtifactGameModel> ItemsPrimary = new HashSet<ArtifactGameModel>();
	public HashSet<ArtifactGameModel> ItemsSecondary = new HashSet<ArtifactGameModel>();
	public HashSet<PartitionGameModel> PartitionsPrimary = new HashSet<PartitionGameModel>();
	public HashSet<PartitionGameModel> PartitionsSecondary = new HashSet<PartitionGameModel>();
	/// <summary>
	/// Starts as an empty string rather than null, so reading Chatter before it is set is safe to
	/// concatenate.
	/// </summary>
	private string _chatter = string.Empty;
	public string Chatter 
	{ 
		get 
		{ 
			return _chatter; 
		} 
		set 
		{ 
			_chatter = value; 
		}
	}

	public ChatEntry(AgentGameModel speaker) {
		this.Speaker = speaker;
		// Stamps the entry with the local clock at creation. The other constructor takes a time
		// from the caller instead.
		this.Time = DateTime.Now;
	}

	public ChatEntry(AgentGameModel speaker, DateTime time) {
		this.Speaker = speaker;
		this.Time = time;
	}
}
