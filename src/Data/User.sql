-- User database: the player's crew roster. Built empty the first time the game starts; the game
-- keeps it in memory while the roster is edited and writes it back to User.db.
-- The inserts are positional (INSERT INTO t VALUES(...)), so the column order is fixed.

-- One row per rostered crew member. roster_id is the rowid, so the first member gets 1 (0 would
-- mean "not on the roster"). A NULL first name means a mononymous member.
CREATE TABLE rostered_crew (
	roster_id INTEGER PRIMARY KEY,
	template_id INTEGER NOT NULL,
	first_name TEXT,
	second_name TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
	age INTEGER NOT NULL,
	gender TEXT NOT NULL,
	vigor INTEGER NOT NULL,
	acuity INTEGER NOT NULL,
	wits INTEGER NOT NULL,
	grit INTEGER NOT NULL,
	situation_isolation INTEGER NOT NULL,
	situation_collapse INTEGER NOT NULL,
	situation_combat INTEGER NOT NULL,
	situation_death INTEGER NOT NULL,
	situation_confinement INTEGER NOT NULL,
	active INTEGER NOT NULL,
	portrait_filename TEXT NOT NULL ON CONFLICT REPLACE DEFAULT ''
);

-- The backstory options each member chose, per phase: (option id, phase id, roster id). The
-- option and phase ids are Core ids. Deleting a member deletes its options.
CREATE TABLE rostered_crew_backstory_attrib_adj (
	attrib_id INTEGER NOT NULL,
	phase_id INTEGER NOT NULL,
	rostered_dn INTEGER NOT NULL REFERENCES rostered_crew(roster_id) ON DELETE CASCADE
);

CREATE TABLE rostered_crew_backstory_situation_adj (
	sit_adj_id INTEGER NOT NULL,
	phase_id INTEGER NOT NULL,
	rostered_dn INTEGER NOT NULL REFERENCES rostered_crew(roster_id) ON DELETE CASCADE
);

CREATE TABLE rostered_crew_backstory_flaws (
	flaw_id INTEGER NOT NULL,
	phase_id INTEGER NOT NULL,
	rostered_dn INTEGER NOT NULL REFERENCES rostered_crew(roster_id) ON DELETE CASCADE
);

CREATE TABLE rostered_crew_backstory_relmods (
	relmod_id INTEGER NOT NULL,
	phase_id INTEGER NOT NULL,
	rostered_dn INTEGER NOT NULL REFERENCES rostered_crew(roster_id) ON DELETE CASCADE
);

CREATE TABLE rostered_crew_backstory_trainers (
	trainer_id INTEGER NOT NULL,
	phase_id INTEGER NOT NULL,
	rostered_dn INTEGER NOT NULL REFERENCES rostered_crew(roster_id) ON DELETE CASCADE
);

CREATE INDEX ix_backstory_attrib_adj_dn ON rostered_crew_backstory_attrib_adj(rostered_dn);
CREATE INDEX ix_backstory_situation_adj_dn ON rostered_crew_backstory_situation_adj(rostered_dn);
CREATE INDEX ix_backstory_flaws_dn ON rostered_crew_backstory_flaws(rostered_dn);
CREATE INDEX ix_backstory_relmods_dn ON rostered_crew_backstory_relmods(rostered_dn);
CREATE INDEX ix_backstory_trainers_dn ON rostered_crew_backstory_trainers(rostered_dn);

-- What LoadRoster reads.
CREATE VIEW vwRoster AS
	SELECT * FROM rostered_crew ORDER BY roster_id;

CREATE VIEW vwRosterBackstoryAttrib AS
	SELECT rostered_dn, phase_id, attrib_id FROM rostered_crew_backstory_attrib_adj;

CREATE VIEW vwRosterBackstorySitAdj AS
	SELECT rostered_dn, phase_id, sit_adj_id FROM rostered_crew_backstory_situation_adj;

CREATE VIEW vwRosterBackstoryFlaws AS
	SELECT rostered_dn, phase_id, flaw_id FROM rostered_crew_backstory_flaws;

CREATE VIEW vwRosterBackstoryRelmods AS
	SELECT rostered_dn, phase_id, relmod_id FROM rostered_crew_backstory_relmods;

CREATE VIEW vwRosterBackstoryTrainers AS
	SELECT rostered_dn, phase_id, trainer_id FROM rostered_crew_backstory_trainers;
