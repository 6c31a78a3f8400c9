-- Core database: the game's content. Rebuilt from this script at every start. Every name the
-- template loader reads (RootTemplateManager.Initialise*) is a table or view here, with the
-- columns it reads. Text columns that name an enum member hold the member's name.
-- Rows that must be grouped by id (actions, agents, skills, damage effects and methods) come
-- through views that order them.

---------------------------------------------------------------------------------------------------
-- Packages
---------------------------------------------------------------------------------------------------
CREATE TABLE vwPackages (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL
);
INSERT INTO vwPackages VALUES (1, 'Core', 'The base game');

-- The four attributes, used below to give every action, agent and skill one row per attribute.
CREATE TABLE attributes (name TEXT PRIMARY KEY);
INSERT INTO attributes VALUES ('VIGOR'), ('ACUITY'), ('WITS'), ('GRIT');

---------------------------------------------------------------------------------------------------
-- Actions (InitialiseActions): one row per action and attribute, grouped by action
---------------------------------------------------------------------------------------------------
CREATE TABLE actions (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	"desc" TEXT NOT NULL,
	package_id INTEGER NOT NULL
);
INSERT INTO actions VALUES
	(1, 'MOVE', 'Move to another point', 1),
	(2, 'ATTACK', 'Attack a target', 1),
	(3, 'DODGE', 'Avoid incoming attacks', 1),
	(4, 'PROTECT', 'Shield self and others', 1),
	(5, 'DETECT', 'Notice what is nearby', 1),
	(6, 'PING', 'Send out a sensor sweep', 1),
	(7, 'HACK', 'Take control of a system', 1),
	(8, 'INVESTIGATE', 'Examine an object or body', 1),
	(9, 'DOWNLOAD', 'Pull data from a terminal', 1);

-- Attribute bonuses; an attribute with no row here gives 0.
CREATE TABLE action_bonuses (
	action_id INTEGER NOT NULL REFERENCES actions(id),
	attribute_name TEXT NOT NULL,
	bonus INTEGER NOT NULL,
	PRIMARY KEY (action_id, attribute_name)
);
INSERT INTO action_bonuses VALUES
	(1, 'VIGOR', 1), (2, 'VIGOR', 1), (2, 'ACUITY', 1), (3, 'WITS', 1), (4, 'GRIT', 1),
	(5, 'ACUITY', 1), (6, 'ACUITY', 1), (7, 'WITS', 1), (8, 'WITS', 1), (9, 'WITS', 1);

CREATE VIEW vwActionAttributes AS
	SELECT a.id AS action_id, a.name AS action_name, a."desc" AS action_desc,
		t.name AS attribute_name, COALESCE(b.bonus, 0) AS bonus, a.package_id AS package_id
	FROM actions a
	CROSS JOIN attributes t
	LEFT JOIN action_bonuses b ON b.action_id = a.id AND b.attribute_name = t.name
	ORDER BY a.id;

---------------------------------------------------------------------------------------------------
-- Cultures (InitialiseCultures)
---------------------------------------------------------------------------------------------------
CREATE TABLE vwCultureAspects (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	"desc" TEXT NOT NULL
);
INSERT INTO vwCultureAspects VALUES
	(1, 'TRUST', 'Keeps its word'),
	(2, 'DECEIT', 'Says what serves it'),
	(3, 'PEACEFUL', 'Avoids conflict'),
	(4, 'AGGRESSION', 'Seeks conflict'),
	(5, 'ENVIRONMENTAL', 'Lives with its surroundings'),
	(6, 'INDUSTRIAL', 'Reshapes its surroundings'),
	(7, 'EXPANSIONIST', 'Spreads across the stars'),
	(8, 'ISOLATIONIST', 'Keeps to its own worlds'),
	(9, 'SOCIALIST', 'Shares what it has'),
	(10, 'INDIVIDUALIST', 'Keeps what it earns');

-- low and high are vwCultureAspects ids.
CREATE TABLE vwCultureDimensions (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	low INTEGER NOT NULL REFERENCES vwCultureAspects(id),
	high INTEGER NOT NULL REFERENCES vwCultureAspects(id)
);
INSERT INTO vwCultureDimensions VALUES
	(1, 'TRUSTWORTHINESS', 2, 1),
	(2, 'PEACEFULNESS', 4, 3),
	(3, 'ENVIRONMENTALIST', 6, 5),
	(4, 'EXPANSIONIST', 8, 7),
	(5, 'SOCIALIST', 10, 9);

---------------------------------------------------------------------------------------------------
-- Characteristics, sizes and motilities (InitialiseCharacteristics)
---------------------------------------------------------------------------------------------------
CREATE TABLE vwCharacteristicAspects (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	"desc" TEXT NOT NULL
);
INSERT INTO vwCharacteristicAspects VALUES
	(1, 'SLOW', 'Slow to turn hostile'),
	(2, 'FAST', 'Quick to turn hostile'),
	(3, 'GENTLE', 'Wounds rather than kills'),
	(4, 'VICIOUS', 'Kills rather than wounds'),
	(5, 'LOOSE', 'Acts alone'),
	(6, 'TIGHT', 'Acts as a pack'),
	(7, 'INDEPENDENT', 'Answers to nothing'),
	(8, 'CONTROLLED', 'Answers to a controller'),
	(9, 'PHYSICAL', 'Harmed by ordinary means'),
	(10, 'ARTIFACT', 'Harmed only through an artifact'),
	(11, 'PREDICTABLE', 'Follows a pattern'),
	(12, 'UNPREDICTABLE', 'Follows no pattern'),
	(13, 'COMPREHENSIBLE', 'Can be understood'),
	(14, 'INCOMPREHENSIBLE', 'Defies understanding'),
	(15, 'MESMERISING', 'Draws the eye'),
	(16, 'TERRIFYING', 'Breaks the nerve'),
	(17, 'DRAG_AWAY', 'Drags its victims off'),
	(18, 'NO_DRAG', 'Leaves its victims where they fall'),
	(19, 'REGENERATE', 'Heals its wounds'),
	(20, 'NO_REGENERATE', 'Keeps its wounds'),
	(21, 'RESURRECT', 'Rises again'),
	(22, 'NO_RESURRECT', 'Stays dead');

-- low and high are vwCharacteristicAspects ids.
CREATE TABLE vwCharacteristicDimensions (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	low INTEGER NOT NULL REFERENCES vwCharacteristicAspects(id),
	high INTEGER NOT NULL REFERENCES vwCharacteristicAspects(id)
);
INSERT INTO vwCharacteristicDimensions VALUES
	(1, 'HOSTILITY', 1, 2),
	(2, 'BRUTALITY', 3, 4),
	(3, 'COORDINATION', 5, 6),
	(4, 'CONTROL', 7, 8),
	(5, 'VULNERABILITY', 9, 10),
	(6, 'PATTERN', 11, 12),
	(7, 'MYSTERY', 13, 14),
	(8, 'HORROR', 15, 16),
	(9, 'DRAGGING', 18, 17),
	(10, 'REGENERATION', 20, 19),
	(11, 'RESURRECTION', 22, 21);

CREATE TABLE vwBodySizes (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	"desc" TEXT NOT NULL,
	"rank" INTEGER NOT NULL
);
INSERT INTO vwBodySizes VALUES
	(1, 'TINY', 'Fits in a hand', 1),
	(2, 'SMALL', 'Child sized', 2),
	(3, 'MEDIUM', 'Human sized', 3),
	(4, 'LARGE', 'Fills a doorway', 4),
	(5, 'HUGE', 'Fills a room', 5);

CREATE TABLE vwMotilities (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	"desc" TEXT NOT NULL
);
INSERT INTO vwMotilities VALUES
	(1, 'GROUND', 'Walks or crawls'),
	(2, 'AERIAL', 'Flies or floats'),
	(3, 'JUMPING', 'Leaps from place to place'),
	(4, 'INSTANT', 'Appears where it wants to be'),
	(5, 'AQUATIC', 'Swims through liquid');

---------------------------------------------------------------------------------------------------
-- Artifact properties (InitialiseArtifactProperties)
---------------------------------------------------------------------------------------------------
CREATE TABLE vwBodyPartCategories (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	plural_name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	important_if_more_than INTEGER NOT NULL,
	important_if_less_than INTEGER NOT NULL
);
INSERT INTO vwBodyPartCategories VALUES
	(1, 'Body', 'Bodies', 'The trunk everything else hangs from', 1, 1),
	(2, 'Arm', 'Arms', 'A limb for holding and striking', 2, 2),
	(3, 'Leg', 'Legs', 'A limb for moving', 2, 2),
	(4, 'Hand', 'Hands', 'The end of an arm', 2, 2),
	(5, 'Foot', 'Feet', 'The end of a leg', 2, 2),
	(6, 'Head', 'Heads', 'Where the senses gather', 1, 1),
	(7, 'Eye', 'Eyes', 'An organ of sight', 2, 2),
	(8, 'Ear', 'Ears', 'An organ of hearing', 2, 2),
	(9, 'Wing', 'Wings', 'A limb for flying', 0, 0),
	(10, 'Skin', 'Skins', 'The outer covering', 1, 1),
	(11, 'Nose', 'Noses', 'An organ of smell', 1, 1),
	(12, 'Augment', 'Augments', 'A part that was built, not grown', 0, 0);

-- child and parent are body part ids; a part has at most one primary parent.
CREATE TABLE vwBodyPartConnections (
	child INTEGER NOT NULL REFERENCES vwBodyPartCategories(id),
	parent INTEGER NOT NULL REFERENCES vwBodyPartCategories(id),
	is_primary INTEGER NOT NULL
);
INSERT INTO vwBodyPartConnections VALUES
	(2, 1, 1), (3, 1, 1), (6, 1, 1), (4, 2, 1), (5, 3, 1),
	(7, 6, 1), (8, 6, 1), (11, 6, 1), (9, 1, 1), (10, 1, 1), (12, 1, 1);

CREATE TABLE vwBodyCompositionCategories (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	"desc" TEXT NOT NULL
);
INSERT INTO vwBodyCompositionCategories VALUES
	(1, 'Endoskeletal', 'Soft tissue over a skeleton'),
	(2, 'Exoskeletal', 'Soft tissue inside a shell'),
	(3, 'Hydrastatic', 'Held in shape by fluid pressure'),
	(4, 'Invisible', 'Not there to the eye'),
	(5, 'Ethereal', 'Not there to the touch');

CREATE TABLE vwTemplateDamageCriticals (
	critical_id INTEGER PRIMARY KEY,
	critical_name TEXT NOT NULL UNIQUE,
	critical_desc TEXT NOT NULL
);
INSERT INTO vwTemplateDamageCriticals VALUES
	(1, 'SLOW', 'The target moves more slowly'),
	(2, 'FLAMING', 'The target burns'),
	(3, 'CONFUSION', 'The target loses its bearings'),
	(4, 'STUN', 'The target cannot act'),
	(5, 'CHAIN', 'The damage jumps to a neighbour'),
	(6, 'PANIC', 'The target flees'),
	(7, 'PENETRATION', 'The hit goes through armour'),
	(8, 'DISSOLVE', 'The target is eaten away'),
	(9, 'KNOCKBACK', 'The target is thrown back');

CREATE TABLE damage_effects (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	"desc" TEXT NOT NULL
);
INSERT INTO damage_effects VALUES
	(1, 'BASE', 'Plain harm'),
	(2, 'COLD', 'Freezing harm'),
	(3, 'HEAT', 'Burning harm'),
	(4, 'CYBER', 'Harm to machines and implants'),
	(5, 'NEURAL', 'Harm to the nervous system'),
	(6, 'SHOCK', 'Electrical harm'),
	(7, 'CHEMICAL', 'Corrosive or toxic harm'),
	(8, 'SONIC', 'Harm by vibration'),
	(9, 'SPECTRAL', 'Harm from beyond');

-- The chance of each critical for an effect; critical_name is a vwTemplateDamageCriticals name.
CREATE TABLE damage_effect_criticals (
	effect_id INTEGER NOT NULL REFERENCES damage_effects(id),
	critical_name TEXT NOT NULL,
	weight INTEGER NOT NULL,
	PRIMARY KEY (effect_id, critical_name)
);
INSERT INTO damage_effect_criticals VALUES
	(1, 'PENETRATION', 5),
	(2, 'SLOW', 20),
	(3, 'FLAMING', 20),
	(4, 'CONFUSION', 20),
	(5, 'PANIC', 20),
	(6, 'STUN', 15), (6, 'CHAIN', 10),
	(7, 'DISSOLVE', 20),
	(8, 'KNOCKBACK', 20),
	(9, 'PANIC', 15), (9, 'CONFUSION', 10);

-- One row per effect and critical, an effect without criticals once with a NULL critical.
CREATE VIEW vwTemplateDamageEffects AS
	SELECT e.id AS effect_id, e.name AS effect_name, e."desc" AS effect_desc,
		c.critical_name AS critical_name, c.weight AS weight
	FROM damage_effects e
	LEFT JOIN damage_effect_criticals c ON c.effect_id = e.id
	ORDER BY e.id;

CREATE TABLE damage_methods (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	"desc" TEXT NOT NULL
);
INSERT INTO damage_methods VALUES
	(1, 'BALLISTIC', 'Fired projectiles'),
	(2, 'BLAST', 'Explosions'),
	(3, 'BEAM', 'Directed energy'),
	(4, 'MELEE', 'Close quarters');

CREATE TABLE damage_method_criticals (
	method_id INTEGER NOT NULL REFERENCES damage_methods(id),
	critical_name TEXT NOT NULL,
	weight INTEGER NOT NULL,
	PRIMARY KEY (method_id, critical_name)
);
INSERT INTO damage_method_criticals VALUES
	(1, 'PENETRATION', 10),
	(2, 'KNOCKBACK', 20),
	(3, 'FLAMING', 10),
	(4, 'STUN', 10);

CREATE VIEW vwTemplateDamageMethods AS
	SELECT m.id AS method_id, m.name AS method_name, m."desc" AS method_desc,
		c.critical_name AS critical_name, c.weight AS weight
	FROM damage_methods m
	LEFT JOIN damage_method_criticals c ON c.method_id = m.id
	ORDER BY m.id;

CREATE TABLE vwTemplateSlotTypes (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	"desc" TEXT NOT NULL
);
INSERT INTO vwTemplateSlotTypes VALUES
	(1, 'WEAPONS', 'Weapon mounts'),
	(2, 'DEFENSE', 'Shield and armour mounts'),
	(3, 'SENSORS', 'Sensor mounts'),
	(4, 'TECH', 'Tool and hacking mounts');

CREATE TABLE vwTemplateDetectionTypes (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	"desc" TEXT NOT NULL
);
INSERT INTO vwTemplateDetectionTypes VALUES
	(1, 'OPTICAL', 'Sight'),
	(2, 'THERMAL', 'Heat'),
	(3, 'SOUND', 'Noise'),
	(4, 'SCENT', 'Smell'),
	(5, 'RADIO', 'Radio emissions'),
	(6, 'SPECTRAL', 'Presences from beyond');

---------------------------------------------------------------------------------------------------
-- Components (InitialiseArtifactComponents). Artifacts are built from these. NULL means the
-- component has no such property; is_corpse, is_trinket and is_start_marker are set by any
-- non-NULL value. A component is furniture when furniture_height > 0.
---------------------------------------------------------------------------------------------------
CREATE TABLE vwTemplateComponentsCommonProperties (
	component_id INTEGER PRIMARY KEY,
	component_name TEXT NOT NULL,
	component_desc TEXT NOT NULL,
	storage_needed INTEGER,
	storage_provided INTEGER,
	mag_storage_provided INTEGER,
	active_range_min INTEGER,
	active_range_max INTEGER,
	passive_range_min INTEGER,
	passive_range_max INTEGER,
	active_power_use_min INTEGER,
	active_power_use_max INTEGER,
	passive_power_use_min INTEGER,
	passive_power_use_max INTEGER,
	power_generation_min INTEGER,
	power_generation_max INTEGER,
	power_generation_recharge INTEGER,
	furniture_height INTEGER,
	furniture_width INTEGER,
	furniture_length INTEGER,
	is_corpse INTEGER,
	is_trinket INTEGER,
	is_start_marker INTEGER,
	furniture_profile_short_name TEXT,
	package_id INTEGER NOT NULL DEFAULT 1
);

-- Suit parts: a frame and the mounts that give a suit its slots.
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc, storage_needed) VALUES
	(1, 'Suit frame', 'The shell of an environment suit with one weapon mount', 2),
	(2, 'Weapon mount', 'A hard point for a weapon', 0),
	(3, 'Defense mount', 'A hard point for a shield or armour', 0),
	(4, 'Sensor mount', 'A hard point for a sensor', 0),
	(5, 'Tech mount', 'A hard point for a tool', 0);

-- Weapon parts.
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc, storage_needed, mag_storage_provided, active_range_min, active_range_max, active_power_use_min, active_power_use_max) VALUES
	(6, 'Rifle action', 'A long-barrelled firing mechanism', 1, 20, 2, 10, NULL, NULL),
	(7, 'Pistol action', 'A short-barrelled firing mechanism', 1, 10, 1, 6, NULL, NULL),
	(8, 'Blade', 'A sharpened edge', 1, NULL, 1, 1, NULL, NULL),
	(9, 'Blaster core', 'A charge chamber for explosive bolts', 1, 8, 2, 8, 2, 3),
	(10, 'Beam emitter', 'A focusing lens for directed energy', 1, 12, 2, 12, NULL, NULL),
	(11, 'Scatter action', 'A wide-bore firing mechanism', 1, 8, 1, 5, NULL, NULL),
	(12, 'Hand blaster core', 'A small charge chamber for explosive bolts', 1, 6, 1, 5, 1, 2),
	(13, 'Beam pistol emitter', 'A small focusing lens for directed energy', 1, 8, 1, 6, NULL, NULL);

-- Weapon add-ons that give a weapon one more effect.
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc, storage_needed) VALUES
	(14, 'Minor cold charge', 'Chills whatever the weapon hits', 0),
	(15, 'Minor heat charge', 'Scorches whatever the weapon hits', 0),
	(16, 'Minor cyber charge', 'Scrambles circuits in whatever the weapon hits', 0),
	(17, 'Minor neural charge', 'Jolts the nerves of whatever the weapon hits', 0),
	(18, 'Minor shock charge', 'Electrifies whatever the weapon hits', 0),
	(19, 'Minor chemical charge', 'Coats whatever the weapon hits in acid', 0),
	(20, 'Minor sonic charge', 'Shakes whatever the weapon hits', 0),
	(21, 'Minor spectral charge', 'Reaches past the flesh of whatever the weapon hits', 0);

-- Shields, fields and their boosts.
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc, storage_needed, active_range_min, active_range_max, active_power_use_min, active_power_use_max, passive_power_use_min, passive_power_use_max) VALUES
	(22, 'Shield base', 'A projector for a protective shell', 1, NULL, NULL, NULL, NULL, 1, 1),
	(23, 'Field base', 'A generator for a protective field', 1, 2, 4, 1, 2, NULL, NULL);
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc) VALUES
	(24, 'Ballistic plating', 'Stops projectiles'),
	(25, 'Blast plating', 'Absorbs explosions'),
	(26, 'Beam plating', 'Scatters directed energy'),
	(27, 'Melee plating', 'Turns aside blades and claws'),
	(28, 'Base insulation', 'Softens any harm'),
	(29, 'Cold insulation', 'Keeps out the cold'),
	(30, 'Heat insulation', 'Keeps out the heat'),
	(31, 'Cyber insulation', 'Guards circuits and implants'),
	(32, 'Neural insulation', 'Guards the nervous system'),
	(33, 'Shock insulation', 'Grounds electrical harm'),
	(34, 'Chemical insulation', 'Seals out acids and toxins'),
	(35, 'Sonic insulation', 'Damps vibration'),
	(36, 'Spectral insulation', 'Wards off harm from beyond');

-- Sensors and cloaks.
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc, passive_range_min, passive_range_max, passive_power_use_min, passive_power_use_max) VALUES
	(37, 'Multiphasic sensor', 'A sensor head that reads several bands at once', 3, 6, 1, 1),
	(38, 'Optical sensor', 'Reads light', 2, 4, NULL, NULL),
	(39, 'Thermal sensor', 'Reads heat', 2, 4, NULL, NULL),
	(40, 'Sound sensor', 'Reads noise', 2, 4, NULL, NULL),
	(41, 'Scent sensor', 'Reads traces in the air', 2, 4, NULL, NULL),
	(42, 'Radio sensor', 'Reads radio emissions', 2, 4, NULL, NULL),
	(43, 'Spectral sensor', 'Reads presences from beyond', 2, 4, NULL, NULL),
	(44, 'Cloak base', 'A projector that bends attention away', NULL, NULL, 1, 1),
	(45, 'Optical dampener', 'Hides from sight', NULL, NULL, NULL, NULL),
	(46, 'Thermal dampener', 'Hides heat', NULL, NULL, NULL, NULL),
	(47, 'Sound dampener', 'Hides noise', NULL, NULL, NULL, NULL),
	(48, 'Scent dampener', 'Hides traces in the air', NULL, NULL, NULL, NULL),
	(49, 'Radio dampener', 'Hides radio emissions', NULL, NULL, NULL, NULL),
	(50, 'Spectral dampener', 'Hides from presences beyond', NULL, NULL, NULL, NULL);
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc, active_range_min, active_range_max, active_power_use_min, active_power_use_max) VALUES
	(51, 'Short range booster', 'Extends an active sensor sweep', 20, 24, 2, 3);

-- Power and tools.
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc, power_generation_min, power_generation_max, power_generation_recharge) VALUES
	(52, 'Small recharger', 'Tops up a suit''s power cells', 2, 3, 1);
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc, active_power_use_min, active_power_use_max) VALUES
	(53, 'Hack interface', 'A jack into a ship''s systems', 1, 1),
	(54, 'Firewall module', 'Raises barriers in a network', 1, 1),
	(55, 'Scrambler module', 'Disrupts whatever guards a network', 1, 1),
	(56, 'Relay module', 'Speeds travel through a network', 1, 1);

-- Stimulants, one per attribute.
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc, storage_needed) VALUES
	(57, 'Vigor stimulant', 'A dose that strengthens the body', 1),
	(58, 'Acuity stimulant', 'A dose that sharpens the senses', 1),
	(59, 'Wits stimulant', 'A dose that quickens the mind', 1),
	(60, 'Grit stimulant', 'A dose that steadies the nerve', 1);

-- Furniture: doors, consoles, controls and fittings.
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc, storage_provided, furniture_height, furniture_width, furniture_length, furniture_profile_short_name) VALUES
	(61, 'Door frame', 'A pressure door between two rooms', NULL, 2, 1, 1, 'DOOR'),
	(62, 'Bridge console', 'The bridge''s command terminal, holding the ship''s log', NULL, 1, 1, 1, 'HALF_SIDE'),
	(63, 'Power relay', 'Routes power to the rooms around it', NULL, 1, 1, 1, 'HALF_SIDE'),
	(64, 'Control node', 'A growth that bends the minds around it', NULL, 2, 1, 1, 'FULL'),
	(65, 'Rift generator', 'A tear through which things arrive', NULL, 2, 1, 1, 'FULL'),
	(66, 'Sentinel turret', 'An automatic gun on a swivel', NULL, 1, 1, 1, 'HALF_CENTRE'),
	(67, 'Console', 'A terminal into the ship''s network', NULL, 1, 1, 1, 'HALF_SIDE'),
	(68, 'Crate', 'A sealed storage crate', 4, 1, 1, 1, 'QUARTER_CENTRE'),
	(69, 'Locker', 'A tall storage locker', 4, 2, 1, 1, 'FULL'),
	(70, 'Bunk', 'A bed bolted to the wall', NULL, 1, 1, 1, 'HALF_SIDE'),
	(71, 'Table', 'A table with fixed seating', NULL, 1, 1, 1, 'HALF_CENTRE'),
	(72, 'Reactor core', 'The ship''s power plant', NULL, 2, 1, 1, 'FULL');

-- Markers and loose objects.
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc, storage_needed, is_corpse, is_trinket, is_start_marker) VALUES
	(73, 'Start marker', 'Marks where something waits', NULL, NULL, NULL, 1),
	(74, 'Remains', 'What is left of a crew member', NULL, 1, NULL, NULL),
	(75, 'Crew log', 'A crew member''s personal log', 1, NULL, NULL, NULL),
	(76, 'Keepsake', 'Something a crew member kept close', 1, NULL, 1, NULL);

-- Body tissue and what grows on it.
INSERT INTO vwTemplateComponentsCommonProperties (component_id, component_name, component_desc) VALUES
	(77, 'Tissue', 'Living matter'),
	(78, 'Claw', 'A hooked talon'),
	(79, 'Minor melee edge', 'Sharpens whatever it is fitted to'),
	(80, 'Armoured hide', 'Hide thick enough to stop a round'),
	(81, 'Resistant hide', 'Hide that shrugs off heat and acid'),
	(82, 'Camouflage pigment', 'Colours that blend into the background'),
	(83, 'Sensory nerve cluster', 'Nerves tuned to smell, sound and heat'),
	(84, 'Hide', 'A tough outer layer that takes the edge off harm'),
	(85, 'Sense organs', 'Eyes, ears and a nose');

CREATE TABLE vwTemplateConsumables (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL
);
INSERT INTO vwTemplateConsumables VALUES
	(1, 'Ammunition', 'Rounds for projectile weapons'),
	(2, 'Power cell', 'Charge for energy weapons and devices');

-- How much of a consumable a component uses; consumable_id is a vwTemplateConsumables id.
CREATE TABLE vwTemplateComponentsConsumableUse (
	consumable_id INTEGER NOT NULL REFERENCES vwTemplateConsumables(id),
	component_id INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id),
	active_use_amount_min INTEGER NOT NULL,
	active_use_amount_max INTEGER NOT NULL,
	passive_use_amount_min INTEGER NOT NULL,
	passive_use_amount_max INTEGER NOT NULL,
	group_amount_min INTEGER NOT NULL,
	group_amount_max INTEGER NOT NULL,
	PRIMARY KEY (component_id, consumable_id)
);
INSERT INTO vwTemplateComponentsConsumableUse VALUES
	(1, 6, 1, 1, 0, 0, 10, 20),
	(1, 7, 1, 1, 0, 0, 5, 10),
	(2, 9, 1, 1, 0, 0, 4, 8),
	(2, 10, 1, 1, 0, 0, 6, 12);

-- action_name is an action registered above.
CREATE TABLE vwTemplateComponentsActionBonuses (
	component_id INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id),
	action_name TEXT NOT NULL,
	action_min_bonus INTEGER NOT NULL,
	action_max_bonus INTEGER NOT NULL,
	PRIMARY KEY (component_id, action_name)
);
INSERT INTO vwTemplateComponentsActionBonuses VALUES
	(6, 'ATTACK', 1, 2),
	(7, 'ATTACK', 1, 1), (8, 'ATTACK', 1, 1), (9, 'ATTACK', 1, 2), (10, 'ATTACK', 1, 2), (11, 'ATTACK', 1, 2),
	(12, 'ATTACK', 1, 1), (13, 'ATTACK', 1, 1), (78, 'ATTACK', 1, 2),
	(22, 'PROTECT', 1, 2),
	(37, 'DETECT', 1, 2),
	(37, 'PING', 1, 1),
	(53, 'HACK', 1, 2),
	(53, 'DOWNLOAD', 1, 1);

-- vawg is an attribute name.
CREATE TABLE vwTemplateComponentsStimulantBonuses (
	component INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id),
	vawg TEXT NOT NULL,
	boost INTEGER NOT NULL,
	PRIMARY KEY (component, vawg)
);
INSERT INTO vwTemplateComponentsStimulantBonuses VALUES
	(57, 'VIGOR', 1), (58, 'ACUITY', 1), (59, 'WITS', 1), (60, 'GRIT', 1);

CREATE TABLE vwTemplateComponentsOffensiveDamageEffects (
	component_id INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id),
	damage_effect_name TEXT NOT NULL,
	offense_bonus_min INTEGER NOT NULL,
	offense_bonus_max INTEGER NOT NULL,
	PRIMARY KEY (component_id, damage_effect_name)
);
INSERT INTO vwTemplateComponentsOffensiveDamageEffects VALUES
	(6, 'BASE', 1, 2), (7, 'BASE', 1, 1), (8, 'BASE', 1, 2), (9, 'BASE', 1, 2), (10, 'BASE', 1, 2),
	(11, 'BASE', 1, 2), (12, 'BASE', 1, 1), (13, 'BASE', 1, 1),
	(14, 'COLD', 1, 2), (15, 'HEAT', 1, 2), (16, 'CYBER', 1, 2), (17, 'NEURAL', 1, 2),
	(18, 'SHOCK', 1, 2), (19, 'CHEMICAL', 1, 2), (20, 'SONIC', 1, 2), (21, 'SPECTRAL', 1, 2),
	(66, 'BASE', 1, 1), (78, 'BASE', 1, 2);

CREATE TABLE vwTemplateComponentsDefensiveDamageEffects (
	component_id INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id),
	damage_effect_name TEXT NOT NULL,
	defense_bonus_min INTEGER NOT NULL,
	defense_bonus_max INTEGER NOT NULL,
	PRIMARY KEY (component_id, damage_effect_name)
);
INSERT INTO vwTemplateComponentsDefensiveDamageEffects VALUES
	(23, 'BASE', 1, 2),
	(28, 'BASE', 2, 3), (29, 'COLD', 2, 3), (30, 'HEAT', 2, 3), (31, 'CYBER', 2, 3), (32, 'NEURAL', 2, 3),
	(33, 'SHOCK', 2, 3), (34, 'CHEMICAL', 2, 3), (35, 'SONIC', 2, 3), (36, 'SPECTRAL', 2, 3),
	(81, 'HEAT', 2, 3), (81, 'CHEMICAL', 2, 3),
	(84, 'BASE', 1, 1);

CREATE TABLE vwTemplateComponentsOffensiveDamageMethods (
	component_id INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id),
	method_name TEXT NOT NULL,
	offense_bonus_min INTEGER NOT NULL,
	offense_bonus_max INTEGER NOT NULL,
	rate_of_fire_min INTEGER NOT NULL,
	rate_of_fire_max INTEGER NOT NULL,
	scatter_min INTEGER NOT NULL,
	scatter_max INTEGER NOT NULL,
	PRIMARY KEY (component_id, method_name)
);
INSERT INTO vwTemplateComponentsOffensiveDamageMethods VALUES
	(6, 'BALLISTIC', 3, 5, 1, 2, 1, 2),
	(7, 'BALLISTIC', 1, 3, 1, 1, 1, 2),
	(8, 'MELEE', 2, 4, 1, 1, 1, 1),
	(9, 'BLAST', 3, 5, 1, 1, 2, 3),
	(10, 'BEAM', 3, 5, 1, 1, 1, 1),
	(11, 'BALLISTIC', 2, 4, 1, 1, 3, 5),
	(12, 'BLAST', 1, 3, 1, 1, 1, 2),
	(13, 'BEAM', 1, 3, 1, 1, 1, 1),
	(66, 'BALLISTIC', 1, 3, 1, 2, 1, 2),
	(78, 'MELEE', 2, 4, 1, 2, 1, 1),
	(79, 'MELEE', 1, 2, 1, 1, 1, 1);

CREATE TABLE vwTemplateComponentsDefensiveDamageMethods (
	component_id INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id),
	method_name TEXT NOT NULL,
	defense_bonus_min INTEGER NOT NULL,
	defense_bonus_max INTEGER NOT NULL,
	PRIMARY KEY (component_id, method_name)
);
INSERT INTO vwTemplateComponentsDefensiveDamageMethods VALUES
	(1, 'BALLISTIC', 1, 1), (1, 'MELEE', 1, 1),
	(22, 'BALLISTIC', 1, 2), (22, 'BLAST', 1, 2), (22, 'BEAM', 1, 2), (22, 'MELEE', 1, 2),
	(24, 'BALLISTIC', 2, 3), (25, 'BLAST', 2, 3), (26, 'BEAM', 2, 3), (27, 'MELEE', 2, 3),
	(80, 'BALLISTIC', 2, 3), (80, 'MELEE', 2, 3);

-- detection_name and stealth_name are detection type names.
CREATE TABLE vwTemplateComponentsDetectionBonuses (
	component_id INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id),
	detection_name TEXT NOT NULL,
	detection_bonus_min INTEGER NOT NULL,
	detection_bonus_max INTEGER NOT NULL,
	PRIMARY KEY (component_id, detection_name)
);
INSERT INTO vwTemplateComponentsDetectionBonuses VALUES
	(37, 'OPTICAL', 1, 2), (37, 'THERMAL', 1, 2), (37, 'SOUND', 1, 2),
	(38, 'OPTICAL', 5, 5), (39, 'THERMAL', 5, 5), (40, 'SOUND', 5, 5),
	(41, 'SCENT', 5, 5), (42, 'RADIO', 5, 5), (43, 'SPECTRAL', 5, 5),
	(83, 'SCENT', 1, 2), (83, 'SOUND', 1, 2), (83, 'THERMAL', 1, 2),
	(85, 'OPTICAL', 3, 4), (85, 'SOUND', 2, 3), (85, 'SCENT', 1, 2);

CREATE TABLE vwTemplateComponentsStealthBonuses (
	component_id INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id),
	stealth_name TEXT NOT NULL,
	stealth_bonus_min INTEGER NOT NULL,
	stealth_bonus_max INTEGER NOT NULL,
	PRIMARY KEY (component_id, stealth_name)
);
INSERT INTO vwTemplateComponentsStealthBonuses VALUES
	(1, 'OPTICAL', 3, 4), (1, 'THERMAL', 2, 3), (1, 'SOUND', 2, 3), (1, 'RADIO', 2, 3),
	(44, 'OPTICAL', -1, -1), (44, 'THERMAL', -1, -1), (44, 'SOUND', -1, -1),
	(45, 'OPTICAL', -3, -2), (46, 'THERMAL', -3, -2), (47, 'SOUND', -3, -2),
	(48, 'SCENT', -3, -2), (49, 'RADIO', -3, -2), (50, 'SPECTRAL', -3, -2),
	(77, 'OPTICAL', 1, 1), (77, 'THERMAL', 1, 1), (77, 'SOUND', 1, 1), (77, 'SCENT', 1, 1),
	(82, 'OPTICAL', -2, -1), (82, 'THERMAL', -2, -1);

-- One row per component and slot type: the slots it needs and the slots it gives.
CREATE TABLE vwTemplateComponentsSlotsRequired (
	component_id INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id),
	slot_name TEXT NOT NULL,
	min_slots_required INTEGER NOT NULL,
	max_slots_required INTEGER NOT NULL,
	min_slots_provided INTEGER NOT NULL,
	max_slots_provided INTEGER NOT NULL,
	PRIMARY KEY (component_id, slot_name)
);
INSERT INTO vwTemplateComponentsSlotsRequired VALUES
	(1, 'WEAPONS', 0, 0, 1, 1),
	(2, 'WEAPONS', 0, 0, 1, 1),
	(3, 'DEFENSE', 0, 0, 1, 1),
	(4, 'SENSORS', 0, 0, 1, 1),
	(5, 'TECH', 0, 0, 1, 1),
	(6, 'WEAPONS', 1, 1, 0, 0),
	(9, 'WEAPONS', 1, 1, 0, 0),
	(10, 'WEAPONS', 1, 1, 0, 0),
	(11, 'WEAPONS', 1, 1, 0, 0),
	(14, 'WEAPONS', 1, 1, 0, 0), (15, 'WEAPONS', 1, 1, 0, 0), (16, 'WEAPONS', 1, 1, 0, 0), (17, 'WEAPONS', 1, 1, 0, 0),
	(18, 'WEAPONS', 1, 1, 0, 0), (19, 'WEAPONS', 1, 1, 0, 0), (20, 'WEAPONS', 1, 1, 0, 0), (21, 'WEAPONS', 1, 1, 0, 0),
	(22, 'DEFENSE', 1, 1, 0, 0), (23, 'DEFENSE', 1, 1, 0, 0),
	(24, 'DEFENSE', 1, 1, 0, 0), (25, 'DEFENSE', 1, 1, 0, 0), (26, 'DEFENSE', 1, 1, 0, 0), (27, 'DEFENSE', 1, 1, 0, 0),
	(28, 'DEFENSE', 1, 1, 0, 0), (29, 'DEFENSE', 1, 1, 0, 0), (30, 'DEFENSE', 1, 1, 0, 0), (31, 'DEFENSE', 1, 1, 0, 0),
	(32, 'DEFENSE', 1, 1, 0, 0), (33, 'DEFENSE', 1, 1, 0, 0), (34, 'DEFENSE', 1, 1, 0, 0), (35, 'DEFENSE', 1, 1, 0, 0),
	(36, 'DEFENSE', 1, 1, 0, 0),
	(37, 'SENSORS', 1, 1, 0, 0), (38, 'SENSORS', 1, 1, 0, 0), (39, 'SENSORS', 1, 1, 0, 0), (40, 'SENSORS', 1, 1, 0, 0),
	(41, 'SENSORS', 1, 1, 0, 0), (42, 'SENSORS', 1, 1, 0, 0), (43, 'SENSORS', 1, 1, 0, 0), (44, 'SENSORS', 1, 1, 0, 0),
	(45, 'SENSORS', 1, 1, 0, 0), (46, 'SENSORS', 1, 1, 0, 0), (47, 'SENSORS', 1, 1, 0, 0), (48, 'SENSORS', 1, 1, 0, 0),
	(49, 'SENSORS', 1, 1, 0, 0), (50, 'SENSORS', 1, 1, 0, 0),
	(52, 'TECH', 1, 1, 0, 0),
	(53, 'TECH', 1, 1, 0, 0), (54, 'TECH', 1, 1, 0, 0), (55, 'TECH', 1, 1, 0, 0), (56, 'TECH', 1, 1, 0, 0),
	(79, 'WEAPONS', 1, 1, 0, 0);

-- What it takes to use a piece of furniture: action_short_name is an action, challenge its
-- difficulty. DOWNLOAD marks furniture that can hold clues.
CREATE TABLE vwTemplateComponentsManipulations (
	component_id INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id),
	action_short_name TEXT NOT NULL,
	challenge INTEGER NOT NULL,
	PRIMARY KEY (component_id, action_short_name)
);
INSERT INTO vwTemplateComponentsManipulations VALUES
	(61, 'HACK', 1),
	(62, 'DOWNLOAD', 3), (62, 'HACK', 3),
	(63, 'HACK', 2),
	(66, 'HACK', 2),
	(67, 'DOWNLOAD', 2), (67, 'HACK', 2),
	(68, 'INVESTIGATE', 1), (69, 'INVESTIGATE', 1),
	(74, 'INVESTIGATE', 1), (75, 'DOWNLOAD', 1);

-- The states a component can be hacked into; "default" marks the state it starts in.
CREATE TABLE vwTemplateComponentsHackStates (
	component INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id),
	short_name TEXT NOT NULL,
	"default" INTEGER NOT NULL
);
INSERT INTO vwTemplateComponentsHackStates VALUES
	(61, 'CLOSED', 1), (61, 'OPEN', 0), (61, 'SECURED_CLOSED_NONDIRECT', 0),
	(62, 'NOT_HACKABLE', 1),
	(63, 'BOOST_POWER', 1),
	(66, 'NOT_FRIENDLY', 1), (66, 'FRIENDLY', 0);

CREATE TABLE vwTemplateComponentsHackingBonuses (
	component INTEGER PRIMARY KEY REFERENCES vwTemplateComponentsCommonProperties(component_id),
	scramble_effect INTEGER NOT NULL,
	travel_speed INTEGER NOT NULL,
	firewall_strength INTEGER NOT NULL
);
INSERT INTO vwTemplateComponentsHackingBonuses VALUES
	(53, 1, 1, 1), (54, 0, 0, 2), (55, 2, 0, 0), (56, 0, 2, 0);

-- Furniture with controller power controls the artifacts around it (a totem).
CREATE TABLE vwTemplateComponentsController (
	component INTEGER PRIMARY KEY REFERENCES vwTemplateComponentsCommonProperties(component_id),
	power INTEGER NOT NULL
);
INSERT INTO vwTemplateComponentsController VALUES (64, 5);

-- Furniture with spawn power brings agents into a location (a portal).
CREATE TABLE vwTemplateComponentsSpawner (
	component INTEGER PRIMARY KEY REFERENCES vwTemplateComponentsCommonProperties(component_id),
	power INTEGER NOT NULL
);
INSERT INTO vwTemplateComponentsSpawner VALUES (65, 5);

---------------------------------------------------------------------------------------------------
-- Artifacts (InitialiseArtifacts): each artifact is a list of components
---------------------------------------------------------------------------------------------------
CREATE TABLE artifacts (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	plural_name TEXT NOT NULL,
	"desc" TEXT NOT NULL
);
INSERT INTO artifacts VALUES
	-- suits
	(1, 'Standard suit', 'Standard suits', 'An environment suit with a mount of every kind'),
	(2, 'Basic suit', 'Basic suits', 'A bare environment suit with one weapon mount'),
	(3, 'Combat suit', 'Combat suits', 'A suit built around its weapons'),
	(4, 'Shield suit', 'Shield suits', 'A suit built around its defences'),
	(5, 'Scout suit', 'Scout suits', 'A suit built around its sensors'),
	(6, 'Hacker suit', 'Hacker suits', 'A suit built around its tools'),
	-- weapons
	(10, 'Rifle', 'Rifles', 'A standard-issue projectile rifle'),
	(11, 'Long rifle', 'Long rifles', 'A heavy projectile rifle'),
	(12, 'Pistol', 'Pistols', 'A standard-issue sidearm'),
	(13, 'Combat knife', 'Combat knives', 'A knife for close quarters'),
	(14, 'Boarding axe', 'Boarding axes', 'An axe for cutting through hatches and worse'),
	(15, 'Blaster', 'Blasters', 'A gun that fires explosive bolts'),
	(16, 'Heavy blaster', 'Heavy blasters', 'A two-handed blaster'),
	(17, 'Beam gun', 'Beam guns', 'A gun that fires a beam of energy'),
	(18, 'Heavy beam gun', 'Heavy beam guns', 'A two-handed beam gun'),
	(19, 'Small scatter gun', 'Small scatter guns', 'A short gun that sprays shot'),
	(20, 'Long scatter gun', 'Long scatter guns', 'A long gun that sprays shot'),
	(21, 'Hand blaster', 'Hand blasters', 'A sidearm that fires explosive bolts'),
	(22, 'Beam pistol', 'Beam pistols', 'A sidearm that fires a beam of energy'),
	-- passive equipment
	(23, 'Base shield', 'Base shields', 'A simple shield projector'),
	(24, 'Base field', 'Base fields', 'A simple field generator'),
	(25, 'Base active sensor', 'Base active sensors', 'A sensor that sweeps around it'),
	(26, 'Base passive sensor', 'Base passive sensors', 'A sensor that listens'),
	(27, 'Base cloak', 'Base cloaks', 'A simple cloaking projector'),
	(28, 'Small power recharger', 'Small power rechargers', 'Tops up a suit''s power'),
	(29, 'Base hack tool', 'Base hack tools', 'A simple hacking rig'),
	-- stims
	(30, 'Vigor stim', 'Vigor stims', 'A stim for strength'),
	(31, 'Acuity stim', 'Acuity stims', 'A stim for the senses'),
	(32, 'Wits stim', 'Wits stims', 'A stim for the mind'),
	(33, 'Grit stim', 'Grit stims', 'A stim for the nerve'),
	-- furniture
	(40, 'Door', 'Doors', 'A pressure door'),
	(41, 'Bridge console', 'Bridge consoles', 'The command terminal on the bridge'),
	(42, 'Power control', 'Power controls', 'Routes power around the ship'),
	(43, 'Totem', 'Totems', 'A growth that bends the minds around it'),
	(44, 'Portal', 'Portals', 'A tear through which things arrive'),
	(45, 'Sentinel', 'Sentinels', 'An automatic defence turret'),
	(46, 'Console', 'Consoles', 'A terminal into the ship''s network'),
	(47, 'Crate', 'Crates', 'A sealed storage crate'),
	(48, 'Locker', 'Lockers', 'A tall storage locker'),
	(49, 'Bunk', 'Bunks', 'A bed bolted to the wall'),
	(50, 'Table', 'Tables', 'A table with fixed seating'),
	(51, 'Reactor', 'Reactors', 'The ship''s power plant'),
	-- markers and loose objects
	(52, 'Start marker', 'Start markers', 'Marks where something waits'),
	(53, 'Corpse', 'Corpses', 'The body of a crew member'),
	(54, 'Crew log', 'Crew logs', 'A crew member''s personal log'),
	(55, 'Keepsake', 'Keepsakes', 'Something a crew member kept close'),
	-- body parts
	(60, 'Torso', 'Torsos', 'A body'),
	(61, 'Arm', 'Arms', 'An arm'),
	(62, 'Leg', 'Legs', 'A leg'),
	(63, 'Hand', 'Hands', 'A hand'),
	(64, 'Foot', 'Feet', 'A foot'),
	(65, 'Head', 'Heads', 'A head'),
	(66, 'Claw', 'Claws', 'A clawed hand'),
	(67, 'Skin', 'Skins', 'A skin'),
	(68, 'Armoured skin', 'Armoured skins', 'A skin like plate'),
	(69, 'Resistant skin', 'Resistant skins', 'A skin that resists harm'),
	(70, 'Camoflaged skin', 'Camoflaged skins', 'A skin that is hard to see'),
	(71, 'Sensory organ', 'Sensory organs', 'An organ grown to sense prey');

-- One row per component of an artifact; a component listed twice is fitted twice.
CREATE TABLE artifact_components (
	artifact_id INTEGER NOT NULL REFERENCES artifacts(id),
	component_id INTEGER NOT NULL REFERENCES vwTemplateComponentsCommonProperties(component_id)
);
INSERT INTO artifact_components VALUES
	(1, 1), (1, 2), (1, 3), (1, 4), (1, 5),
	(2, 1),
	(3, 1), (3, 2), (3, 2), (3, 3),
	(4, 1), (4, 3), (4, 3), (4, 4),
	(5, 1), (5, 4), (5, 4), (5, 5),
	(6, 1), (6, 5), (6, 5), (6, 3),
	(10, 6), (11, 6), (11, 6), (12, 7), (13, 8), (14, 8), (14, 8),
	(15, 9), (16, 9), (16, 9), (17, 10), (18, 10), (18, 10),
	(19, 11), (20, 11), (20, 11), (21, 12), (22, 13),
	(23, 22), (24, 23), (25, 37), (25, 51), (26, 37), (27, 44), (28, 52), (29, 53),
	(30, 57), (31, 58), (32, 59), (33, 60),
	(40, 61), (41, 62), (42, 63), (43, 64), (44, 65), (45, 66), (46, 67), (47, 68),
	(48, 69), (49, 70), (50, 71), (51, 72),
	(52, 73), (53, 74), (54, 75), (55, 76),
	(60, 77), (61, 77), (62, 77), (63, 77), (64, 77), (65, 77), (66, 78),
	(67, 77), (68, 80), (69, 81), (70, 82), (71, 83),
	(67, 84), (70, 84), (65, 85);

CREATE VIEW vwTemplateArtifactsAndComponents AS
	SELECT ac.component_id AS component_id, a.id AS artifact_id, a.name AS artifact_name,
		a.plural_name AS artifact_plural_name, a."desc" AS artifact_desc, c.package_id AS component_package_id
	FROM artifact_components ac
	JOIN artifacts a ON a.id = ac.artifact_id
	JOIN vwTemplateComponentsCommonProperties c ON c.component_id = ac.component_id
	ORDER BY ac.rowid;

-- The body part an artifact is (a vwBodyPartCategories id) and each composition it comes in (a
-- vwBodyCompositionCategories id). The body parts come in every composition; every agent has the
-- plain skin, the other skins and the sensory organ are what an enemy's variants grow.
CREATE TABLE vwTemplateArtifactsBodyParts (
	id INTEGER NOT NULL REFERENCES artifacts(id),
	body_part INTEGER NOT NULL REFERENCES vwBodyPartCategories(id),
	composition INTEGER NOT NULL REFERENCES vwBodyCompositionCategories(id)
);
INSERT INTO vwTemplateArtifactsBodyParts
	SELECT p.artifact, p.body_part, c.id
	FROM (SELECT 60 AS artifact, 1 AS body_part UNION ALL SELECT 61, 2 UNION ALL SELECT 62, 3
		UNION ALL SELECT 63, 4 UNION ALL SELECT 64, 5 UNION ALL SELECT 65, 6 UNION ALL SELECT 66, 4
		UNION ALL SELECT 67, 10 UNION ALL SELECT 68, 10 UNION ALL SELECT 69, 10 UNION ALL SELECT 70, 10
		UNION ALL SELECT 71, 12) p
	CROSS JOIN vwBodyCompositionCategories c
	ORDER BY p.artifact, c.id;

-- How an artifact can be equipped.
CREATE TABLE vwTemplateArtifactEquipTypes (
	artifact INTEGER NOT NULL REFERENCES artifacts(id),
	equip_short_name TEXT NOT NULL
);
INSERT INTO vwTemplateArtifactEquipTypes VALUES
	(1, 'SUIT'), (2, 'SUIT'), (3, 'SUIT'), (4, 'SUIT'), (5, 'SUIT'), (6, 'SUIT'),
	(10, 'PRIMARY'), (11, 'PRIMARY'), (15, 'PRIMARY'), (16, 'PRIMARY'), (17, 'PRIMARY'), (18, 'PRIMARY'),
	(19, 'PRIMARY'), (20, 'PRIMARY'), (14, 'PRIMARY'),
	(12, 'SIDE_ARM'), (13, 'SIDE_ARM'), (14, 'SIDE_ARM'), (21, 'SIDE_ARM'), (22, 'SIDE_ARM'),
	(23, 'PASSIVE'), (24, 'PASSIVE'), (25, 'PASSIVE'), (26, 'PASSIVE'), (27, 'PASSIVE'), (28, 'PASSIVE'),
	(29, 'PASSIVE'),
	(24, 'PRIMARY'), (25, 'PRIMARY'), (29, 'PRIMARY'),
	(66, 'PRIMARY'),
	(30, 'STIM'), (31, 'STIM'), (32, 'STIM'), (33, 'STIM');

-- The zones a partition layout is drawn in; symbol is the character used in vwPlacesLayouts
-- patterns.
CREATE TABLE vwPlacesLayoutZones (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	"desc" TEXT NOT NULL,
	symbol TEXT NOT NULL UNIQUE
);
INSERT INTO vwPlacesLayoutZones VALUES
	(1, 'VACANT', 'Kept clear for walking', '.'),
	(2, 'WALL', 'Against a wall', '#'),
	(3, 'GENERAL', 'Open floor for furniture', 'g'),
	(4, 'SPECIAL', 'The place for a room''s main fitting', 's'),
	(5, 'NONE', 'Not used', 'x');

-- The zones an artifact can be placed in.
CREATE TABLE vwTemplateArtifactsZones (
	artifact_id INTEGER NOT NULL REFERENCES artifacts(id),
	zone_short_name TEXT NOT NULL
);
INSERT INTO vwTemplateArtifactsZones VALUES
	(41, 'WALL'), (41, 'SPECIAL'),
	(42, 'VACANT'), (42, 'WALL'), (42, 'GENERAL'), (42, 'SPECIAL'),
	(43, 'SPECIAL'), (43, 'GENERAL'),
	(44, 'SPECIAL'), (44, 'GENERAL'),
	(45, 'GENERAL'), (45, 'WALL'),
	(46, 'WALL'),
	(47, 'GENERAL'), (47, 'SPECIAL'),
	(48, 'WALL'),
	(49, 'WALL'),
	(50, 'GENERAL'),
	(51, 'SPECIAL'),
	(52, 'VACANT'), (52, 'GENERAL'),
	(53, 'VACANT'), (53, 'GENERAL'),
	(54, 'GENERAL'), (55, 'GENERAL');

CREATE TABLE vwTemplateArtifactEquipmentLabels (
	artifact INTEGER NOT NULL REFERENCES artifacts(id),
	label TEXT NOT NULL
);
INSERT INTO vwTemplateArtifactEquipmentLabels VALUES
	(1, 'WPN_SUIT'), (2, 'WPN_SUIT'), (3, 'WPN_SUIT'), (4, 'SHIELD_SUIT'), (5, 'SENS_SUIT'), (6, 'TECH_SUIT'),
	(10, 'SMALL_RIFLE'), (11, 'LG_RIFLE'), (12, 'PISTOL'), (13, 'KNIFE'), (14, 'AXE'),
	(15, 'SMALL_BLASTER'), (16, 'LG_BLASTER'), (17, 'SMALL_BEAM'), (18, 'LG_BEAM'),
	(19, 'SCATTER'), (20, 'SCATTER'), (21, 'SMALL_BLASTER'), (22, 'SMALL_BEAM'),
	(23, 'PASSIVE_SHIELD'), (24, 'ACTIVE_SHIELD'), (25, 'ACTIVE_SENSOR'), (26, 'PASSIVE_SENSOR'),
	(30, 'STIM'), (31, 'STIM'), (32, 'STIM'), (33, 'STIM');

---------------------------------------------------------------------------------------------------
-- Backstory (InitialiseBackstory): phases of a crew member's life and the options in each
---------------------------------------------------------------------------------------------------
-- A phase covers the ages [min_age, max_age); years is how far it moves the age on.
CREATE TABLE vwPhases (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	cost INTEGER NOT NULL,
	min_age INTEGER NOT NULL,
	max_age INTEGER NOT NULL,
	years INTEGER NOT NULL
);
INSERT INTO vwPhases VALUES
	(1, 'Birth', 'Where and how they came into the world', 0, 0, 5, 5),
	(2, 'Childhood', 'How they grew up', 0, 5, 15, 10),
	(3, 'Young adulthood', 'Who taught them their trade', 0, 15, 20, 5),
	(4, 'Early career', 'Where they first worked', 0, 20, 30, 10),
	(5, 'Career', 'What they made of their working life', 0, 30, 45, 15);

CREATE TABLE vwTrainers (
	trainer_id INTEGER PRIMARY KEY,
	trainer_name TEXT NOT NULL,
	trainer_desc TEXT NOT NULL,
	cost INTEGER NOT NULL,
	package_id INTEGER NOT NULL
);
INSERT INTO vwTrainers VALUES
	(1, 'Drill instructor', 'Trained in arms and in holding the line', 8, 1),
	(2, 'Systems mentor', 'Taught to read and bend ship systems', 8, 1),
	(3, 'Detective', 'Learned to look closely and think it through', 7, 1),
	(4, 'Scout leader', 'Learned to move quietly and keep a team together', 7, 1),
	(5, 'Field medic', 'Learned to keep others standing', 7, 1),
	(6, 'Sensor technician', 'Learned to read what the instruments say', 8, 1);

-- The phases a trainer can be taken in; phase_id is a vwPhases id.
CREATE TABLE vwPhaseTrainers (
	trainer_id INTEGER NOT NULL REFERENCES vwTrainers(trainer_id),
	phase_id INTEGER NOT NULL REFERENCES vwPhases(id)
);
INSERT INTO vwPhaseTrainers VALUES
	(3, 2), (4, 2),
	(1, 3), (2, 3), (3, 3), (4, 3), (5, 3), (6, 3),
	(1, 4), (2, 4), (3, 4), (4, 4), (5, 4), (6, 4),
	(1, 5), (2, 5), (3, 5), (4, 5), (5, 5), (6, 5);

-- Skills, one row per skill and attribute: how much each attribute counts towards the skill.
CREATE TABLE skills (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL UNIQUE,
	"desc" TEXT NOT NULL,
	boost_desc TEXT NOT NULL,
	lower_desc TEXT NOT NULL
);
INSERT INTO skills VALUES
	(1, 'COMBAT', 'Fighting and shooting', 'Fights better', 'Fights worse'),
	(2, 'PROTECTION', 'Shielding self and others', 'Protects better', 'Protects worse'),
	(3, 'HACKING', 'Breaking into systems', 'Hacks faster', 'Hacks slower'),
	(4, 'DETECTION', 'Noticing threats', 'Notices more', 'Notices less'),
	(5, 'INVESTIGATION', 'Searching and examining', 'Finds more', 'Finds less'),
	(6, 'STEALTH', 'Staying unnoticed', 'Moves more quietly', 'Moves more loudly'),
	(7, 'COHESION', 'Keeping a team together', 'Steadies the team', 'Unsettles the team'),
	(8, 'INTUITION', 'Sensing what cannot be seen', 'Senses more', 'Senses less');

CREATE TABLE skill_attributes (
	skill_id INTEGER NOT NULL REFERENCES skills(id),
	attribute_name TEXT NOT NULL,
	attribute_bonus INTEGER NOT NULL,
	PRIMARY KEY (skill_id, attribute_name)
);
INSERT INTO skill_attributes VALUES
	(1, 'VIGOR', 2), (1, 'ACUITY', 1), (1, 'WITS', 0), (1, 'GRIT', 1),
	(2, 'VIGOR', 1), (2, 'ACUITY', 0), (2, 'WITS', 1), (2, 'GRIT', 2),
	(3, 'VIGOR', 0), (3, 'ACUITY', 1), (3, 'WITS', 2), (3, 'GRIT', 1),
	(4, 'VIGOR', 0), (4, 'ACUITY', 2), (4, 'WITS', 1), (4, 'GRIT', 1),
	(5, 'VIGOR', 0), (5, 'ACUITY', 1), (5, 'WITS', 2), (5, 'GRIT', 1),
	(6, 'VIGOR', 1), (6, 'ACUITY', 2), (6, 'WITS', 1), (6, 'GRIT', 0),
	(7, 'VIGOR', 0), (7, 'ACUITY', 1), (7, 'WITS', 1), (7, 'GRIT', 2),
	(8, 'VIGOR', 0), (8, 'ACUITY', 2), (8, 'WITS', 2), (8, 'GRIT', 0);

CREATE VIEW vwSkillsAndAttributes AS
	SELECT s.id AS skill_id, s.name AS skill_name, s."desc" AS skill_desc, s.boost_desc AS boost_desc,
		s.lower_desc AS lower_desc, a.attribute_name AS attribute_name, a.attribute_bonus AS attribute_bonus
	FROM skills s
	JOIN skill_attributes a ON a.skill_id = s.id
	ORDER BY s.id;

CREATE TABLE vwTrainersSkills (
	trainer_id INTEGER NOT NULL REFERENCES vwTrainers(trainer_id),
	skill_id INTEGER NOT NULL REFERENCES skills(id),
	bonus INTEGER NOT NULL
);
INSERT INTO vwTrainersSkills VALUES
	(1, 1, 2), (1, 2, 1),
	(2, 3, 2), (2, 4, 1),
	(3, 5, 2), (3, 8, 1),
	(4, 6, 2), (4, 7, 1),
	(5, 7, 2), (5, 2, 1),
	(6, 4, 2), (6, 8, 1);

-- The actions a skill improves.
CREATE TABLE vwSkillsActions (
	skill_id INTEGER NOT NULL REFERENCES skills(id),
	action_name TEXT NOT NULL
);
INSERT INTO vwSkillsActions VALUES
	(1, 'ATTACK'), (2, 'PROTECT'), (3, 'HACK'), (4, 'DETECT'), (4, 'PING'),
	(5, 'INVESTIGATE'), (5, 'DOWNLOAD'), (6, 'MOVE'), (7, 'PROTECT'), (8, 'DODGE');

-- One row per flaw and phase it can be taken in.
CREATE TABLE vwTemplateBackstoryFlaws (
	id INTEGER NOT NULL,
	phase INTEGER NOT NULL REFERENCES vwPhases(id),
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	cost INTEGER NOT NULL,
	short_name TEXT NOT NULL
);
INSERT INTO vwTemplateBackstoryFlaws
	SELECT f.id, p.id, f.name, f."desc", -2, f.short_name
	FROM (SELECT 1 AS id, 'Attention seeker' AS name, 'Needs to be noticed' AS "desc", 'ATTENTION_SEEKER' AS short_name
		UNION ALL SELECT 2, 'Bad vibes', 'Puts others on edge', 'BAD_VIBES'
		UNION ALL SELECT 3, 'Memory lapse', 'Forgets what matters', 'MEMORY_LAPSE'
		UNION ALL SELECT 4, 'Porcelain', 'Breaks easily', 'PORCELAIN'
		UNION ALL SELECT 5, 'Selective deafness', 'Hears only what suits', 'SELECTIVE_DEAFNESS'
		UNION ALL SELECT 6, 'Short circuit', 'Fumbles machinery', 'SHORT_CIRCUIT'
		UNION ALL SELECT 7, 'Signal to noise', 'Fills the channel with chatter', 'SIGNAL_TO_NOISE'
		UNION ALL SELECT 8, 'Siphon', 'Helps themselves to supplies', 'SIPHON'
		UNION ALL SELECT 9, 'Stimulated', 'Leans on stims', 'STIMULATED'
		UNION ALL SELECT 10, 'Suspicion', 'Trusts nobody', 'SUSPICION') f
	CROSS JOIN vwPhases p
	WHERE p.id IN (3, 4, 5)
	ORDER BY f.id, p.id;

CREATE TABLE vwTemplateBackstoryRelmods (
	id INTEGER NOT NULL,
	phase INTEGER NOT NULL REFERENCES vwPhases(id),
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	cost INTEGER NOT NULL
);
INSERT INTO vwTemplateBackstoryRelmods VALUES
	(1, 3, 'Loner', 'Keeps to themselves', 0), (1, 4, 'Loner', 'Keeps to themselves', 0),
	(2, 3, 'Team player', 'Gets on with everyone', 0), (2, 4, 'Team player', 'Gets on with everyone', 0);

CREATE TABLE vwTemplateBackstoryAttribAdjustments (
	id INTEGER NOT NULL,
	phase INTEGER NOT NULL REFERENCES vwPhases(id),
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	cost INTEGER NOT NULL
);
INSERT INTO vwTemplateBackstoryAttribAdjustments VALUES
	(1, 1, 'Strong constitution', 'Born hale', 2), (1, 2, 'Strong constitution', 'Born hale', 2),
	(2, 1, 'Keen senses', 'Misses little', 2), (2, 2, 'Keen senses', 'Misses little', 2),
	(3, 1, 'Quick mind', 'Learns fast', 2), (3, 2, 'Quick mind', 'Learns fast', 2),
	(4, 1, 'Steady nerve', 'Hard to rattle', 2), (4, 2, 'Steady nerve', 'Hard to rattle', 2);

CREATE TABLE vwTemplateBackstorySituationAdjustments (
	id INTEGER NOT NULL,
	phase INTEGER NOT NULL REFERENCES vwPhases(id),
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	cost INTEGER NOT NULL
);
INSERT INTO vwTemplateBackstorySituationAdjustments VALUES
	(1, 1, 'Born in deep space', 'Used to being alone', 1), (1, 2, 'Born in deep space', 'Used to being alone', 1),
	(2, 1, 'War child', 'Grew up with fighting', 1), (2, 2, 'War child', 'Grew up with fighting', 1),
	(3, 2, 'Mining colony', 'Grew up in tunnels', 1),
	(4, 2, 'Hull breach survivor', 'Lived through a ship coming apart', 1),
	(4, 3, 'Hull breach survivor', 'Lived through a ship coming apart', 1);

-- The suit slots a skill favours; skill is a skills id, attachment_name a slot type.
CREATE TABLE vwTemplateBackstorySkillSuitAttachments (
	skill INTEGER NOT NULL REFERENCES skills(id),
	attachment_name TEXT NOT NULL,
	weight INTEGER NOT NULL,
	PRIMARY KEY (skill, attachment_name)
);
INSERT INTO vwTemplateBackstorySkillSuitAttachments VALUES
	(1, 'WEAPONS', 3), (1, 'DEFENSE', 1),
	(2, 'DEFENSE', 3),
	(3, 'TECH', 3),
	(4, 'SENSORS', 3),
	(5, 'SENSORS', 2), (5, 'TECH', 1),
	(6, 'SENSORS', 2),
	(7, 'DEFENSE', 2),
	(8, 'SENSORS', 2);

---------------------------------------------------------------------------------------------------
-- Agents (InitialiseAgents)
---------------------------------------------------------------------------------------------------
CREATE TABLE vwSituationFactors (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	short_name TEXT NOT NULL UNIQUE
);
INSERT INTO vwSituationFactors VALUES
	(1, 'Isolation', 'Being cut off from the others', 'ISOLATION'),
	(2, 'Collapse', 'Structures failing around them', 'COLLAPSE'),
	(3, 'Combat', 'Being in a fight', 'COMBAT'),
	(4, 'Death', 'Being near the dead', 'DEATH'),
	(5, 'Confinement', 'Being in tight spaces', 'CONFINEMENT');

-- The agent templates: the crew template (DEADNAUT), the host species (HOST), one enemy for
-- each campaign story, and the horror the possessed call up (HORROR).
CREATE TABLE agents (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	max_attributes INTEGER NOT NULL,
	base_type_name TEXT NOT NULL,
	base_variant_name TEXT NOT NULL,
	is_base INTEGER NOT NULL,
	can_wield_artifacts INTEGER NOT NULL,
	can_wear_suit INTEGER NOT NULL,
	package_id INTEGER NOT NULL
);
INSERT INTO agents VALUES
	(1, 'Deadnaut', 'A member of the salvage crew', 12, 'DEADNAUT', 'HUMAN', 1, 1, 1, 1),
	(2, 'Host species', 'The people whose ships are being boarded', 10, 'HOST', 'SOPHONT', 1, 1, 0, 1),
	(3, 'Diseased', 'Crew twisted by a plague', 10, 'MUTANT', 'DISEASED', 1, 0, 0, 1),
	(4, 'Enhanced', 'Crew rebuilt by their own gene engineers', 10, 'MUTANT', 'ENHANCED', 1, 0, 0, 1),
	(5, 'Possessed', 'Crew ridden by something else', 10, 'MUTANT', 'POSSESSED', 1, 0, 0, 1),
	(6, 'Critter', 'Creatures that came through a wormhole', 10, 'BESTIAL', 'CRITTER', 1, 0, 0, 1),
	(7, 'Ghost', 'The restless dead of a plundered ship', 10, 'SPECTRAL', 'GHOST', 1, 0, 0, 1),
	(8, 'Horror', 'Something vast that was caught and bound', 10, 'SPECTRAL', 'HORROR', 1, 0, 0, 1);

-- Attribute ranges and biases, one row per agent and attribute.
CREATE TABLE agent_attributes (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	att_name TEXT NOT NULL,
	att_min INTEGER NOT NULL,
	att_max INTEGER NOT NULL,
	att_bias TEXT NOT NULL,
	PRIMARY KEY (agent_id, att_name)
);
INSERT INTO agent_attributes
	SELECT a.id, t.name, 1, CASE WHEN a.id = 1 THEN 5 ELSE 4 END, CASE WHEN a.id = 1 THEN 'ANY' ELSE 'GENERATE' END
	FROM agents a CROSS JOIN attributes t;

CREATE VIEW vwTemplateAllAgents AS
	SELECT a.id AS agent_id, a.name AS agent_name, a."desc" AS agent_desc, a.max_attributes AS max_attributes,
		a.base_type_name AS base_type_name, a.base_variant_name AS base_variant_name, a.is_base AS is_base,
		a.can_wield_artifacts AS can_wield_artifacts, a.can_wear_suit AS can_wear_suit,
		t.att_name AS att_name, t.att_min AS att_min, t.att_max AS att_max, t.att_bias AS att_bias,
		a.package_id AS agent_package_id
	FROM agents a
	JOIN agent_attributes t ON t.agent_id = a.id
	ORDER BY a.id;

-- Other names an agent variant goes by; variant must be the variant of a loaded agent.
CREATE TABLE vwTemplateAgentsAltNames (
	alt_name TEXT NOT NULL,
	variant TEXT NOT NULL
);
INSERT INTO vwTemplateAgentsAltNames VALUES
	('Deadnaut', 'HUMAN'),
	('Host', 'SOPHONT'),
	('Plague carrier', 'DISEASED'), ('Sickened', 'DISEASED'),
	('Augment', 'ENHANCED'), ('Improved', 'ENHANCED'),
	('Possessed', 'POSSESSED'), ('Hollowed', 'POSSESSED'),
	('Critter', 'CRITTER'), ('Skitterer', 'CRITTER'),
	('Ghost', 'GHOST'), ('Revenant', 'GHOST'),
	('Horror', 'HORROR'), ('Abomination', 'HORROR');

-- Actions an agent can take; item_required means it needs something equipped.
CREATE TABLE vwTemplateAgentsActions (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	action_name TEXT NOT NULL,
	item_required INTEGER NOT NULL,
	passive INTEGER NOT NULL
);
INSERT INTO vwTemplateAgentsActions VALUES
	(1, 'MOVE', 0, 0), (1, 'ATTACK', 1, 0), (1, 'HACK', 0, 0), (1, 'INVESTIGATE', 0, 0),
	(1, 'DOWNLOAD', 0, 0), (1, 'PING', 1, 0), (1, 'DODGE', 0, 1), (1, 'DETECT', 0, 1), (1, 'PROTECT', 1, 1),
	(2, 'MOVE', 0, 0), (2, 'ATTACK', 1, 0), (2, 'DODGE', 0, 1), (2, 'DETECT', 0, 1);
INSERT INTO vwTemplateAgentsActions
	SELECT a.id, x.action_name, x.item_required, x.passive
	FROM agents a
	CROSS JOIN (SELECT 'MOVE' AS action_name, 0 AS item_required, 0 AS passive
		UNION ALL SELECT 'ATTACK', 0, 0 UNION ALL SELECT 'DODGE', 0, 1 UNION ALL SELECT 'DETECT', 0, 1) x
	WHERE a.id BETWEEN 3 AND 8;

-- dimension_name is a culture dimension; GENERATE picks HIGH or LOW when a domain is made.
CREATE TABLE vwTemplateAgentsCultureBiases (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	dimension_name TEXT NOT NULL,
	bias_name TEXT NOT NULL
);
INSERT INTO vwTemplateAgentsCultureBiases
	SELECT 2, name, 'GENERATE' FROM vwCultureDimensions;

CREATE TABLE vwTemplateAgentsCharacteristicBiases (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	dimension_name TEXT NOT NULL,
	bias_name TEXT NOT NULL
);
INSERT INTO vwTemplateAgentsCharacteristicBiases
	SELECT a.id, d.name, 'GENERATE'
	FROM agents a CROSS JOIN vwCharacteristicDimensions d
	WHERE a.id BETWEEN 3 AND 8;

CREATE TABLE vwTemplateAgentsBodySizes (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	size_name TEXT NOT NULL,
	weight INTEGER NOT NULL
);
INSERT INTO vwTemplateAgentsBodySizes VALUES
	(1, 'MEDIUM', 100),
	(2, 'SMALL', 25), (2, 'MEDIUM', 100), (2, 'LARGE', 25),
	(3, 'MEDIUM', 100),
	(4, 'MEDIUM', 50), (4, 'LARGE', 100),
	(5, 'MEDIUM', 100),
	(6, 'TINY', 50), (6, 'SMALL', 100),
	(7, 'MEDIUM', 100), (7, 'LARGE', 25),
	(8, 'LARGE', 100), (8, 'HUGE', 25);

-- How many of each body part an agent has; symmetry means they come in pairs.
CREATE TABLE vwTemplateAgentsBodyPartNumbers (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	part_name TEXT NOT NULL,
	min INTEGER NOT NULL,
	max INTEGER NOT NULL,
	symmetry INTEGER NOT NULL
);
INSERT INTO vwTemplateAgentsBodyPartNumbers
	SELECT a.id, p.part_name, p.min, CASE WHEN a.id = 6 AND p.part_name IN ('ARM', 'LEG') THEN 4 ELSE p.max END, p.symmetry
	FROM agents a
	CROSS JOIN (SELECT 'BODY' AS part_name, 1 AS min, 1 AS max, 0 AS symmetry
		UNION ALL SELECT 'HEAD', 1, 1, 0
		UNION ALL SELECT 'ARM', 2, 2, 1
		UNION ALL SELECT 'LEG', 2, 2, 1
		UNION ALL SELECT 'HAND', 2, 2, 1
		UNION ALL SELECT 'FOOT', 2, 2, 1) p;
-- Every agent has one skin.
INSERT INTO vwTemplateAgentsBodyPartNumbers
	SELECT id, 'SKIN', 1, 1, 0 FROM agents;

-- The body part artifacts an agent is built from.
CREATE TABLE vwTemplateAgentsBodyPartPreferences (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	artifact_id INTEGER NOT NULL REFERENCES artifacts(id),
	weight INTEGER NOT NULL
);
INSERT INTO vwTemplateAgentsBodyPartPreferences
	SELECT a.id, p.artifact_id, 100
	FROM agents a
	CROSS JOIN (SELECT 60 AS artifact_id UNION ALL SELECT 61 UNION ALL SELECT 62 UNION ALL SELECT 64 UNION ALL SELECT 65) p;
-- Crew and hosts have hands, the enemies claws.
INSERT INTO vwTemplateAgentsBodyPartPreferences
	SELECT id, CASE WHEN id <= 2 THEN 63 ELSE 66 END, 100 FROM agents;
-- Every agent starts with a plain skin; the enemy variants grow the others.
INSERT INTO vwTemplateAgentsBodyPartPreferences
	SELECT id, 67, 100 FROM agents;

CREATE TABLE vwTemplateAgentsMotilities (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	motility_name TEXT NOT NULL,
	weight INTEGER NOT NULL
);
INSERT INTO vwTemplateAgentsMotilities VALUES
	(1, 'GROUND', 100), (2, 'GROUND', 100), (3, 'GROUND', 100), (4, 'GROUND', 100),
	(5, 'GROUND', 100), (6, 'GROUND', 50), (6, 'JUMPING', 100), (7, 'AERIAL', 100), (7, 'INSTANT', 50),
	(8, 'GROUND', 100);

CREATE TABLE vwTemplateAgentsBodyCompositions (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	composition_name TEXT NOT NULL,
	weight INTEGER NOT NULL
);
INSERT INTO vwTemplateAgentsBodyCompositions VALUES
	(1, 'ENDOSKELETAL', 100),
	(2, 'ENDOSKELETAL', 100), (2, 'EXOSKELETAL', 50),
	(3, 'ENDOSKELETAL', 100), (3, 'HYDRASTATIC', 25),
	(4, 'ENDOSKELETAL', 100),
	(5, 'ENDOSKELETAL', 100),
	(6, 'EXOSKELETAL', 100), (6, 'HYDRASTATIC', 50),
	(7, 'ETHEREAL', 100), (7, 'INVISIBLE', 25),
	(8, 'HYDRASTATIC', 100), (8, 'ETHEREAL', 25);

CREATE TABLE vwTemplateAgentsDamageEffectDefense (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	effect_name TEXT NOT NULL,
	weight INTEGER NOT NULL
);
INSERT INTO vwTemplateAgentsDamageEffectDefense VALUES
	(1, 'BASE', 100), (2, 'BASE', 100),
	(3, 'CHEMICAL', 100), (3, 'BASE', 50),
	(4, 'HEAT', 100), (4, 'SHOCK', 50),
	(5, 'NEURAL', 100), (5, 'SPECTRAL', 50),
	(6, 'COLD', 100), (6, 'CHEMICAL', 50),
	(7, 'SPECTRAL', 100), (7, 'COLD', 50),
	(8, 'NEURAL', 100), (8, 'SPECTRAL', 50);

-- The effects an agent's attacks carry; each enemy has three, as its variants pick from them.
CREATE TABLE vwTemplateAgentsDamageEffectOffense (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	effect_name TEXT NOT NULL,
	weight INTEGER NOT NULL
);
INSERT INTO vwTemplateAgentsDamageEffectOffense VALUES
	(1, 'BASE', 100), (2, 'BASE', 100),
	(3, 'CHEMICAL', 100), (3, 'NEURAL', 50), (3, 'BASE', 25),
	(4, 'HEAT', 100), (4, 'SHOCK', 50), (4, 'BASE', 25),
	(5, 'NEURAL', 100), (5, 'SPECTRAL', 50), (5, 'SONIC', 25),
	(6, 'CHEMICAL', 100), (6, 'COLD', 50), (6, 'BASE', 25),
	(7, 'SPECTRAL', 100), (7, 'COLD', 50), (7, 'NEURAL', 25),
	(8, 'NEURAL', 100), (8, 'SPECTRAL', 50), (8, 'SONIC', 25);

CREATE TABLE vwTemplateAgentsDamageMethodOffense (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	method_name TEXT NOT NULL,
	weight INTEGER NOT NULL
);
INSERT INTO vwTemplateAgentsDamageMethodOffense VALUES
	(1, 'BALLISTIC', 100), (2, 'BALLISTIC', 100),
	(3, 'MELEE', 100), (4, 'MELEE', 100), (4, 'BLAST', 50), (5, 'MELEE', 100),
	(6, 'MELEE', 100), (7, 'MELEE', 100), (7, 'BEAM', 50),
	(8, 'MELEE', 100);

CREATE TABLE vwTemplateAgentsDamageMethodDefense (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	method_name TEXT NOT NULL,
	weight INTEGER NOT NULL
);
INSERT INTO vwTemplateAgentsDamageMethodDefense VALUES
	(1, 'BALLISTIC', 100), (2, 'BALLISTIC', 100),
	(3, 'MELEE', 100), (4, 'BALLISTIC', 100), (5, 'BLAST', 100),
	(6, 'MELEE', 100), (6, 'BALLISTIC', 50), (7, 'BALLISTIC', 100), (7, 'MELEE', 100),
	(8, 'BALLISTIC', 100);

CREATE TABLE vwTemplateAgentsGenders (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	gender_name TEXT NOT NULL,
	weight INTEGER NOT NULL,
	PRIMARY KEY (agent_id, gender_name)
);
INSERT INTO vwTemplateAgentsGenders VALUES
	(1, 'MALE', 50), (1, 'FEMALE', 50),
	(2, 'MALE', 45), (2, 'FEMALE', 45), (2, 'NONE', 10),
	(3, 'NONE', 100), (4, 'NONE', 100), (5, 'NONE', 100), (6, 'NONE', 100), (7, 'NONE', 100),
	(8, 'NONE', 100);

-- First names by gender, for the crew template; the host species' names are generated from its
-- culture.
CREATE TABLE vwTemplateAgentsFirstNames (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	first_name TEXT NOT NULL,
	gender_name TEXT NOT NULL,
	weight INTEGER NOT NULL,
	PRIMARY KEY (agent_id, gender_name, first_name)
);
INSERT INTO vwTemplateAgentsFirstNames VALUES
	(1, 'Adam', 'MALE', 10), (1, 'Boris', 'MALE', 10), (1, 'Carlos', 'MALE', 10), (1, 'Dmitri', 'MALE', 10),
	(1, 'Emeka', 'MALE', 10), (1, 'Felix', 'MALE', 10), (1, 'Hiro', 'MALE', 10), (1, 'Ivan', 'MALE', 10),
	(1, 'Amara', 'FEMALE', 10), (1, 'Beatriz', 'FEMALE', 10), (1, 'Chen', 'FEMALE', 10), (1, 'Dana', 'FEMALE', 10),
	(1, 'Elena', 'FEMALE', 10), (1, 'Fatima', 'FEMALE', 10), (1, 'Greta', 'FEMALE', 10), (1, 'Ingrid', 'FEMALE', 10);

CREATE TABLE vwTemplateAgentsSecondNames (
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	second_name TEXT NOT NULL,
	weight INTEGER NOT NULL,
	PRIMARY KEY (agent_id, second_name)
);
INSERT INTO vwTemplateAgentsSecondNames VALUES
	(1, 'Abara', 10), (1, 'Brandt', 10), (1, 'Castillo', 10), (1, 'Dubois', 10), (1, 'Eriksen', 10),
	(1, 'Fontaine', 10), (1, 'Garcia', 10), (1, 'Haddad', 10), (1, 'Ito', 10), (1, 'Jensen', 10),
	(1, 'Kowalski', 10), (1, 'Lindqvist', 10);

-- The equipment an agent can be given; artifact is an artifacts id, agent an agents id.
CREATE TABLE vwTemplateAgentsAccessibleArtifacts (
	artifact INTEGER NOT NULL REFERENCES artifacts(id),
	agent INTEGER NOT NULL REFERENCES agents(id),
	weight INTEGER NOT NULL
);
INSERT INTO vwTemplateAgentsAccessibleArtifacts VALUES
	(1, 1, 100), (3, 1, 50), (4, 1, 50), (5, 1, 50), (6, 1, 50),
	(10, 1, 100), (15, 1, 50), (17, 1, 50), (19, 1, 25),
	(12, 1, 100), (13, 1, 50),
	(23, 1, 100), (26, 1, 50),
	(30, 1, 100), (31, 1, 100), (32, 1, 100), (33, 1, 100),
	(12, 2, 100), (10, 2, 50), (13, 2, 50);

---------------------------------------------------------------------------------------------------
-- Chatter (InitialiseChatter)
---------------------------------------------------------------------------------------------------
-- The placeholders chat text may hold, written %SYMBOL% in the text.
CREATE TABLE vwChatVariables (
	symbol TEXT PRIMARY KEY
);
INSERT INTO vwChatVariables VALUES ('NAME'), ('OTHER_PRIMARY_SINGLE'), ('OTHER_SECONDARY_SINGLE'), ('PARTITIONS_PRIMARY');

CREATE TABLE chat_templates (
	id INTEGER PRIMARY KEY,
	template_text TEXT NOT NULL
);
INSERT INTO chat_templates VALUES
	(1, 'Contact! Something is moving out there.'),
	(2, 'I have a target.'),
	(3, 'Entering %PARTITIONS_PRIMARY%.'),
	(4, 'I''m hurt.'),
	(5, 'I''m not going to make it...'),
	(6, 'Hack complete.'),
	(7, 'Door sealed.'),
	(8, 'Searching the body.'),
	(9, 'Power rerouted.'),
	(10, 'Copy that.'),
	(11, 'There is something strange here.'),
	(12, '%OTHER_PRIMARY_SINGLE% is badly hurt.'),
	(13, 'Do you actually know what you''re doing, %OTHER_PRIMARY_SINGLE%, or are you guessing again?'),
	(14, 'Bet you wish you''d never left home, %OTHER_PRIMARY_SINGLE%.'),
	(15, 'Scared of being on your own, %OTHER_PRIMARY_SINGLE%?'),
	(16, 'Go and wander off alone again, %OTHER_PRIMARY_SINGLE%. Nobody will miss you.'),
	(17, 'Walls closing in on you, %OTHER_PRIMARY_SINGLE%?'),
	(18, 'Only %OTHER_PRIMARY_SINGLE% would feel at home crammed into a duct.'),
	(19, 'Don''t faint at the sight of a body, %OTHER_PRIMARY_SINGLE%.'),
	(20, '%OTHER_PRIMARY_SINGLE% likes the dead a bit too much for my taste.'),
	(21, 'Keep your head down, %OTHER_PRIMARY_SINGLE%. We all know you hate a fight.'),
	(22, 'Easy, %OTHER_PRIMARY_SINGLE%. Not everything needs shooting.'),
	(23, 'Happy now, %OTHER_PRIMARY_SINGLE%? The whole ship is coming apart.'),
	(24, 'Hear that creaking, %OTHER_PRIMARY_SINGLE%? This deck could go any minute.'),
	(25, 'Every time %OTHER_PRIMARY_SINGLE% walks in, the mood dies.'),
	(26, 'Stop looking at me like that, %OTHER_PRIMARY_SINGLE%. Nobody is plotting against you.'),
	(27, 'Who drained my cells? Was that you again, %OTHER_PRIMARY_SINGLE%?'),
	(28, 'Don''t touch anything with a plug, %OTHER_PRIMARY_SINGLE%.'),
	(29, 'All I ever get from %OTHER_PRIMARY_SINGLE% on the comms is static.'),
	(30, 'How many stims is that today, %OTHER_PRIMARY_SINGLE%?'),
	(31, 'Careful, everyone. %OTHER_PRIMARY_SINGLE% might break.'),
	(32, 'Yes, %OTHER_PRIMARY_SINGLE%, we can all see you. Give it a rest.'),
	(33, 'Hello? %OTHER_PRIMARY_SINGLE%? Or do you only hear what suits you?'),
	(34, 'Remember the plan, %OTHER_PRIMARY_SINGLE%? No, of course you don''t.'),
	(35, 'Hit again, %OTHER_PRIMARY_SINGLE%? Try ducking.'),
	(36, 'Nice shooting, %OTHER_PRIMARY_SINGLE%. You hit everything but the target.'),
	(37, 'Watch where you''re firing, %OTHER_PRIMARY_SINGLE%!'),
	(38, 'Your signal is all over the place, %OTHER_PRIMARY_SINGLE%. Sort it out.'),
	(39, 'You''ve not been quite right since the cloning vat, %OTHER_PRIMARY_SINGLE%.'),
	(40, '%OTHER_SECONDARY_SINGLE% would still be alive if it weren''t for you, %OTHER_PRIMARY_SINGLE%.'),
	(41, 'Enough, both of you. Save it for after the mission.'),
	(42, 'Back off, %OTHER_PRIMARY_SINGLE%. I know what I''m doing.'),
	(43, 'Breach! We''re losing the air in here.'),
	(44, 'Firewall in place.'),
	(45, 'Something''s got hold of me!'),
	(46, 'I''ve got nothing to cut myself free with!'),
	(47, 'No shield, nothing between me and it!'),
	(48, '%OTHER_PRIMARY_SINGLE% is dying out here!'),
	(49, 'Power''s dropping.'),
	(50, 'Power restored.'),
	(51, 'The air''s getting fresher.'),
	(52, 'Lights coming up.'),
	(53, 'Reserve power is building.'),
	(54, 'Security systems are waking up.'),
	(55, 'The air''s getting thin.'),
	(56, 'It''s getting dark in here.'),
	(57, 'Reserve power is draining.'),
	(58, 'Security systems are going quiet.'),
	(59, 'I have a feeling there''s a room out there we haven''t found.'),
	(60, 'Something is watching us. I can feel it.'),
	(61, 'There''s something worth a closer look nearby.'),
	(62, 'I''d bet there''s a sentinel close by.'),
	(63, 'They''re close. I can feel them.'),
	(64, 'There''s a portal here.'),
	(65, 'It vanished! Where did it go?'),
	(66, 'Something just undid our work here.'),
	(67, 'I don''t like being cut off from the others.'),
	(68, 'Too many people. I''d think better on my own.'),
	(69, 'These walls are too close. I can''t breathe in here.'),
	(70, 'Too much open space. I''d rather have a wall at my back.'),
	(71, 'I can''t stop looking at the bodies.'),
	(72, 'Not a body in sight. I''d feel calmer around the dead.'),
	(73, 'I''ve had enough of the shooting.'),
	(74, 'Too quiet. I''d rather be fighting.'),
	(75, 'This whole ship could come apart around us.'),
	(76, 'Too solid. I''d rather hear this old wreck fall apart.');

-- One row per template and the chat type and tone it is used for.
CREATE TABLE chat_template_types (
	template_id INTEGER NOT NULL REFERENCES chat_templates(id),
	chat_type_short_name TEXT NOT NULL,
	chat_tone_short_name TEXT NOT NULL
);
INSERT INTO chat_template_types VALUES
	(1, 'THREAT_DETECTED', 'DISTRESSED'),
	(2, 'TARGET_ACQUIRED', 'CALM'),
	(3, 'ROOM_DISCOVER', 'NEUTRAL'),
	(4, 'SELF_HEALTH_REPORT_LOW', 'DISTRESSED'),
	(5, 'SELF_HEALTH_REPORT_NEAR_DEATH', 'DISTRESSED'),
	(6, 'HACK_COMPLETE', 'CALM'),
	(7, 'DOOR_CLOSED', 'NEUTRAL'),
	(8, 'CORPSE_INVESTIGATED', 'CALM'),
	(9, 'POWER_BOOST', 'NEUTRAL'),
	(10, 'ORDER_RECEIVE', 'CALM'),
	(11, 'SEEN_ARTIFACT', 'NEUTRAL'),
	(12, 'OTHER_HEALTH_REPORT_LOW', 'DISTRESSED'),
	(13, 'ANTAG_KNOWLEDGE', 'NEUTRAL'),
	(14, 'ANTAG_HOME', 'NEUTRAL'),
	(15, 'ANTAG_ENVIRO_ISOLATED_DISLIKE', 'NEUTRAL'),
	(16, 'ANTAG_ENVIRO_ISOLATED_LIKE', 'NEUTRAL'),
	(17, 'ANTAG_ENVIRO_CONFINED_DISLIKE', 'NEUTRAL'),
	(18, 'ANTAG_ENVIRO_CONFINED_LIKE', 'NEUTRAL'),
	(19, 'ANTAG_ENVIRO_DEATH_DISLIKE', 'NEUTRAL'),
	(20, 'ANTAG_ENVIRO_DEATH_LIKE', 'NEUTRAL'),
	(21, 'ANTAG_ENVIRO_COMBAT_DISLIKE', 'NEUTRAL'),
	(22, 'ANTAG_ENVIRO_COMBAT_LIKE', 'NEUTRAL'),
	(23, 'ANTAG_ENVIRO_DESTRUCTION_LIKE', 'NEUTRAL'),
	(24, 'ANTAG_ENVIRO_DESTRUCTION_DISLIKE', 'NEUTRAL'),
	(25, 'ANTAG_FLAW_BAD_VIBES', 'NEUTRAL'),
	(26, 'ANTAG_FLAW_SUSPICION', 'NEUTRAL'),
	(27, 'ANTAG_FLAW_SIPHON', 'NEUTRAL'),
	(28, 'ANTAG_FLAW_SHORT_CIRCUIT', 'NEUTRAL'),
	(29, 'ANTAG_FLAW_SIGNAL_TO_NOISE', 'NEUTRAL'),
	(30, 'ANTAG_FLAW_STIMULATED', 'NEUTRAL'),
	(31, 'ANTAG_FLAW_PORCELAIN', 'NEUTRAL'),
	(32, 'ANTAG_FLAW_ATTENTION_SEEKER', 'NEUTRAL'),
	(33, 'ANTAG_FLAW_SELECTIVE_DEAFNESS', 'NEUTRAL'),
	(34, 'ANTAG_FLAW_MEMORY_LAPSE', 'NEUTRAL'),
	(35, 'ANTAG_GETTING_HURT', 'NEUTRAL'),
	(36, 'ANTAG_MISSED_SHOT', 'NEUTRAL'),
	(37, 'ANTAG_STRAY_BULLETS', 'NEUTRAL'),
	(38, 'ANTAG_SIGNALS', 'NEUTRAL'),
	(39, 'ANTAG_CLONE', 'NEUTRAL'),
	(40, 'ANTAG_BLAME_DEATH', 'NEUTRAL'),
	(41, 'ANTAG_INTERJECT', 'NEUTRAL'),
	(42, 'ANTAG_DEFENSE', 'NEUTRAL'),
	(43, 'ROOM_DECOMPRESSION', 'DISTRESSED'),
	(44, 'FIREWALL_PLACED', 'CALM'),
	(45, 'GETTING_DRAGGED', 'DISTRESSED'),
	(46, 'GETTING_DRAGGED_NO_BLADE', 'DISTRESSED'),
	(47, 'GETTING_DRAGGED_NO_SHIELD', 'DISTRESSED'),
	(48, 'OTHER_HEALTH_REPORT_NEAR_DEATH', 'DISTRESSED'),
	(49, 'POWER_REDUCE', 'NEUTRAL'),
	(50, 'POWER_REPAIRED', 'CALM'),
	(51, 'HIGH_ATMOS', 'NEUTRAL'),
	(52, 'HIGH_LIGHTS', 'NEUTRAL'),
	(53, 'HIGH_RESERVE', 'NEUTRAL'),
	(54, 'HIGH_SECURITY', 'NEUTRAL'),
	(55, 'LOW_ATMOS', 'NEUTRAL'),
	(56, 'LOW_LIGHTS', 'NEUTRAL'),
	(57, 'LOW_RESERVE', 'NEUTRAL'),
	(58, 'LOW_SECURITY', 'NEUTRAL'),
	(59, 'INTUITION_ROOM_DISCOVER', 'NEUTRAL'),
	(60, 'INTUITION_WATCHERS_DISCOVERED', 'NEUTRAL'),
	(61, 'INTUITION_CLUES_DISCOVERED', 'NEUTRAL'),
	(62, 'INTUITION_SENTINELS_DISCOVERED', 'NEUTRAL'),
	(63, 'INTUITION_ENEMIES_DISCOVERED', 'NEUTRAL'),
	(64, 'SEEN_PORTAL', 'NEUTRAL'),
	(65, 'SEE_TELEPORT', 'DISTRESSED'),
	(66, 'WATCHER_RESET', 'NEUTRAL'),
	(67, 'SELF_ENVIRO_ISOLATED_DISLIKE', 'NEUTRAL'),
	(68, 'SELF_ENVIRO_ISOLATED_LIKE', 'NEUTRAL'),
	(69, 'SELF_ENVIRO_CONFINED_DISLIKE', 'NEUTRAL'),
	(70, 'SELF_ENVIRO_CONFINED_LIKE', 'NEUTRAL'),
	(71, 'SELF_ENVIRO_DEATH_DISLIKE', 'NEUTRAL'),
	(72, 'SELF_ENVIRO_DEATH_LIKE', 'NEUTRAL'),
	(73, 'SELF_ENVIRO_COMBAT_DISLIKE', 'NEUTRAL'),
	(74, 'SELF_ENVIRO_COMBAT_LIKE', 'NEUTRAL'),
	(75, 'SELF_ENVIRO_DESTRUCTION_DISLIKE', 'NEUTRAL'),
	(76, 'SELF_ENVIRO_DESTRUCTION_LIKE', 'NEUTRAL');

CREATE VIEW vwTemplateChatsTypesTones AS
	SELECT t.id AS template_id, t.template_text AS template_text,
		c.chat_type_short_name AS chat_type_short_name, c.chat_tone_short_name AS chat_tone_short_name
	FROM chat_templates t
	JOIN chat_template_types c ON c.template_id = t.id
	ORDER BY t.id;

-- The placeholders each template uses.
CREATE TABLE vwTemplateChatsWithVariables (
	template_id INTEGER NOT NULL REFERENCES chat_templates(id),
	variable_symbol TEXT NOT NULL REFERENCES vwChatVariables(symbol)
);
INSERT INTO vwTemplateChatsWithVariables VALUES (3, 'PARTITIONS_PRIMARY'), (12, 'OTHER_PRIMARY_SINGLE'),
	(13, 'OTHER_PRIMARY_SINGLE'), (14, 'OTHER_PRIMARY_SINGLE'), (15, 'OTHER_PRIMARY_SINGLE'),
	(16, 'OTHER_PRIMARY_SINGLE'), (17, 'OTHER_PRIMARY_SINGLE'), (18, 'OTHER_PRIMARY_SINGLE'),
	(19, 'OTHER_PRIMARY_SINGLE'), (20, 'OTHER_PRIMARY_SINGLE'), (21, 'OTHER_PRIMARY_SINGLE'),
	(22, 'OTHER_PRIMARY_SINGLE'), (23, 'OTHER_PRIMARY_SINGLE'), (24, 'OTHER_PRIMARY_SINGLE'),
	(25, 'OTHER_PRIMARY_SINGLE'), (26, 'OTHER_PRIMARY_SINGLE'), (27, 'OTHER_PRIMARY_SINGLE'),
	(28, 'OTHER_PRIMARY_SINGLE'), (29, 'OTHER_PRIMARY_SINGLE'), (30, 'OTHER_PRIMARY_SINGLE'),
	(31, 'OTHER_PRIMARY_SINGLE'), (32, 'OTHER_PRIMARY_SINGLE'), (33, 'OTHER_PRIMARY_SINGLE'),
	(34, 'OTHER_PRIMARY_SINGLE'), (35, 'OTHER_PRIMARY_SINGLE'), (36, 'OTHER_PRIMARY_SINGLE'),
	(37, 'OTHER_PRIMARY_SINGLE'), (38, 'OTHER_PRIMARY_SINGLE'), (39, 'OTHER_PRIMARY_SINGLE'),
	(40, 'OTHER_PRIMARY_SINGLE'), (40, 'OTHER_SECONDARY_SINGLE'), (42, 'OTHER_PRIMARY_SINGLE'), (48, 'OTHER_PRIMARY_SINGLE');

CREATE TABLE vwPronounTable (
	gender TEXT NOT NULL,
	pronoun_type TEXT NOT NULL,
	perspective TEXT NOT NULL,
	grouping TEXT NOT NULL,
	pronoun TEXT NOT NULL
);
INSERT INTO vwPronounTable VALUES
	('MALE', 'SUBJECT', 'THIRD_PERSON', 'SINGULAR', 'he'),
	('MALE', 'OBJECT', 'THIRD_PERSON', 'SINGULAR', 'him'),
	('MALE', 'POSSESSIVE', 'THIRD_PERSON', 'SINGULAR', 'his'),
	('MALE', 'POSSESSIVE_ADJECTIVE', 'THIRD_PERSON', 'SINGULAR', 'his'),
	('MALE', 'REFLEXIVE', 'THIRD_PERSON', 'SINGULAR', 'himself'),
	('FEMALE', 'SUBJECT', 'THIRD_PERSON', 'SINGULAR', 'she'),
	('FEMALE', 'OBJECT', 'THIRD_PERSON', 'SINGULAR', 'her'),
	('FEMALE', 'POSSESSIVE', 'THIRD_PERSON', 'SINGULAR', 'hers'),
	('FEMALE', 'POSSESSIVE_ADJECTIVE', 'THIRD_PERSON', 'SINGULAR', 'her'),
	('FEMALE', 'REFLEXIVE', 'THIRD_PERSON', 'SINGULAR', 'herself'),
	('NONE', 'SUBJECT', 'THIRD_PERSON', 'SINGULAR', 'it'),
	('NONE', 'OBJECT', 'THIRD_PERSON', 'SINGULAR', 'it'),
	('NONE', 'POSSESSIVE', 'THIRD_PERSON', 'SINGULAR', 'its'),
	('NONE', 'POSSESSIVE_ADJECTIVE', 'THIRD_PERSON', 'SINGULAR', 'its'),
	('NONE', 'REFLEXIVE', 'THIRD_PERSON', 'SINGULAR', 'itself'),
	('NONE', 'SUBJECT', 'THIRD_PERSON', 'PLURAL', 'they'),
	('NONE', 'OBJECT', 'THIRD_PERSON', 'PLURAL', 'them'),
	('NONE', 'POSSESSIVE', 'THIRD_PERSON', 'PLURAL', 'theirs'),
	('NONE', 'POSSESSIVE_ADJECTIVE', 'THIRD_PERSON', 'PLURAL', 'their'),
	('NONE', 'REFLEXIVE', 'THIRD_PERSON', 'PLURAL', 'themselves');

-- Descriptions. level is a RelativeDescriptionQualifiers name, format BACKSTORY or LIBRARY.
CREATE TABLE vwAttributeDescriptions (
	attribute TEXT NOT NULL,
	level TEXT NOT NULL,
	format TEXT NOT NULL,
	text TEXT NOT NULL
);
INSERT INTO vwAttributeDescriptions VALUES
	('VIGOR', 'LOW', 'BACKSTORY', 'Physically frail'),
	('VIGOR', 'MED', 'BACKSTORY', 'Physically fit'),
	('VIGOR', 'HIGH', 'BACKSTORY', 'Physically powerful'),
	('ACUITY', 'LOW', 'BACKSTORY', 'Slow to notice'),
	('ACUITY', 'MED', 'BACKSTORY', 'Observant'),
	('ACUITY', 'HIGH', 'BACKSTORY', 'Misses nothing'),
	('WITS', 'LOW', 'BACKSTORY', 'Slow to learn'),
	('WITS', 'MED', 'BACKSTORY', 'Quick to learn'),
	('WITS', 'HIGH', 'BACKSTORY', 'Brilliant'),
	('GRIT', 'LOW', 'BACKSTORY', 'Easily shaken'),
	('GRIT', 'MED', 'BACKSTORY', 'Steady'),
	('GRIT', 'HIGH', 'BACKSTORY', 'Unshakeable');

CREATE TABLE vwCharacteristicsDescriptions (
	dimension TEXT NOT NULL,
	level TEXT NOT NULL,
	format TEXT NOT NULL,
	text TEXT NOT NULL
);
INSERT INTO vwCharacteristicsDescriptions VALUES
	('HOSTILITY', 'LOW', 'LIBRARY', 'Slow to attack'),
	('HOSTILITY', 'HIGH', 'LIBRARY', 'Quick to attack'),
	('BRUTALITY', 'LOW', 'LIBRARY', 'Wounds rather than kills'),
	('BRUTALITY', 'HIGH', 'LIBRARY', 'Kills without mercy'),
	('COORDINATION', 'LOW', 'LIBRARY', 'Acts alone'),
	('COORDINATION', 'HIGH', 'LIBRARY', 'Hunts as a pack'),
	('CONTROL', 'LOW', 'LIBRARY', 'Answers to nothing'),
	('CONTROL', 'HIGH', 'LIBRARY', 'Answers to a controlling presence'),
	('VULNERABILITY', 'LOW', 'LIBRARY', 'Can be harmed by ordinary weapons'),
	('VULNERABILITY', 'HIGH', 'LIBRARY', 'Can only be harmed through an artifact'),
	('PATTERN', 'LOW', 'LIBRARY', 'Moves in a pattern'),
	('PATTERN', 'HIGH', 'LIBRARY', 'Moves without pattern'),
	('MYSTERY', 'LOW', 'LIBRARY', 'Its behaviour can be understood'),
	('MYSTERY', 'HIGH', 'LIBRARY', 'Its behaviour defies understanding'),
	('HORROR', 'LOW', 'LIBRARY', 'Strangely mesmerising'),
	('HORROR', 'HIGH', 'LIBRARY', 'Terrifying to behold'),
	('DRAGGING', 'LOW', 'LIBRARY', 'Leaves its victims where they fall'),
	('DRAGGING', 'HIGH', 'LIBRARY', 'Drags its victims away'),
	('REGENERATION', 'LOW', 'LIBRARY', 'Does not heal'),
	('REGENERATION', 'HIGH', 'LIBRARY', 'Heals its wounds'),
	('RESURRECTION', 'LOW', 'LIBRARY', 'Stays dead'),
	('RESURRECTION', 'HIGH', 'LIBRARY', 'Rises again after death');

CREATE TABLE vwCompositionDescriptions (
	composition TEXT NOT NULL,
	format TEXT NOT NULL,
	text TEXT NOT NULL
);
INSERT INTO vwCompositionDescriptions VALUES
	('ENDOSKELETAL', 'LIBRARY', 'Soft tissue over an inner skeleton'),
	('EXOSKELETAL', 'LIBRARY', 'Soft tissue inside a hard shell'),
	('HYDRASTATIC', 'LIBRARY', 'A body held in shape by fluid pressure'),
	('INVISIBLE', 'LIBRARY', 'A body the eye cannot see'),
	('ETHEREAL', 'LIBRARY', 'A body the hand cannot touch');

CREATE TABLE vwCultureDescriptions (
	dimension TEXT NOT NULL,
	level TEXT NOT NULL,
	format TEXT NOT NULL,
	text TEXT NOT NULL
);
INSERT INTO vwCultureDescriptions VALUES
	('TRUSTWORTHINESS', 'POS', 'LIBRARY', 'Known to keep their agreements'),
	('TRUSTWORTHINESS', 'NEG', 'LIBRARY', 'Known to break their agreements'),
	('PEACEFULNESS', 'POS', 'LIBRARY', 'Settles disputes by talking'),
	('PEACEFULNESS', 'NEG', 'LIBRARY', 'Settles disputes by force'),
	('ENVIRONMENTALIST', 'POS', 'LIBRARY', 'Lives lightly on its worlds'),
	('ENVIRONMENTALIST', 'NEG', 'LIBRARY', 'Strips its worlds bare'),
	('EXPANSIONIST', 'POS', 'LIBRARY', 'Eager to settle new systems'),
	('EXPANSIONIST', 'NEG', 'LIBRARY', 'Content with the systems it holds'),
	('SOCIALIST', 'POS', 'LIBRARY', 'Shares its wealth among all'),
	('SOCIALIST', 'NEG', 'LIBRARY', 'Leaves each to their own fortune');

CREATE TABLE vwSituationFactorDescriptions (
	factor TEXT NOT NULL,
	level TEXT NOT NULL,
	format TEXT NOT NULL,
	text TEXT NOT NULL
);
INSERT INTO vwSituationFactorDescriptions VALUES
	('ISOLATION', 'LOW', 'BACKSTORY', 'uneasy when alone'),
	('ISOLATION', 'HIGH', 'BACKSTORY', 'calm when alone'),
	('COLLAPSE', 'LOW', 'BACKSTORY', 'uneasy when the structure fails'),
	('COLLAPSE', 'HIGH', 'BACKSTORY', 'calm when the structure fails'),
	('COMBAT', 'LOW', 'BACKSTORY', 'uneasy in a fight'),
	('COMBAT', 'HIGH', 'BACKSTORY', 'calm in a fight'),
	('DEATH', 'LOW', 'BACKSTORY', 'uneasy around the dead'),
	('DEATH', 'HIGH', 'BACKSTORY', 'calm around the dead'),
	('CONFINEMENT', 'LOW', 'BACKSTORY', 'uneasy in tight spaces'),
	('CONFINEMENT', 'HIGH', 'BACKSTORY', 'calm in tight spaces');

---------------------------------------------------------------------------------------------------
-- Partitions, the rooms and corridors a location is built from (InitialisePartitions)
---------------------------------------------------------------------------------------------------
CREATE TABLE vwPlacesPartitions (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	short_name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	package INTEGER NOT NULL
);
INSERT INTO vwPlacesPartitions VALUES
	(1, 'Bridge', 'BRIDGE', 'Where the ship is commanded from', 1),
	(2, 'Corridor', 'CORRIDOR', 'A passage between rooms', 1),
	(3, 'Engine room', 'ENGINE_ROOM', 'Where the ship''s power is made', 1),
	(4, 'Storeroom', 'STOREROOM', 'Where supplies are kept', 1),
	(5, 'Living quarters', 'LIVING_QUARTERS', 'Where the crew sleep', 1),
	(6, 'Medical lab', 'MEDICAL_LAB', 'Where the crew are treated', 1),
	(7, 'Tech lab', 'TECH_LAB', 'Where equipment is built and mended', 1),
	(8, 'Cargo hold', 'CARGO_HOLD', 'Where cargo is carried', 1),
	(9, 'Galley', 'GALLEY', 'Where the crew eat', 1);

-- Zone plans drawn in vwPlacesLayoutZones symbols, one line per row of the room. Lines are
-- separated by CR LF in the stored pattern ('/' below). The walkways ('.') join the middle of
-- every side, where doors are, and touch every other cell, so furniture never cuts a room in two
-- or walls a cell in.
CREATE TABLE vwPlacesLayouts (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	short_name TEXT NOT NULL UNIQUE,
	pattern TEXT NOT NULL
);
INSERT INTO vwPlacesLayouts
	SELECT id, name, "desc", short_name, replace(plan, '/', char(13, 10))
	FROM (SELECT 1 AS id, 'Small square A' AS name, 'Furniture round the walls' AS "desc", 'SMALL_SQUARE_A' AS short_name,
			'x..#x/#g.g./...../.g.g#/x#..x' AS plan
		UNION ALL SELECT 2, 'Small square B', 'Furniture in the middle', 'SMALL_SQUARE_B',
			'x..#x/#..../..s../....#/x#..x'
		UNION ALL SELECT 3, 'Small square C', 'A clear cross through the room', 'SMALL_SQUARE_C',
			'x#..x/.s.g#/...../#g.s./x..#x'
		UNION ALL SELECT 4, 'Medium rectangle A', 'Two clusters of furniture', 'MED_RECT_A',
			'x##.##x/.g...g./...s.../.g...g./x##.##x'
		UNION ALL SELECT 5, 'Medium rectangle B', 'Two rows of furniture', 'MED_RECT_B',
			'x##.##x/.gs.gg./......./.gg.sg./x##.##x'
		UNION ALL SELECT 6, 'Medium rectangle C', 'Four corners of furniture', 'MED_RECT_C',
			'x#...#x/.gg.gg./......./.gg.gg./x#...#x'
		UNION ALL SELECT 7, 'Large square A', 'A ring of furniture', 'LARGE_SQUARE_A',
			'x###.##.x/........#/#.gg.gg.#/#.g...g.#/....s..../#.g...g.#/#.gg.gg.#/#......../x.##.###x'
		UNION ALL SELECT 8, 'Large square B', 'Rows of furniture', 'LARGE_SQUARE_B',
			'#.##.##.#/........./.ggg.ggg./.gsg.gsg./........./.ggg.ggg./.gsg.gsg./........./#.##.##.#'
		UNION ALL SELECT 9, 'Large square C', 'Two central rows with an aisle between', 'LARGE_SQUARE_C',
			'x.##.##.x/........./#.......#/#.ggsgg.#/........./#.ggsgg.#/#.......#/........./x.##.##.x');

-- The shapes a partition can take; joining_partition marks corridors.
CREATE TABLE vwPlacesPartitionFormTypes (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	width INTEGER NOT NULL,
	height INTEGER NOT NULL,
	short_name TEXT NOT NULL UNIQUE,
	joining_partition INTEGER NOT NULL
);
INSERT INTO vwPlacesPartitionFormTypes VALUES
	(1, 'Small room', 'A small room', 5, 5, 'SMALL', 0),
	(2, 'Medium room', 'A medium room', 7, 5, 'MEDIUM', 0),
	(3, 'Large room', 'A large room', 9, 9, 'LARGE', 0),
	(4, 'Short corridor', 'A corridor 3 long', 1, 3, 'SM_CORRIDOR', 1),
	(5, 'Corridor 5', 'A corridor 5 long', 1, 5, 'SM_5_CORRIDOR', 1),
	(6, 'Corridor 7', 'A corridor 7 long', 1, 7, 'SM_7_CORRIDOR', 1),
	(7, 'Corridor 9', 'A corridor 9 long', 1, 9, 'SM_9_CORRIDOR', 1),
	(8, 'Corridor 11', 'A corridor 11 long', 1, 11, 'SM_11_CORRIDOR', 1),
	(9, 'Medium corridor', 'A corridor 13 long', 1, 13, 'MED_CORRIDOR', 1),
	(10, 'Corridor 15', 'A corridor 15 long', 1, 15, 'MED_15_CORRIDOR', 1),
	(11, 'Corridor 17', 'A corridor 17 long', 1, 17, 'MED_17_CORRIDOR', 1),
	(12, 'Corridor 19', 'A corridor 19 long', 1, 19, 'MED_19_CORRIDOR', 1),
	(13, 'Corridor 21', 'A corridor 21 long', 1, 21, 'MED_21_CORRIDOR', 1),
	(14, 'Long corridor', 'A corridor 23 long', 1, 23, 'LG_CORRIDOR', 1),
	(15, 'Corridor 25', 'A corridor 25 long', 1, 25, 'LG_25_CORRIDOR', 1),
	(16, 'Corridor 27', 'A corridor 27 long', 1, 27, 'LG_27_CORRIDOR', 1),
	(17, 'Corridor 29', 'A corridor 29 long', 1, 29, 'LG_29_CORRIDOR', 1),
	(18, 'Entrance corridor', 'The corridor at the airlock', 1, 3, 'ENT_CORRIDOR', 1);

-- The layouts each form can be drawn with.
CREATE TABLE vwPlacesFormLayouts (
	form_short_name TEXT NOT NULL,
	layout_short_name TEXT NOT NULL,
	weight INTEGER NOT NULL,
	PRIMARY KEY (form_short_name, layout_short_name)
);
INSERT INTO vwPlacesFormLayouts VALUES
	('SMALL', 'SMALL_SQUARE_A', 1), ('SMALL', 'SMALL_SQUARE_B', 1), ('SMALL', 'SMALL_SQUARE_C', 1),
	('MEDIUM', 'MED_RECT_A', 1), ('MEDIUM', 'MED_RECT_B', 1), ('MEDIUM', 'MED_RECT_C', 1),
	('LARGE', 'LARGE_SQUARE_A', 1), ('LARGE', 'LARGE_SQUARE_B', 1), ('LARGE', 'LARGE_SQUARE_C', 1);

-- How many of an artifact a partition is furnished with.
CREATE TABLE vwTemplateArtifactsPartitions (
	partition_id INTEGER NOT NULL REFERENCES vwPlacesPartitions(id),
	artifact_id INTEGER NOT NULL REFERENCES artifacts(id),
	min INTEGER NOT NULL,
	max INTEGER NOT NULL,
	package_id INTEGER NOT NULL,
	PRIMARY KEY (partition_id, artifact_id)
);
INSERT INTO vwTemplateArtifactsPartitions VALUES
	(1, 41, 1, 1, 1), (1, 46, 0, 2, 1), (1, 50, 0, 1, 1),
	(3, 51, 1, 1, 1), (3, 46, 0, 1, 1), (3, 47, 0, 2, 1),
	(4, 47, 1, 4, 1), (4, 48, 0, 2, 1),
	(5, 49, 1, 4, 1), (5, 48, 0, 2, 1), (5, 50, 0, 1, 1),
	(6, 50, 1, 2, 1), (6, 46, 0, 1, 1), (6, 48, 0, 1, 1),
	(7, 46, 1, 2, 1), (7, 47, 0, 2, 1),
	(8, 47, 2, 6, 1), (8, 48, 0, 2, 1),
	(9, 50, 1, 3, 1), (9, 48, 0, 1, 1);

---------------------------------------------------------------------------------------------------
-- Locations: the ships, their rooms and their crews (InitialiseLocations)
---------------------------------------------------------------------------------------------------
CREATE TABLE locations (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	short_name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	partitions_min INTEGER NOT NULL,
	partitions_max INTEGER NOT NULL,
	package INTEGER NOT NULL
);
INSERT INTO locations VALUES
	(1, 'Freighter', 'FREIGHTER', 'A bulk cargo hauler', 6, 10, 1),
	(2, 'Research vessel', 'RESEARCH', 'A ship fitted out with laboratories', 6, 10, 1),
	(3, 'Cruiser', 'CRUISER', 'A warship of middling size', 6, 10, 1),
	(4, 'Medical frigate', 'MEDICAL', 'A hospital ship', 6, 10, 1);

CREATE TABLE location_families (
	name TEXT PRIMARY KEY,
	"desc" TEXT NOT NULL
);
INSERT INTO location_families VALUES
	('CIVILIAN', 'Ships for passengers and trade'),
	('MILITARY', 'Ships of the defence forces'),
	('EXPLORATION', 'Survey and science ships'),
	('INDUSTRIAL', 'Working ships for mining and haulage');

CREATE TABLE location_family_members (
	location_id INTEGER NOT NULL REFERENCES locations(id),
	family_name TEXT NOT NULL REFERENCES location_families(name),
	PRIMARY KEY (location_id, family_name)
);
INSERT INTO location_family_members VALUES
	(1, 'INDUSTRIAL'), (1, 'CIVILIAN'), (2, 'EXPLORATION'), (3, 'MILITARY'), (4, 'CIVILIAN');

-- One row per location and family it belongs to.
CREATE VIEW vwPlacesLocationsAndFamilies AS
	SELECT l.id AS id, l.name AS name, l.short_name AS short_name, l."desc" AS "desc",
		l.partitions_min AS partitions_min, l.partitions_max AS partitions_max,
		f.name AS family_name, f."desc" AS family_desc, l.package AS package
	FROM locations l
	JOIN location_family_members m ON m.location_id = l.id
	JOIN location_families f ON f.name = m.family_name
	ORDER BY l.id;

-- The partitions a location is built from, and in which form: partition_type_name is a form
-- short name. Every location here has the same plan: a bridge and an engine room, and a choice
-- of other rooms along its corridors.
CREATE TABLE location_plan (
	partition_id INTEGER NOT NULL REFERENCES vwPlacesPartitions(id),
	partition_type_name TEXT NOT NULL REFERENCES vwPlacesPartitionFormTypes(short_name),
	weight INTEGER NOT NULL,
	min_partitions INTEGER NOT NULL,
	max_partitions INTEGER NOT NULL
);
INSERT INTO location_plan VALUES
	(2, 'MED_CORRIDOR', 1, 1, 2),
	(2, 'SM_5_CORRIDOR', 2, 0, 8),
	(2, 'SM_7_CORRIDOR', 2, 0, 8),
	(1, 'SMALL', 1, 1, 1),
	(3, 'MEDIUM', 1, 1, 1),
	(4, 'SMALL', 2, 0, 2),
	(5, 'MEDIUM', 2, 0, 2),
	(5, 'SMALL', 1, 0, 1),
	(6, 'MEDIUM', 1, 0, 1),
	(7, 'SMALL', 1, 0, 1),
	(8, 'LARGE', 1, 0, 1),
	(9, 'MEDIUM', 1, 0, 1);

CREATE VIEW vwPlacesLocationsPartitions AS
	SELECT p.partition_id AS partition_id, l.id AS location_id, p.partition_type_name AS partition_type_name,
		p.weight AS weight, p.min_partitions AS min_partitions, p.max_partitions AS max_partitions
	FROM locations l
	CROSS JOIN location_plan p
	ORDER BY l.id, p.rowid;

CREATE TABLE vwPlacesCrewRanks (
	rank_id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	min_crew_size_required INTEGER NOT NULL,
	max_subordinates INTEGER NOT NULL
);
INSERT INTO vwPlacesCrewRanks VALUES
	(1, 'Captain', 'In command of the ship', 0, 40),
	(2, 'Crew', 'A member of the crew', 0, 0),
	(3, 'Officer', 'In charge of a watch of the crew', 0, 3);

-- Who each rank reports to; the captain reports to itself, the officers to the captain and the
-- crew to the officers.
CREATE TABLE vwPlacesCrewRanksHierarchy (
	rank_id INTEGER PRIMARY KEY REFERENCES vwPlacesCrewRanks(rank_id),
	reports_to INTEGER NOT NULL REFERENCES vwPlacesCrewRanks(rank_id)
);
INSERT INTO vwPlacesCrewRanksHierarchy VALUES (1, 1), (2, 3), (3, 1);

CREATE TABLE vwPlacesCrewBranches (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	layout_progression INTEGER NOT NULL
);
INSERT INTO vwPlacesCrewBranches VALUES
	(1, 'Command', 'Runs the ship', 0),
	(2, 'Engineering', 'Keeps the ship running', 0),
	(3, 'Research', 'Studies what the ship finds', 0),
	(4, 'Medical', 'Keeps the crew alive', 0),
	(5, 'Logistics', 'Keeps the ship supplied', 0);

-- The branches a rank serves in.
CREATE TABLE vwPlacesCrewBranchRanks (
	rank INTEGER NOT NULL REFERENCES vwPlacesCrewRanks(rank_id),
	branch INTEGER NOT NULL REFERENCES vwPlacesCrewBranches(id),
	PRIMARY KEY (rank, branch)
);
INSERT INTO vwPlacesCrewBranchRanks VALUES
	(1, 1),
	(2, 1), (2, 2), (2, 3), (2, 4), (2, 5),
	(3, 1), (3, 2), (3, 3), (3, 4), (3, 5);

-- The branches that work in each partition.
CREATE TABLE vwPlacesPartitionBranches (
	branch INTEGER NOT NULL REFERENCES vwPlacesCrewBranches(id),
	"partition" INTEGER NOT NULL REFERENCES vwPlacesPartitions(id),
	weight INTEGER NOT NULL,
	PRIMARY KEY (branch, "partition")
);
INSERT INTO vwPlacesPartitionBranches VALUES
	(1, 1, 3), (2, 3, 3), (5, 4, 2), (1, 5, 1), (5, 5, 1),
	(4, 6, 3), (3, 7, 3), (5, 8, 3), (5, 9, 1);

---------------------------------------------------------------------------------------------------
-- Sectors and domains (InitialiseSectors, InitialiseDomains)
---------------------------------------------------------------------------------------------------
CREATE TABLE vwPlacesSectors (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	package INTEGER NOT NULL
);
INSERT INTO vwPlacesSectors VALUES (1, 'Outer reach', 'The thinly travelled edge of the host''s space', 1);

CREATE TABLE vwPlacesSectorsLocations (
	location_id INTEGER NOT NULL REFERENCES locations(id),
	sector_id INTEGER NOT NULL REFERENCES vwPlacesSectors(id),
	weight INTEGER NOT NULL,
	PRIMARY KEY (sector_id, location_id)
);
INSERT INTO vwPlacesSectorsLocations VALUES (1, 1, 1), (2, 1, 1), (3, 1, 1), (4, 1, 1);

CREATE TABLE vwPlacesDomains (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL,
	package INTEGER NOT NULL
);
INSERT INTO vwPlacesDomains VALUES (1, 'Frontier', 'A stretch of space where ships have gone silent', 1);

CREATE TABLE vwPlacesDomainsSectors (
	domain_id INTEGER NOT NULL REFERENCES vwPlacesDomains(id),
	sector_id INTEGER NOT NULL REFERENCES vwPlacesSectors(id),
	weight INTEGER NOT NULL,
	PRIMARY KEY (domain_id, sector_id)
);
INSERT INTO vwPlacesDomainsSectors VALUES (1, 1, 1);

---------------------------------------------------------------------------------------------------
-- Campaigns (InitialiseCampaigns). The event cards look the stories up by name: "eugenics",
-- "genetic", "harness", "wormhole" and "graverobbers".
---------------------------------------------------------------------------------------------------
CREATE TABLE vwTemplateCampaignStories (
	story_id INTEGER PRIMARY KEY,
	story_name TEXT NOT NULL,
	story_desc TEXT NOT NULL,
	category_short_name TEXT NOT NULL,
	weight INTEGER NOT NULL
);
INSERT INTO vwTemplateCampaignStories VALUES
	(1, 'Eugenics', 'A plague was bred to perfect the host species, and it got loose', 'TRANSCENDENCE', 1),
	(2, 'Genetic Imperative', 'The host species rewrote its own crews, and the rewrites turned', 'TRANSCENDENCE', 1),
	(3, 'Harness', 'Something was caught to be used as a weapon, and it used the crews', 'MANHATTAN', 1),
	(4, 'Wormhole', 'A wormhole opened near the shipping lanes, and things came through', 'PORTAL', 1),
	(5, 'Graverobbers', 'Salvagers robbed a dead ship, and its dead followed them home', 'KILLEDTHECAT', 1);

-- The enemy each story is about; agent_id is an agents id.
CREATE TABLE vwTemplateCampaignStoryForAgentsOfBaseVariants (
	story_id INTEGER NOT NULL REFERENCES vwTemplateCampaignStories(story_id),
	agent_id INTEGER NOT NULL REFERENCES agents(id),
	weight INTEGER NOT NULL,
	PRIMARY KEY (story_id, agent_id)
);
INSERT INTO vwTemplateCampaignStoryForAgentsOfBaseVariants VALUES
	(1, 3, 1), (2, 4, 1), (3, 5, 1), (4, 6, 1), (5, 7, 1);

-- The locations a story's missions take place in.
CREATE TABLE vwTemplateCampaignStoryLocation (
	location_id INTEGER NOT NULL REFERENCES locations(id),
	story_id INTEGER NOT NULL REFERENCES vwTemplateCampaignStories(story_id),
	weight INTEGER NOT NULL,
	PRIMARY KEY (story_id, location_id)
);
INSERT INTO vwTemplateCampaignStoryLocation
	SELECT l.id, s.story_id, 1 FROM vwTemplateCampaignStories s CROSS JOIN locations l;

-- How a story's threat spreads; short_name is a ThreatVectors name.
CREATE TABLE vwTemplateCampaignStoriesVectors (
	story INTEGER NOT NULL REFERENCES vwTemplateCampaignStories(story_id),
	short_name TEXT NOT NULL,
	weight INTEGER NOT NULL,
	PRIMARY KEY (story, short_name)
);
INSERT INTO vwTemplateCampaignStoriesVectors VALUES
	(1, 'PATHOGEN', 1), (2, 'PATHOGEN', 1), (3, 'ARTIFACTS', 1), (4, 'PORTAL', 1), (5, 'INVASION', 1);

-- Side missions between a story's missions, one row per mission and location.
-- mission_short_name is a PeripheralMissionTypes name, matched case-sensitively.
CREATE TABLE peripheral_missions (
	id INTEGER PRIMARY KEY,
	short_name TEXT NOT NULL UNIQUE,
	name TEXT NOT NULL,
	"desc" TEXT NOT NULL
);
INSERT INTO peripheral_missions VALUES
	(1, 'DISTRESS_PASSIVE', 'Distress call', 'A ship is broadcasting a distress call'),
	(2, 'POD_DISCOVER', 'Escape pods', 'Escape pods have been found drifting');

CREATE VIEW vwTemplateCampaignPeripheralMissionsAndLocations AS
	SELECT m.short_name AS mission_short_name, m.id AS mission, m.name AS mission_name, m."desc" AS mission_desc,
		l.id AS location_id, 1 AS weight
	FROM peripheral_missions m
	CROSS JOIN locations l
	ORDER BY m.id, l.id;

---------------------------------------------------------------------------------------------------
-- Word families (InitialiseWords): each family feeds a word generator. Family 3 is the list of
-- words the generators must never produce. Families 4 to 13 give each culture aspect its sound;
-- 14 is minerals and 15 to 17 tech jargon.
---------------------------------------------------------------------------------------------------
CREATE TABLE word_families (
	id INTEGER PRIMARY KEY,
	name TEXT NOT NULL,
	words TEXT NOT NULL
);
INSERT INTO word_families VALUES
	(1, 'Chant', 'azoth vorum ithaka zaleth morrow kethra ulvane soreth ammon nekra thalos vesper'),
	(2, 'Harsh', 'krag durok gorash brakka thrug vorsk grokka zurak drekka korgath'),
	(3, 'Banned', 'idiot moron stupid dumb jerk loser'),
	(4, 'Trust', 'amela sorine halia venira celana orela mirane talise'),
	(5, 'Deceit', 'skiven vashti nyxor serrik malvex quillis zerith vyssa'),
	(6, 'Peaceful', 'lumina olame serena alonu meliva noelle halona iluma'),
	(7, 'Aggression', 'karax vortak rhaskal gorrin brakthor zakhar dravik torvak'),
	(8, 'Environmental', 'verdan sylvara fennith arbora lirwen mossa thalwyn elmara'),
	(9, 'Industrial', 'ferrox castrum anvilar forgen steelan ironak bolter hammar'),
	(10, 'Expansionist', 'stellan orbion astrix vantor corvex novari zenith lumaris'),
	(11, 'Isolationist', 'hollun skerrin vaultra cloister mureth sollan hermack isolde'),
	(12, 'Socialist', 'commara uniset kollen sharrow equina mutara colvan sodal'),
	(13, 'Individualist', 'solvar egoth singar lonar primus vastor selvan ownick'),
	(14, 'Minerals', 'quartz feldspar olivine garnet pyrite beryl galena cinnabar zircon basalt obsidian hematite'),
	(15, 'Tech adjectives', 'quantum ionic harmonic thermal sub-spatial tachyonic magnetic isotopic phased inverted'),
	(16, 'Tech modifiers', 'flux plasma phase graviton neutrino photon resonance field ion vector'),
	(17, 'Tech nouns', 'coupler manifold regulator inducer capacitor array conduit matrix emitter relay');

-- One row per family and word, split from the lists above.
CREATE TABLE vwWordThemes (
	family INTEGER NOT NULL REFERENCES word_families(id),
	word TEXT NOT NULL
);
WITH RECURSIVE split(family, word, rest) AS (
	SELECT id, '', words || ' ' FROM word_families
	UNION ALL
	SELECT family, substr(rest, 1, instr(rest, ' ') - 1), substr(rest, instr(rest, ' ') + 1)
	FROM split WHERE rest <> ''
)
INSERT INTO vwWordThemes SELECT family, word FROM split WHERE word <> '' ORDER BY family;

-- The word family each culture aspect names things from.
CREATE TABLE vwCultureAspectThemedWords (
	word_family INTEGER NOT NULL REFERENCES word_families(id),
	culture_aspect INTEGER NOT NULL REFERENCES vwCultureAspects(id),
	PRIMARY KEY (culture_aspect, word_family)
);
INSERT INTO vwCultureAspectThemedWords
	SELECT id + 3, id FROM vwCultureAspects;

---------------------------------------------------------------------------------------------------
-- The same places under the names the template builders (DomainTemplateBuilder,
-- SectorTemplateBuilder, LocationTemplateBuilder, PartitionTemplateBuilder) and
-- RootTemplateManager.GetConnectionTemplates read.
---------------------------------------------------------------------------------------------------
CREATE VIEW vwTemplatePackageDomains AS
	SELECT id AS domain_id, name AS domain_name, "desc" AS domain_description, package AS domain_package_id
	FROM vwPlacesDomains;

CREATE VIEW vwTemplateDomainsSectors AS
	SELECT ds.domain_id AS domain_id, s.id AS sector_id, s.name AS sector_name, s."desc" AS sector_desc,
		ds.weight AS weight, s.package AS sector_package_id
	FROM vwPlacesDomainsSectors ds
	JOIN vwPlacesSectors s ON s.id = ds.sector_id;

CREATE VIEW vwTemplateSectorLocations AS
	SELECT sl.sector_id AS sector_id, l.id AS location_id, l.name AS location_name, l."desc" AS location_desc,
		l.partitions_min AS partitions_min, l.partitions_max AS partitions_max, sl.weight AS weight,
		l.package AS location_package_id
	FROM vwPlacesSectorsLocations sl
	JOIN locations l ON l.id = sl.location_id;

CREATE VIEW vwTemplateLocationLayouts AS
	SELECT lp.location_id AS location_id, f.id AS form_id, lp.weight AS weight, p.package AS form_package_id
	FROM vwPlacesLocationsPartitions lp
	JOIN vwPlacesPartitions p ON p.id = lp.partition_id
	JOIN vwPlacesPartitionFormTypes f ON f.short_name = lp.partition_type_name;

-- The partitions of each location with their size and layouts, one row per layout; a corridor
-- has no layout: layout_id -1.
CREATE VIEW vwTemplateLocationPartitions AS
	SELECT lp.partition_id AS partition_id, p.name AS partition_name, p."desc" AS partition_desc,
		COALESCE(l.id, -1) AS layout_id, COALESCE(l.name, '') AS layout_name,
		f.width AS partition_width, f.height AS partition_height,
		lp.location_id AS location_id, p.package AS partition_package_id,
		lp.min_partitions AS min_partitions, lp.max_partitions AS max_partitions, lp.weight AS weight
	FROM vwPlacesLocationsPartitions lp
	JOIN vwPlacesPartitions p ON p.id = lp.partition_id
	JOIN vwPlacesPartitionFormTypes f ON f.short_name = lp.partition_type_name
	LEFT JOIN vwPlacesFormLayouts fl ON fl.form_short_name = f.short_name
	LEFT JOIN vwPlacesLayouts l ON l.short_name = fl.layout_short_name;

-- Also read by RootTemplateManager.GetConnectionTemplates.
CREATE VIEW vwTemplateLocationPartitionsConnections AS
	SELECT partition_id, partition_name, partition_desc, layout_id, layout_name, partition_width, partition_height,
		location_id, partition_package_id
	FROM vwTemplateLocationPartitions;
