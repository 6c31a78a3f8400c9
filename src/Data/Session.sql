-- Session database: the campaign in progress. Built empty, and built afresh whenever a campaign is
-- abandoned, exited or won. The inserts are positional (INSERT INTO t VALUES(...)), so the column
-- order of every table is fixed; a leading null goes into the INTEGER PRIMARY KEY id, which is read
-- back with last_insert_rowid(). session_artifacts is also read by position.

-- Places
CREATE TABLE session_domains (
	id INTEGER PRIMARY KEY,
	template_id INTEGER,
	name TEXT,
	"desc" TEXT
);

CREATE TABLE session_sectors (
	id INTEGER PRIMARY KEY,
	template_id INTEGER,
	coord TEXT,
	domain INTEGER
);

CREATE TABLE session_locations (
	id INTEGER PRIMARY KEY,
	template_id INTEGER,
	name TEXT,
	sector INTEGER
);

CREATE TABLE session_locations_security_factors (
	location INTEGER,
	factor TEXT,
	value INTEGER
);

CREATE TABLE session_locations_power_factors (
	location INTEGER,
	factor TEXT,
	value INTEGER
);

CREATE TABLE session_partitions (
	id INTEGER PRIMARY KEY,
	template_id INTEGER,
	template_form_id INTEGER,
	template_layout_id INTEGER,
	inaccessible INTEGER,
	name TEXT,
	short_name TEXT,
	full_name TEXT,
	structural_integrity INTEGER,
	x1 REAL,
	y1 REAL,
	w REAL,
	h REAL,
	is_hatch INTEGER,
	location INTEGER,
	layout_id INTEGER
);

CREATE TABLE session_partitions_connections (
	p1 INTEGER,
	p2 INTEGER
);

CREATE TABLE session_locations_artifacts (
	location INTEGER,
	artifact INTEGER,
	x INTEGER,
	y INTEGER
);

-- Campaign and missions
CREATE TABLE session_campaigns (
	id INTEGER PRIMARY KEY,
	template_id INTEGER,
	name TEXT,
	domain INTEGER
);

-- date is text in "yyyy.MM.dd HH:mm" form.
CREATE TABLE session_missions (
	id INTEGER PRIMARY KEY,
	name TEXT,
	"desc" TEXT,
	date TEXT,
	is_complete INTEGER,
	level INTEGER,
	goal_portals INTEGER,
	goal_artifacts INTEGER,
	goal_all_threats INTEGER,
	goal_shiplog INTEGER,
	goal_investigate_all INTEGER,
	goal_power_control_repair INTEGER,
	campaign INTEGER,
	location INTEGER
);

CREATE TABLE session_missions_shiplogs (
	mission INTEGER,
	entry TEXT
);

CREATE TABLE session_missions_transcripts (
	mission INTEGER,
	entry TEXT
);

CREATE TABLE session_missions_knowledge (
	mission INTEGER,
	prop TEXT
);

-- Agent templates as evolved for this domain. No UNIQUE constraint: an ignored INSERT OR IGNORE
-- would leave last_insert_rowid() pointing at an older row.
CREATE TABLE session_agent_templates (
	id INTEGER PRIMARY KEY,
	parent_template_id INTEGER,
	base_agent_type TEXT,
	base_variant_type TEXT,
	source_template_id INTEGER,
	max_vawg_allocation INTEGER,
	can_wield_artifacts INTEGER,
	can_wear_suit INTEGER,
	morphology TEXT,
	display_name TEXT,
	name TEXT,
	"desc" TEXT,
	defining_culture_primary TEXT,
	defining_culture_secondary TEXT
);

-- The template's weights and lists, each keyed by agent = session_agent_templates.id.
CREATE TABLE session_agent_templates_att_biases (agent INTEGER, data TEXT, value TEXT);
CREATE TABLE session_agent_templates_body_part_augments (agent INTEGER, data INTEGER, value INTEGER);
CREATE TABLE session_agent_templates_body_part_skin_components (agent INTEGER, component_id INTEGER);
CREATE TABLE session_agent_templates_body_part_wep_components (agent INTEGER, component_id INTEGER);
CREATE TABLE session_agent_templates_body_part_skin_effect_vulns (agent INTEGER, vuln TEXT);
CREATE TABLE session_agent_templates_body_part_skin_method_vulns (agent INTEGER, vuln TEXT);
CREATE TABLE session_agent_templates_body_part_symmetries (agent INTEGER, data TEXT, value INTEGER);
CREATE TABLE session_agent_templates_body_part_templates (agent INTEGER, data TEXT, value INTEGER);
CREATE TABLE session_agent_templates_characteristic_biases (agent INTEGER, data TEXT, value TEXT);
CREATE TABLE session_agent_templates_compositions (agent INTEGER, data TEXT, value INTEGER);
CREATE TABLE session_agent_templates_culture_biases (agent INTEGER, data TEXT, value TEXT);
CREATE TABLE session_agent_templates_damage_effect_def (agent INTEGER, data TEXT, value INTEGER);
CREATE TABLE session_agent_templates_damage_effect_off (agent INTEGER, data TEXT, value INTEGER);
CREATE TABLE session_agent_templates_damage_method_def (agent INTEGER, data TEXT, value INTEGER);
CREATE TABLE session_agent_templates_damage_method_off (agent INTEGER, data TEXT, value INTEGER);
CREATE TABLE session_agent_templates_gender_weights (agent INTEGER, data TEXT, value REAL);
CREATE TABLE session_agent_templates_minmax_atts (agent INTEGER, data TEXT, min INTEGER, max INTEGER);
CREATE TABLE session_agent_templates_minmax_body_parts (agent INTEGER, data INTEGER, min INTEGER, max INTEGER);
CREATE TABLE session_agent_templates_motilities (agent INTEGER, data TEXT, value INTEGER);
CREATE TABLE session_agent_templates_sizes (agent INTEGER, data TEXT, value INTEGER);
CREATE TABLE session_agent_templates_accessible_artifacts (agent INTEGER, artifact INTEGER);

CREATE TABLE session_agent_templates_knowledge (
	agent INTEGER,
	prop TEXT
);

-- Agents: the squad (is_deadnaut = 1) and the crew of every location. A NULL first name means a
-- mononymous agent.
CREATE TABLE session_agents (
	id INTEGER PRIMARY KEY,
	template_dbref INTEGER,
	first_name TEXT,
	second_name TEXT,
	gender TEXT,
	age INTEGER,
	vigor INTEGER,
	acuity INTEGER,
	wits INTEGER,
	grit INTEGER,
	sit_collapse INTEGER,
	sit_isolation INTEGER,
	sit_death INTEGER,
	sit_confinement INTEGER,
	sit_combat INTEGER,
	is_dead INTEGER,
	rank_id INTEGER,
	branch_id INTEGER,
	location_dbref INTEGER,
	how_died TEXT,
	is_deadnaut INTEGER,
	portrait_filename TEXT,
	mutation_rate REAL
);

-- Backstory options of the squad, (option id, phase id, agent id) as in the roster.
CREATE TABLE session_agents_backstory_attrib_adj (attrib_id INTEGER, phase_id INTEGER, rostered_dn INTEGER);
CREATE TABLE session_agents_backstory_situation_adj (sit_adj_id INTEGER, phase_id INTEGER, rostered_dn INTEGER);
CREATE TABLE session_agents_backstory_flaws (flaw_id INTEGER, phase_id INTEGER, rostered_dn INTEGER);
CREATE TABLE session_agents_backstory_relmods (relmod_id INTEGER, phase_id INTEGER, rostered_dn INTEGER);
CREATE TABLE session_agents_backstory_trainers (trainer_id INTEGER, phase_id INTEGER, rostered_dn INTEGER);

-- date is text in "yyyy.MM.dd HH:mm" form.
CREATE TABLE session_agents_crewlogs (
	agent INTEGER,
	entry_number INTEGER,
	"desc" TEXT,
	"function" TEXT,
	date TEXT
);

CREATE TABLE session_agents_knowledge (agent INTEGER, prop TEXT);
CREATE TABLE session_agents_relationships (agent INTEGER, other_agent INTEGER, score INTEGER);
CREATE TABLE session_agents_mutation_results (agent INTEGER, result TEXT);
CREATE TABLE session_agents_death_strings (agent INTEGER, result TEXT);
CREATE TABLE session_agents_equipped (agent INTEGER, artifact INTEGER, slot TEXT);

-- Artifacts. Read by position: id, template_id, name, plural_name, base_cost, cost_modifier,
-- equipment_label, body_part_category_id, body_composition_id. No UNIQUE constraint, as above.
CREATE TABLE session_artifacts (
	id INTEGER PRIMARY KEY,
	template_id INTEGER,
	name TEXT,
	plural_name TEXT,
	base_cost REAL,
	cost_modifier REAL,
	equipment_label TEXT,
	body_part_category_id INTEGER,
	body_composition_id INTEGER
);

CREATE TABLE session_artifacts_component_templates (artifact INTEGER, component_template_id INTEGER);
CREATE TABLE session_artifacts_crewlogs (artifact INTEGER, agent_of_log INTEGER);
CREATE TABLE session_artifacts_corpses (artifact INTEGER, agent INTEGER);
CREATE TABLE session_artifacts_starting_agents (artifact INTEGER, agent INTEGER);
CREATE TABLE session_artifacts_totem_agents (artifact INTEGER, agent INTEGER);
CREATE TABLE session_artifacts_portal_agents (artifact INTEGER, agent INTEGER, weight INTEGER);
CREATE TABLE session_artifacts_market (artifact INTEGER, knowledge INTEGER);
CREATE TABLE session_artifacts_purchased (artifact INTEGER, knowledge INTEGER);

-- Knowledge
CREATE TABLE session_knowledge (
	id INTEGER PRIMARY KEY,
	domain INTEGER,
	incidental_knowledge INTEGER,
	cloning_bill INTEGER,
	siphoned INTEGER
);

CREATE TABLE session_partitions_knowledge ("partition" INTEGER, known_property TEXT);
CREATE TABLE session_locations_knowledge (location INTEGER, prop TEXT);

CREATE TABLE session_stats_deadnauts (
	agent_full_name TEXT,
	stat_name TEXT,
	value REAL
);

-- The game-state strings kept with a session (star map, cards, location snapshots), by key.
CREATE TABLE session_misc_data (
	"key" TEXT PRIMARY KEY,
	value TEXT
);

-- What Load reads.
CREATE VIEW vw_session_partitions AS
	SELECT * FROM session_partitions ORDER BY location, id;

CREATE VIEW vw_session_locations_artifacts AS
	SELECT location, artifact, x, y FROM session_locations_artifacts ORDER BY location;

CREATE VIEW vw_session_artifacts_component_templates AS
	SELECT artifact, component_template_id FROM session_artifacts_component_templates ORDER BY artifact;

-- Every crew member of every location, living or dead.
CREATE VIEW vw_session_agents_deadcrew AS
	SELECT * FROM session_agents WHERE is_deadnaut = 0 ORDER BY location_dbref, id;

CREATE VIEW vw_session_agents_deadnauts AS
	SELECT * FROM session_agents WHERE is_deadnaut = 1 ORDER BY id;

CREATE VIEW vw_session_agents_knowledge AS
	SELECT agent, prop FROM session_agents_knowledge ORDER BY agent;

CREATE VIEW vw_session_agents_crewlogs AS
	SELECT * FROM session_agents_crewlogs ORDER BY agent, entry_number;

CREATE VIEW vw_session_agent_templates_accessible_artifacts AS
	SELECT agent, artifact FROM session_agent_templates_accessible_artifacts ORDER BY agent;

CREATE VIEW vw_session_artifacts_starting_agents AS
	SELECT agent AS agent_template_dbref, artifact AS start_marker_dbref FROM session_artifacts_starting_agents;

CREATE VIEW vw_session_artifacts_totem_agents AS
	SELECT agent AS agent_template_dbref, artifact AS totem_marker_dbref FROM session_artifacts_totem_agents;

CREATE VIEW vw_session_artifacts_portal_agents AS
	SELECT agent AS agent_template_dbref, artifact AS portal_marker_dbref, weight FROM session_artifacts_portal_agents;
