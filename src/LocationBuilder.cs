/*
 * Builds the contents of a generated location in stages that share one LocationGameModel.
 * LayoutGenerator places rooms and corridors on an integer grid, links them through connections,
 * then maps each grid point to its partition and each partition's zone layout to grid points.
 * FurnitureGenerator places doors, furniture, power controls and loot clues on those points.
 * GraphGenerator derives connection, network and power graphs from the links, and the remaining
 * generators fill in names, crew and factor values. Later stages read what earlier ones wrote:
 * ConfigurePartitionPoints must follow the layout and come before doors or furniture, because the
 * zone maps it stores come from PointsToPartitions.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public static partial class LocationBuilder
{
	public static partial class LayoutGenerator
	{
		/// <summary>
		/// Refuses a model that already has partitions. PlacePartitions only appends to
		/// model.Partitions, so old and new rooms could share cells, and ConfigurePartitionPoints
		/// would then throw.
		/// </summary>
		public static void GenerateNewLayout(LocationGameModel model, float scale)
		{
			if (0 < model.Partitions.Count)
			{
				throw new Exception("Cannot generate new layout for model - partitions already exist.");
			}
			PlacePartitions(model, scale);
		}
		
		/// <summary>
		/// Registers every cell of each partition in both directions: the partition's point set in
		/// PartitionPoints and the point-to-partition lookup in PointsToPartitions. Each
		/// partition's zone map is built right after its own cells are registered, because
		/// ConvertZoneLayoutToLocationPoints checks its points against PointsToPartitions.
		/// </summary>
		public static void ConfigurePartitionPoints(LocationGameModel model)
		{
			foreach (PartitionGameModel partition in model.Partitions)
			{
				HashSet<UnityEngine.Point> points = new HashSet<UnityEngine.Point>();
				model.PartitionPoints.Add(partition, points);

				// Bounds are inclusive, so x1 = 2 and x2 = 4 visit x = 2, 3 and 4. Each coordinate
				// is cast to int for the grid point.
				for (float x = partition.x1; x < (partition.x2 + 1); x++)
				{
					for (float y = partition.y1; y < (partition.y2 + 1); y++)
					{
						UnityEngine.Point fieldCoord = new UnityEngine.Point((int)x, (int)y);

						points.Add(fieldCoord);

						// A point that is already mapped means two partitions overlap. The message
						// names the partition being added, not the one that already holds the
						// point.
						if (model.PointsToPartitions.ContainsKey(fieldCoord))
						{
							throw new Exception("Point already assigned. " + partition.templateName +" " + partition.partitionForm.name);
						}

						model.PointsToPartitions.Add(fieldCoord, partition);
					}
				}
				// The stored zone map is what PlaceDoors, PlaceFurniture and PlacePowerControl
				// read later.
				partition.ZoneToLocationCoord = FurnitureGenerator.ConvertZoneLayoutToLocationPoints(partition, model);
			}
		}
		
		/// <summary>
		/// Lays the location out as a line of rooms running east along x, each joined to the next by
		/// a corridor, so the rooms between the first (the hatch room the mission starts from) and
		/// the last lie on the route through the ship, and the power grid finds rooms joined to
		/// rooms. Once the line holds three rooms, a room may instead hang north or south of a room
		/// on the line through its own corridor (TryAndAddBranch); one that fits nowhere joins the
		/// line. Rooms whose rule has a minimum are always chosen; scale then sets the room total
		/// between the template's minimum and maximum, filled by weighted picks that keep to each
		/// rule's maximum (zero or less means no maximum). The rooms are laid in random order.
		/// </summary>
		private static void PlacePartitions(LocationGameModel model, float scale)
		{
			// Flattens the template's nested map into one rule per partition template and form
			// pair. Each form's value array holds the weight, minimum and maximum at indexes 0, 1
			// and 2.
			var rules = model.template.PartitionFormsWeightsMinMax
				.SelectMany(kvp => kvp.Value, (kvp, form) => (template: kvp.Key, form: form.Key, weight: form.Value[0], min: form.Value[1], max: form.Value[2]))
				.ToList();
			// Corridor forms are drawn per joint below and are not counted toward the room total.
			var corridorRules = rules.Where(r => r.form.IsJoiningPartition).ToList();
			var roomRules = rules.Where(r => !r.form.IsJoiningPartition).ToList();
			if (!corridorRules.Any() || !roomRules.Any())
			{
				throw new Exception("Cannot lay out " + model.template.name + " without both corridor and room partitions.");
			}

			var rooms = new List<(PartitionTemplate template, PartitionForm form)>();
			// roomCounts[i] tracks the rooms taken from roomRules[i]. It is first filled up to
			// each minimum and then checked against each maximum.
			int[] roomCounts = new int[roomRules.Count];
			for (int i = 0; i < roomRules.Count; i++)
			{
				for (; roomCounts[i] < roomRules[i].min; roomCounts[i]++)
				{
					rooms.Add((roomRules[i].template, roomRules[i].form));
				}
			}
			// Mathf.Lerp clamps scale to 0..1. With minPartitions 4 and maxPartitions 10, scale
			// 0.5 gives 7 rooms and scale 2 gives 10. When the minimums already reach the total,
			// the loop below adds nothing, so the room list can exceed it.
			int roomTotal = UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Lerp(model.template.minPartitions, model.template.maxPartitions, scale));
			while (rooms.Count < roomTotal)
			{
				var openRules = Enumerable.Range(0, roomRules.Count)
					.Where(i => roomRules[i].weight > 0 && (roomRules[i].max <= 0 || roomCounts[i] < roomRules[i].max))
					.ToList();
				// Stops early when no rule has a positive weight and room under its maximum, so
				// the total can fall short of roomTotal.
				if (!openRules.Any())
				{
					break;
				}
				// The pick is made over rule indexes, so the chosen index can update roomCounts
				// directly.
				int pick = openRules.RandomElementByWeight(i => (double)roomRules[i].weight);
				roomCounts[pick]++;
				rooms.Add((roomRules[pick].template, roomRules[pick].form));
			}

			var line = new List<PartitionGameModel>();
			// The shuffle decides which rooms start the line and which get the chance to become
			// branches.
			foreach (var room in rooms.Shuffle())
			{
				// Max(1, weight) lets corridor forms with zero or negative weight still be drawn,
				// each at weight 1.
				var corridor = corridorRules.RandomElementByWeight(r => (double)UnityEngine.Mathf.Max(1, r.weight));
				bool north = Coin.Toss();
				// Any stops at the first line room where a branch fits, trying the side from the
				// first toss before the other side. Branch rooms are not added to line, so here
				// they never become anchors for further branches or the hatch room.
				if (line.Count >= 3 && Coin.Toss() && line.Shuffle().Any(lineRoom =>
					TryAndAddBranch(model, lineRoom, corridor.template, corridor.form, room.template, room.form, north) ||
					TryAndAddBranch(model, lineRoom, corridor.template, corridor.form, room.template, room.form, !north)))
				{
					continue;
				}

				// Centred on y = 1, the line TryAndAddBranch aligns against, east of the last room
				// through a corridor laid along x; branches lie further than a room's height from
				// the line, so nothing is in the way.
				PartitionGameModel newRoom = new PartitionGameModel();
				newRoom.FromTemplate(room.template);
				newRoom.AssignForm(room.form);
				ShiftAlongY(newRoom, -newRoom.centrePoint.y);
				if (line.Count > 0)
				{
					PartitionGameModel last = line[line.Count - 1];
					PartitionGameModel mCorridor = new PartitionGameModel();
					mCorridor.FromTemplate(corridor.template);
					mCorridor.AssignForm(corridor.form);
					// Flip swaps width and height, so a corridor that is taller than wide is
					// turned to run along x between the rooms.
					if (mCorridor.h > mCorridor.w)
					{
						Flip(mCorridor);
					}
					ShiftAlongY(mCorridor, -mCorridor.centrePoint.y);
					// ShiftAlongX adds units + 1, so x1 grows by last.x2 + 1 for the corridor and
					// by mCorridor.x2 + 1 for the room. From x1 = 0, each piece starts one cell
					// past the previous edge, which is the adjacency PlaceDoors tests with
					// corridor.x2 - room.x1 == -1.
					ShiftAlongX(mCorridor, last.x2);
					ShiftAlongX(newRoom, mCorridor.x2);
					model.Partitions.Add(mCorridor);
					// The links are registered both ways. The graph builders follow these links
					// rather than coordinates.
					RegisterConnection(last, mCorridor);
					RegisterConnection(mCorridor, newRoom);
				}
				model.Partitions.Add(newRoom);
				line.Add(newRoom);
			}

			// Grid points are indices, so the layout is moved until no coordinate is negative.
			ShiftCoordinatesToPositiveSpace(model.Partitions);
			// line[0] is the first room laid, at the start of the line.
			model.FlagRoomForHatch(line[0]);
		}

		/// <summary>
		/// Tries to hang a corridor and then a room off spinePartition on one side. If either would
		/// clash, it returns false and leaves the model unchanged; only on success are both added
		/// and linked. The corridor keeps its template orientation, while the room is flipped four
		/// times in five, because Random.Range(0, 5) returns 0 to 4.
		/// </summary>
		private static bool TryAndAddBranch(LocationGameModel model, PartitionGameModel spinePartition,
			PartitionTemplate corridorTemplate, PartitionForm corridorForm, PartitionTemplate pTemplate, PartitionForm pForm, bool north)
		{
			PartitionGameModel mCorridor = new PartitionGameModel();
			mCorridor.FromTemplate(corridorTemplate);
			mCorridor.AssignForm(corridorForm);
			// The -1 cancels the +1 inside ShiftAlongX, so x1 moves by exactly the spine's centre
			// x minus the corridor's centre x.
			ShiftAlongX(mCorridor, spinePartition.centrePoint.x - mCorridor.centrePoint.x - 1);
			float yAlign = mCorridor.centrePoint.y;
			float shiftY = -yAlign;
			ShiftAlongY(mCorridor, shiftY);

			// On the south side, this value plus the +1 in ShiftAlongY puts the corridor's y1 at
			// spine.y2 + 1. On the north side it is negated and lowered by 2. The sign of this
			// value, not the north flag, later decides which side the room goes on.
			float northNudge = spinePartition.y2 - mCorridor.y1;
			if (north)
			{
				northNudge = -northNudge - 2;
			}
			ShiftAlongY(mCorridor, northNudge);
			var otherPartitions = model.Partitions.Where(p => p != spinePartition);

			// The spine room is left out because the corridor touches it. Against everything else,
			// padding 1 also rejects a corridor that is merely adjacent to another partition.
			if (otherPartitions.Where(otherPartition => IsOverlap(mCorridor, otherPartition, 1)).Any())
			{
				return false;
			}

			PartitionGameModel newPartitionModel = new PartitionGameModel();
			newPartitionModel.FromTemplate(pTemplate);
			newPartitionModel.AssignForm(pForm);

			if (UnityEngine.Random.Range(0, 5) > 0)
			{
				Flip(newPartitionModel);
			}
			yAlign = newPartitionModel.centrePoint.y;
			shiftY = -yAlign;
			ShiftAlongY(newPartitionModel, shiftY);
			// Uses the same centre alignment as the corridor, this time against the corridor's
			// centre x.
			ShiftAlongX(newPartitionModel, mCorridor.centrePoint.x - newPartitionModel.centrePoint.x - 1);
			// After the +1 that ShiftAlongY adds, the net moves are |corridor.y2 - room.y1| + 1 on
			// one side and -|corridor.y1 - room.y2| - 1 on the other.
			if (0 < northNudge)
			{
				ShiftAlongY(newPartitionModel, UnityEngine.Mathf.Abs(mCorridor.y2 - newPartitionModel.y1));
			}
			else
			{
				ShiftAlongY(newPartitionModel, -UnityEngine.Mathf.Abs(mCorridor.y1 - newPartitionModel.y2) - 2);
			}
			
			// The new corridor is not in model.Partitions yet, so the room may touch it. Padding 1
			// keeps the room at least one empty cell away from everything else.
			if (!model.Partitions.Where(otherPartition => IsOverlap(newPartitionModel, otherPartition, 1)).Any())
			{
				model.Partitions.Add(mCorridor);
				model.Partitions.Add(newPartitionModel);
				RegisterConnection(mCorridor, newPartitionModel);
				RegisterConnection(spinePartition, mCorridor);
				return true;
			}
			else
			{
				return false;
			}
			
		}
		
		/// <summary>
		/// An inclusive box test, widened by padding on both sides. With padding 1, p1.x1 = 5
		/// against p2.x2 = 4 counts as overlapping, so a pair passes only with an empty cell
		/// between them on some axis.
		/// </summary>
		private static bool IsOverlap(PartitionGameModel p1, PartitionGameModel p2, int padding = 0)
		{
			return p1.x1 <= (p2.x2 + padding) && (p1.x2 + padding) >= p2.x1 && p1.y1 <= (p2.y2 + padding) && (p1.y2 + padding) >= p2.y1;
		} 
		
		/// <summary>
		/// Finds the smallest x and y over all corners and moves every partition by -min - 1, which
		/// the +1 in ShiftAlongX/Y turns into -min. For example, a minimum x of -7 ends at 0. With
		/// no partitions the seed stays at float.MaxValue and nothing is moved.
		/// </summary>
		private static void ShiftCoordinatesToPositiveSpace(IEnumerable<PartitionGameModel> partitions)
		{
			var (minX, minY) = partitions
				.Aggregate((MinX: float.MaxValue, MinY: float.MaxValue),
					(accumulator, p) => (UnityEngine.Mathf.Min(p.x1, p.x2, accumulator.MinX), UnityEngine.Mathf.Min(p.y1, p.y2, accumulator.MinY)));

			foreach (PartitionGameModel partition in partitions)
			{
				ShiftAlongXY(partition, new UnityEngine.Vector2(-minX - 1, -minY - 1));
			}
		}
		
		/// <summary>
		/// A quarter turn: width and height are swapped, and x1 and y1 are left as they are.
		/// </summary>
		private static void Flip(PartitionGameModel pModel)
		{
			float tempW = pModel.w;
			pModel.w = pModel.h;
			pModel.h = tempW;
		}

		/// <summary>
		/// Moves x1 by units + 1 and writes nothing else. Callers that need an exact move subtract
		/// 1 first, while PlacePartitions uses the extra cell to step past an edge.
		/// </summary>
		private static void ShiftAlongX(PartitionGameModel pModel, float units)
		{
			pModel.x1 = pModel.x1 + units + 1;
		}

		private static void ShiftAlongY(PartitionGameModel pModel, float units)
		{
			pModel.y1 = pModel.y1 + units + 1;
		}

		private static void ShiftAlongXY(PartitionGameModel pModel, UnityEngine.Vector2 xy)
		{
			ShiftAlongX(pModel, xy.x);
			ShiftAlongY(pModel, xy.y);
		}
		
		/// <summary>
		/// Adds the link to pModel, and to otherModel as well unless bidirectional is false.
		/// </summary>
		private static void RegisterConnection(PartitionGameModel pModel, PartitionGameModel otherModel, bool bidirectional=true)
		{
			pModel.connections.Add(otherModel);
			if (bidirectional)
			{
				otherModel.connections.Add(pModel);
			}
		}
	}
	
	public static class FurnitureGenerator
	{
		/// <summary>
		/// A room becomes a loot-clue candidate in PlaceLoot when its partition type is a key here.
		/// Each key maps to a list of attachment types.
		/// </summary>
		public static Dictionary<PlacesTemplateManager.PartitionTypes, List<ArtifactTemplateManager.AttachmentTypes>> LootRooms = 
			new Dictionary<PlacesTemplateManager.PartitionTypes, List<ArtifactTemplateManager.AttachmentTypes>>
		{
			{ PlacesTemplateManager.PartitionTypes.ARCHIVES, new List<ArtifactTemplateManager.AttachmentTypes>{ ArtifactTemplateManager.AttachmentTypes.DEFENSE, ArtifactTemplateManager.AttachmentTypes.SENSORS, ArtifactTemplateManager.AttachmentTypes.WEAPONS } },
			{ PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, new List<ArtifactTemplateManager.AttachmentTypes>{ ArtifactTemplateManager.AttachmentTypes.DEFENSE } },
			{ PlacesTemplateManager.PartitionTypes.WEAPON_LAB, new List<ArtifactTemplateManager.AttachmentTypes>{ ArtifactTemplateManager.AttachmentTypes.WEAPONS } },
			{ PlacesTemplateManager.PartitionTypes.TECH_LAB, new List<ArtifactTemplateManager.AttachmentTypes>{ ArtifactTemplateManager.AttachmentTypes.SENSORS, ArtifactTemplateManager.AttachmentTypes.TECH } },
			{ PlacesTemplateManager.PartitionTypes.STOREROOM, new List<ArtifactTemplateManager.AttachmentTypes>{ ArtifactTemplateManager.AttachmentTypes.DEFENSE, ArtifactTemplateManager.AttachmentTypes.WEAPONS } },
			{ PlacesTemplateManager.PartitionTypes.CARGO_HOLD, new List<ArtifactTemplateManager.AttachmentTypes>{ ArtifactTemplateManager.AttachmentTypes.DEFENSE, ArtifactTemplateManager.AttachmentTypes.SENSORS, ArtifactTemplateManager.AttachmentTypes.WEAPONS, ArtifactTemplateManager.AttachmentTypes.TECH } }
		};
		
		/// <summary>
		/// For each corridor and each room linked to it, finds the shared edge from coordinates. It
		/// places the first template that templatesWithDoorProperties yields on the corridor's edge
		/// cell and, when asked, marks the room cell across the edge VACANT. Corridor-to-corridor
		/// links get no door, and a link with no one-cell gap on any side throws.
		/// </summary>
		public static void PlaceDoors(LocationGameModel locModel, bool assignZoneVacancyOpposite=true)
		{
			HashSet<ArtifactTemplate> doors = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithDoorProperties();
			ArtifactTemplate doorTemplate = doors.First();
			var corridors = locModel.Partitions.Where(c => c.partitionForm.IsJoiningPartition);
			foreach (PartitionGameModel corridor in corridors)
			{
				// only connect doors to non-corridors to avoid double-ups
				foreach (PartitionGameModel room in corridor.connections.Where(p => !p.partitionForm.IsJoiningPartition))
				{
					UnityEngine.Point location = new UnityEngine.Point();
					UnityEngine.Point door = new UnityEngine.Point();

					
					// The edge tests run in order and the first match wins. Here room.x1 equals
					// corridor.x2 + 1, so the door sits on the corridor's (x2, y2) corner and the
					// room cell to its +x side is cleared.
					if (corridor.x2 - room.x1 == -1f)
					{
						//left-right
						location.X = (int)corridor.x2;
						location.Y = (int)corridor.y2;
						door.X = location.X + 1;
						door.Y = location.Y;
					}
					else if (corridor.x1 - room.x2 == 1f)
					{
						//right-left
						location.X = (int)corridor.x1;
						location.Y = (int)corridor.y1;
						door.X = location.X - 1;
						door.Y = location.Y;
					}
					else if (corridor.y2 - room.y1 == -1f) 
					{
						location.X = (int) corridor.x2;
						location.Y = (int) corridor.y2;
						door.X = location.X;
						door.Y = location.Y + 1;
					 } 
					else if (corridor.y1 - room.y2 == 1f)
					{
						location.X = (int) corridor.x1;
						location.Y = (int) corridor.y1;
						door.X = location.X;
						door.Y = location.Y - 1;
					}
					else
					{
						throw new Exception("Can't find edge between " + corridor.FullName + " and " + room.FullName);
					}
					

					
					ArtifactGameModel aModel = new ArtifactGameModel();
					aModel.FromTemplate(doorTemplate);
                    aModel.SetHackState(aModel.GetDefaultHackState(), false);
					locModel.PlaceArtifact(location, aModel, true);

					
					if (assignZoneVacancyOpposite)
					{
						// The indexer adds the entry if the room's zone map lacks the door point.
						room.ZoneToLocationCoord[door] = PlacesTemplateManager.PartitionZones.VACANT;
					}
				   
				}
			}
		}

		/// <summary>
		/// Marks the four orthogonal neighbours of each door VACANT in whichever partition owns
		/// each one, corridor or room. PlaceFurniture then finds no zone to fill there; neighbours
		/// outside any partition are ignored.
		/// </summary>
		public static void VacateCorrespondingDoorPoints(LocationGameModel locModel)
		{
			foreach (KeyValuePair<UnityEngine.Point, ArtifactGameModel> artifactPosition in locModel.ArtifactPositions)
			{
				if (artifactPosition.Value.Profile != ArtifactTemplateManager.FurnitureProfiles.DOOR)
				{
					continue;
				}
				UnityEngine.Point[] array = new List<UnityEngine.Point>
				{
					new UnityEngine.Point(artifactPosition.Key.X + 1, artifactPosition.Key.Y),
					new UnityEngine.Point(artifactPosition.Key.X - 1, artifactPosition.Key.Y),
					new UnityEngine.Point(artifactPosition.Key.X, artifactPosition.Key.Y + 1),
					new UnityEngine.Point(artifactPosition.Key.X, artifactPosition.Key.Y - 1)
				}.ToArray();
				for (int i = 0; i < array.Length; i++)
				{
					UnityEngine.Point point = array[i];
					if (locModel.PointsToPartitions.ContainsKey(point))
					{
						PartitionGameModel partitionGameModel = locModel.PointsToPartitions[point];
						partitionGameModel.ZoneToLocationCoord[point] = PlacesTemplateManager.PartitionZones.VACANT;
					}
				}
			}
		}
		/// <summary>
		/// Furnishes each partition in two shuffled passes over its zone map. The first covers
		/// SPECIAL cells whose eight neighbours are all free, capped by maxFreeFurniture; the
		/// second covers WALL and GENERAL cells under maxWall and maxFree. templateCache counts
		/// each template's placements in the partition across both passes, and a template stops at
		/// its maximum, index 1 of its min-max array. A two-cell piece needs a second cell in the
		/// same zone, found by GetExpansionPoint, and one ArtifactGameModel is placed at both
		/// cells.
		/// </summary>
		public static void PlaceFurniture(LocationGameModel locModel, int maxWallFurniture, int maxFreeFurniture, bool nonCombatOnly = true)
        {
			var restrictedArtifacts = new HashSet<ArtifactTemplate>();
			// With nonCombatOnly, templates in the set from
			// templatesWithFurnitureAndCombatProperties are kept out of all three pools.
			if (nonCombatOnly)
            {
				restrictedArtifacts = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithFurnitureAndCombatProperties();
			}
			
			foreach (PartitionGameModel partition in locModel.Partitions)
			{
				Dictionary<UnityEngine.Point, PlacesTemplateManager.PartitionZones> zoneCoordMap = partition.ZoneToLocationCoord;
				// A partition with no stored zone map gets one built here for this call only; it
				// is not saved back.
				if (zoneCoordMap == null)
				{
					zoneCoordMap = ConvertZoneLayoutToLocationPoints(partition, locModel);
				}
                
				Dictionary<ArtifactTemplate, int> templateCache = new Dictionary<ArtifactTemplate, int>();

				// Keeps one entry per template and WALL zone pair. ToHashSet merges equal
				// anonymous objects, which compare by value.
				var wallArtifacts = partition.partitionTemplate.artifactsMinMax
					.SelectMany(
						artifact => artifact.Key.zones, 
						(artifact, zoneType) => new { artifact, zoneType }
					)
					.Where(a => a.zoneType.zoneType == PlacesTemplateManager.PartitionZones.WALL && !restrictedArtifacts.Contains(a.artifact.Key))
					.Select(a => new { template = a.artifact.Key, max = a.artifact.Value[1] })
					.ToHashSet();
				
				var generalArtifacts = partition.partitionTemplate.artifactsMinMax
					.SelectMany(
						artifact => artifact.Key.zones, 
						(artifact, zoneType) => new { artifact, zoneType }
					)
					.Where(a => a.zoneType.zoneType == PlacesTemplateManager.PartitionZones.GENERAL && !restrictedArtifacts.Contains(a.artifact.Key))
					.Select(a => new { template = a.artifact.Key, max = a.artifact.Value[1] })
					.ToHashSet();
				
				var specialArtifacts = partition.partitionTemplate.artifactsMinMax
					.SelectMany(
						artifact => artifact.Key.zones, 
						(artifact, zoneType) => new { artifact, zoneType }
					)
					.Where(a => a.zoneType.zoneType == PlacesTemplateManager.PartitionZones.SPECIAL && !restrictedArtifacts.Contains(a.artifact.Key))
					.Select(a => new { template = a.artifact.Key, max = a.artifact.Value[1] })
					.ToHashSet();
				
				int maxFree = maxFreeFurniture;
				int maxWall = maxWallFurniture;
				// tMaxFloor caps the SPECIAL pass alone. The second pass has its own maxFree and
				// maxWall, starting from the same inputs.
				int tMaxFloor = maxFreeFurniture;

				// One random start direction is chosen per partition and passed to
				// GetExpansionPoint, so the two-cell pieces in a room try the same side first.
				int orientation = UnityEngine.Random.Range(0, 4);
				List<UnityEngine.Point> extraWalls = new List<UnityEngine.Point>();
				foreach (UnityEngine.Point point in zoneCoordMap.Keys.Shuffle())
				{
					
					if (tMaxFloor == 0) { break; }
					
					PlacesTemplateManager.PartitionZones zoneType = zoneCoordMap[point];

					
					if (zoneType != PlacesTemplateManager.PartitionZones.SPECIAL)
					{
						continue;
					}
					
					if (locModel.ArtifactPositions.ContainsKey(point))
					{
						continue;
					}
					
					PooledList<UnityEngine.Point> neighbours = locModel.GetFreeNeighboursAroundPoint(point);
					// A special piece is placed only where GetFreeNeighboursAroundPoint reports
					// all eight surrounding cells free.
					if (neighbours.Count < 8)
					{
						continue;
					}
					
					
					ArtifactTemplate nextTemplate = null;										

					nextTemplate = specialArtifacts
						.Where(p => !templateCache.ContainsKey(p.template) || (templateCache.ContainsKey(p.template) && templateCache[p.template] < p.max))
						.Select(p => p.template)
						.Random();

					if (nextTemplate == null)
					{
						break;
					}
					
					extraWalls.Clear();
					extraWalls.Add(point);
					
					int artifactWidth = nextTemplate.components.First(c => c.furnitureWidth > 0).furnitureWidth;
					if (artifactWidth == 2)
					{
						UnityEngine.Point? expansionPoint = GetExpansionPoint(locModel, zoneCoordMap, point, PlacesTemplateManager.PartitionZones.SPECIAL, orientation);
						// A two-cell piece with no free same-zone neighbour is skipped without
						// using budget, and the next point is tried.
						if (!expansionPoint.HasValue)
						{
							continue;
						}
						else
						{
							extraWalls.Add((UnityEngine.Point)expansionPoint);
						}
					}

					tMaxFloor -= 1;
					ArtifactGameModel aModel = new ArtifactGameModel();
					aModel.FromTemplate(nextTemplate);
					
					if (!templateCache.ContainsKey(nextTemplate))
					{
						templateCache.Add(nextTemplate, 0);
					}
					templateCache[nextTemplate] += 1;

					
					foreach(UnityEngine.Point p in extraWalls)
					{
						locModel.PlaceArtifact(p, aModel);
					}
				}
				
				foreach (UnityEngine.Point point in zoneCoordMap.Keys.Shuffle())
				{
					PlacesTemplateManager.PartitionZones zoneType = zoneCoordMap[point];
					
					if (locModel.ArtifactPositions.ContainsKey(point))
					{
						continue;
					}
					
					ArtifactTemplate nextTemplate = null;										
					// Zones other than WALL and GENERAL, such as VACANT or NONE, leave
					// nextTemplate null, so the point is passed over.
					switch (zoneType)
					{
						case PlacesTemplateManager.PartitionZones.WALL:
							if (maxWall > 0)
							{
								nextTemplate = wallArtifacts
									.Where(p => !templateCache.ContainsKey(p.template) || (templateCache.ContainsKey(p.template) && templateCache[p.template] < p.max))
									.Select(p => p.template)
									.Random();
							}
							break;

						case PlacesTemplateManager.PartitionZones.GENERAL:
							if (maxFree > 0)
							{
								nextTemplate = generalArtifacts
									.Where(p => !templateCache.ContainsKey(p.template) || (templateCache.ContainsKey(p.template) && templateCache[p.template] < p.max))
									.Select(p => p.template)
									.Random();
							}
							break;
					}
					
					if (nextTemplate != null)
					{
						extraWalls.Clear();
						extraWalls.Add(point);

						int artifactWidth = nextTemplate.components.First(c => c.furnitureWidth > 0).furnitureWidth;
						if (artifactWidth == 2)
						{
							UnityEngine.Point? expansionPoint = GetExpansionPoint(locModel, zoneCoordMap, point, zoneType, orientation);
							if (expansionPoint.HasValue)
							{
								extraWalls.Add((UnityEngine.Point)expansionPoint);
								switch (zoneType)
								{
									case PlacesTemplateManager.PartitionZones.GENERAL:
										maxFree -= 1;
										break;
									case PlacesTemplateManager.PartitionZones.WALL:
										maxWall -= 1;
										break;
								}
							}
							else
							{
								continue;
							}
						}
						ArtifactGameModel aModel = new ArtifactGameModel();
						aModel.FromTemplate(nextTemplate);

						if (!templateCache.ContainsKey(nextTemplate))
						{
							templateCache.Add(nextTemplate, 0);
						}
						templateCache[nextTemplate] += 1;
						
						foreach(UnityEngine.Point p in extraWalls)
						{
							locModel.PlaceArtifact(p, aModel);
						}
					}

					// Ends the second pass for this partition once both budgets are at or below
					// zero.
					if (maxWall <= 0 && maxFree <= 0)
					{
						break;
					}
				}
			}		
		}

		
		/// <summary>
		/// Returns the first neighbour of point that is in zonePoints, has targetZone and holds no
		/// artifact, or null if none qualifies. Neighbours are tried in the order +x, -x, +y, -y,
		/// rotated to begin at startOrientation. A start of 2 tries +y, -y, +x, -x.
		/// </summary>
		public static UnityEngine.Point? GetExpansionPoint(LocationGameModel locModel, Dictionary<UnityEngine.Point, PlacesTemplateManager.PartitionZones> zonePoints, UnityEngine.Point point, PlacesTemplateManager.PartitionZones targetZone, int startOrientation = 1)
		{
			var tmpPoints = new UnityEngine.Point[4] 
			{
				new UnityEngine.Point(point.X + 1, point.Y),
				new UnityEngine.Point(point.X - 1, point.Y),
				new UnityEngine.Point(point.X, point.Y + 1),
				new UnityEngine.Point(point.X, point.Y - 1)
			};
			for (int i = startOrientation; i < startOrientation + 4; i++)
			{
				UnityEngine.Point candidatePoint = tmpPoints[i % tmpPoints.Length];
				if (zonePoints.ContainsKey(candidatePoint) && zonePoints[candidatePoint] == targetZone && !locModel.ArtifactPositions.ContainsKey(candidatePoint))
				{
					return candidatePoint;
				}
			}
			return null;
		}

		/// <summary>
		/// Removes each artifact with a BOOST_POWER hackable state from the position map, then
		/// places one new power control in each partition keyed in PowerGraph. It throws when
		/// PowerGraph is empty or no power-control template exists. It also throws when a keyed
		/// partition has no points, or when none of its points has a zone that a control template
		/// lists.
		/// </summary>
		public static void PlacePowerControl(LocationGameModel locModel)
		{
			List<UnityEngine.Point> controlPositions = new List<UnityEngine.Point>();
			foreach (KeyValuePair<UnityEngine.Point, ArtifactGameModel> kvp in locModel.ArtifactPositions)
			{
				if (kvp.Value.GetHackableStates().Contains(HackableStates.BOOST_POWER))
				{
					controlPositions.Add(kvp.Key);
				}
			}
			// Removal comes after the scan, so the dictionary is not changed while it is being
			// enumerated.
			foreach (UnityEngine.Point tFieldCoord in controlPositions.ToList())
			{
				locModel.ArtifactPositions.Remove(tFieldCoord);
			}
			Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> powerGraph = locModel.PowerGraph;

			if (!powerGraph.Any())
            {
				throw new Exception("Could not power graph");
			}

			HashSet<ArtifactTemplate> templatesWithProps = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithPowerControlProperties();

			if (!templatesWithProps.Any())
			{
				throw new Exception("Could not find an artifact templates with power control properties");
			}
			foreach (PartitionGameModel room in powerGraph.Keys)
			{
				// Free points come first, shuffled by a random Guid, so the control only replaces
				// furniture (such as the bridge console) in a room with no free point.
				var powerPoints = locModel.PointsToPartitions
					.Where(pointAtRoom => pointAtRoom.Value == room)
					.OrderBy(pointAtRoom => locModel.ArtifactPositions.ContainsKey(pointAtRoom.Key))
					.ThenBy(pointAtRoom => Guid.NewGuid())
					.Select(pointAtRoom => pointAtRoom.Key);
				
				// powerPoints is a lazy query, so Any and the foreach each evaluate it, and the
				// foreach sorts again with fresh Guids.
				if (!powerPoints.Any())
				{
					throw new Exception("Could not room points");
				}
				
				
				ArtifactTemplate powerConTemplate = null;	
				UnityEngine.Point candidatePoint = default(UnityEngine.Point);
				
				foreach (UnityEngine.Point point in powerPoints)
				{
					// The indexer expects every point of the room to be in its zone map. For each
					// point, a random template that lists that zone is drawn, and the first point
					// with any match wins.
					PlacesTemplateManager.PartitionZones zoneType = room.ZoneToLocationCoord[point];
					powerConTemplate = templatesWithProps.SelectMany(t => t.zones, (t, z) => new { t, z }).Where(a => a.z.zoneType == zoneType).Select(a => a.t).Random();
					if (powerConTemplate != null)
					{
						candidatePoint = (point);
						break;
					}
				}

				if (powerConTemplate == null)
				{
					throw new Exception("Could not find power control template in room: " + room.FullName);
				}

				ArtifactGameModel aModel = new ArtifactGameModel();
				aModel.FromTemplate(powerConTemplate);
				locModel.PlaceArtifact(candidatePoint, aModel, true);
			}
		}
		
		/// <summary>
		/// Lays the partition's ZoneLayout onto grid points from (x1, y1), with the first index
		/// along x and the second along y. GetUpperBound gives the last index, so a 3 by 4 layout
		/// has bounds (2, 3). With filterCorners, cells (0,0), (2,0), (0,3) and (2,3) become NONE.
		/// A null layout gives an empty map, and a point owned by another partition throws.
		/// </summary>
		public static Dictionary<UnityEngine.Point, PlacesTemplateManager.PartitionZones> ConvertZoneLayoutToLocationPoints(PartitionGameModel partition, LocationGameModel locModel, bool filterCorners = true)
		{
			PlacesTemplateManager.PartitionZones[,] zoneLayout = partition.ZoneLayout;
			Dictionary<UnityEngine.Point, PlacesTemplateManager.PartitionZones> zoneCoordMap = new Dictionary<UnityEngine.Point, PlacesTemplateManager.PartitionZones>();

			if (zoneLayout == null)
			{
				return zoneCoordMap;
			}
			
			UnityEngine.Point zoneRange = new UnityEngine.Point(partition.ZoneLayout.GetUpperBound(0) , partition.ZoneLayout.GetUpperBound(1));
			UnityEngine.Point partitionTopLeft = new UnityEngine.Point((int)partition.x1, (int)partition.y1);
			
			for (int i = 0; i < zoneRange.X + 1; i++)
			{
				for (int j = 0; j < zoneRange.Y + 1; j++)
				{
					PlacesTemplateManager.PartitionZones cType = zoneLayout[i, j];

					if (filterCorners)
					{
						if ((i == 0 && j == 0) || (i == zoneRange.X && j == 0) || (i == 0 && j == zoneRange.Y) || (i == zoneRange.X && j == zoneRange.Y))
						{
							cType = PlacesTemplateManager.PartitionZones.NONE;
						}
					}
					
					UnityEngine.Point fieldCoord = new UnityEngine.Point(partitionTopLeft.X + i, partitionTopLeft.Y + j);

					if (locModel.PointsToPartitions[fieldCoord] == partition)
					{
						zoneCoordMap.Add(fieldCoord, cType);
					}
					else
					{
						throw new Exception("Could not associate zone point with location partition point");
					}
					
				}
			}

			return zoneCoordMap;
		}

		public static void PlaceLoot(LocationGameModel locModel, KnowledgeManager km = null)
		{
			// Missions at level 4 get no loot clues.
			if (locModel.CampaignMission.Level == 4)
			{
				return;
			}

			// Integer Random.Range excludes the upper bound, so the count is Level or Level + 1;
			// level 2 gives 2 or 3.
			int lootClues = UnityEngine.Random.Range(locModel.CampaignMission.Level, locModel.CampaignMission.Level+2);
			// Each loot-type room gets at most one clue. A room with no suitable piece uses none
			// of the count.
			foreach (PartitionGameModel room in locModel.PartitionsKnowableAccessibleRoomsOnly)
			{
				if (lootClues == 0)
				{
					break;
				}
				if (LootRooms.ContainsKey(room.partitionTemplate.partitionType))
				{
					ArtifactGameModel artifactForClue = GetRandomFurnitureForClue(locModel, room);
					if (artifactForClue != null)
					{
						// When no knowledge manager was passed in, one is looked up at the first
						// clue and reused for the rest.
						if (km == null)
						{
							km = DomainGameEntity.CurrentDomain.KnowledgeManager;
						}

						if (km == null)
						{
							throw new Exception("Can't place loot clue, no knowledge manager found");
						}

						var lootClue = new LootClue(km);
						artifactForClue.AttachClue(lootClue);
						lootClues -= 1;
					}
				}
			}
		}

		/// <summary>
		/// Picks a random artifact in partition that meets all of these: it is not a door, and it
		/// passes HasComponentProperty with FurnitureProperty included and the listed properties
		/// excluded. It must also have no clue yet and offer the DOWNLOAD manipulation. PlaceLoot
		/// treats a null result as no candidate.
		/// </summary>
		private static ArtifactGameModel GetRandomFurnitureForClue(LocationGameModel locModel, PartitionGameModel partition)
		{
			HashSet<Type> inclusions = new HashSet<Type>
			{
				typeof(FurnitureProperty)
			};
			HashSet<Type> exclusions = new HashSet<Type>
			{
				typeof(CorpseProperty),
				typeof(OffensiveProperty),
				typeof(SpawnProperty),
				typeof(StartMarkerProperty),
				typeof(ControllerProperty)
			};
			
			return locModel.ArtifactPositions
				.Select(pointArtifact => new { pointArtifact, artifact = pointArtifact.Value })
				.Select(a => new { a, partitionAtPoint = locModel.PointsToPartitions[a.pointArtifact.Key] })
				.Where(a => a.partitionAtPoint == partition
				            && a.a.artifact.Profile != ArtifactTemplateManager.FurnitureProfiles.DOOR
				            && a.a.artifact.HasComponentProperty(inclusions, exclusions)
				            && !a.a.artifact.GetClues().Any()
				            && a.a.artifact.GetManipulations().ContainsKey(ActionManager.ACTIONS.DOWNLOAD))
				.Select(a => a.a.artifact).Random();
		}
	}
	
		public static class GraphGenerator
	{
		
		/// <summary>
		/// Maps each accessible partition to a copy of its connections. The lists are not filtered,
		/// so they can name inaccessible partitions that are not keys.
		/// </summary>
		public static Dictionary<PartitionGameModel, List<PartitionGameModel>> GenerateConnectionGraph(LocationGameModel locModel)
		{
			return locModel.Partitions
				.Where(p => !p.InAccessible)
				.Select(p => new { partition = p, connections = p.connections })
				.ToDictionary(kvp => kvp.partition, kvp => kvp.connections.ToList());
				
		}
		
		/// <summary>
		/// Builds an undirected graph over accessible partitions from chosen paths rather than from
		/// every link. It adds two random paths between the partitions at the extremes of centre x.
		/// Then, for each partition still without an edge, it adds one random path to a random
		/// partition already on those paths. A partition with no path to its pick keeps no edges.
		/// </summary>
		public static Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> BuildNetworkGraph(LocationGameModel locModel)
		{

			Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graph = new Dictionary<PartitionGameModel, HashSet<PartitionGameModel>>();
			
			graph = locModel.Partitions
				.Where(p => !p.InAccessible)
				.Select(p => new { partition = p, connections = new HashSet<PartitionGameModel>() })
				.ToDictionary(kvp => kvp.partition, kvp => kvp.connections);

			// In this descending order, First is the partition with the highest centre x and Last
			// the one with the lowest. The ascending sort below starts from those extremes
			// reversed, adding a second random path between them.
			var sorted = graph.Keys.OrderByDescending(p => p.centrePoint.x).ThenByDescending(p => p.centrePoint.y);
			PartitionGameModel firstEnd = sorted.First();
			PartitionGameModel lastEnd = sorted.Last();
			List<PartitionGameModel> backbonePath = locModel.GetPathsBetweenPartitions(firstEnd, lastEnd, false).OrderByDescending((List<PartitionGameModel> path) => path.Count).Random();
			AddPathToGraph(graph, backbonePath);
			
			var sorted2 = graph.Keys.OrderBy(p => p.centrePoint.x).ThenBy(p => p.centrePoint.y);
			firstEnd = sorted2.First();
			lastEnd = sorted2.Last();
			backbonePath = locModel.GetPathsBetweenPartitions(firstEnd, lastEnd, false).OrderByDescending((List<PartitionGameModel> path) => path.Count).Random();
			AddPathToGraph(graph, backbonePath);
			// The split happens after both paths are added, so onBackbone holds only partitions on
			// those paths. Partitions joined in the loop below are not picked as targets.
			HashSet<PartitionGameModel> offBackbone = new HashSet<PartitionGameModel>();
			HashSet<PartitionGameModel> onBackbone = new HashSet<PartitionGameModel>();
			foreach (KeyValuePair<PartitionGameModel, HashSet<PartitionGameModel>> entry in graph)
			{
				if (entry.Value.Count == 0)
				{
					offBackbone.Add(entry.Key);
				}
				else
				{
					onBackbone.Add(entry.Key);
				}
			}
			foreach (PartitionGameModel partition in offBackbone)
			{
				// If no partition was put on a backbone path, onBackbone is empty and the random
				// pick has no core to use.
				PartitionGameModel tCore = onBackbone.Random();
				List<List<PartitionGameModel>> paths = locModel.GetPathsBetweenPartitions(partition, tCore, false);
				if (0 < paths.Count())
				{
					AddPathToGraph(graph, paths.Random());
				}
			}
			return graph;
		}

		/// <summary>
		/// Groups partitions into cores, each keyed by one room and holding the partitions it
		/// powers. Rooms are taken fewest connections first. A room not yet powered becomes a core
		/// and powers each unpowered neighbour, and through each neighbour it just powered, that
		/// neighbour's unpowered neighbours. For A-c1-B-c2-C, with A before C in the set, the queue
		/// is A, C, B: A powers c1 and B, C powers c2, and B is skipped as already powered.
		/// </summary>
		public static Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> BuildPowerGrid(LocationGameModel locModel)
		{
			Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> tGraph = new Dictionary<PartitionGameModel, HashSet<PartitionGameModel>>();
			HashSet<PartitionGameModel> poweredPartitions = new HashSet<PartitionGameModel>();
			HashSet<PartitionGameModel> locPartitions = locModel.Partitions;

			Queue<PartitionGameModel> partitionsToPower = new Queue<PartitionGameModel>();
			
			
			foreach (PartitionGameModel partition in locPartitions.Where(p => !p.partitionForm.IsJoiningPartition && !p.InAccessible).OrderBy(p => p.connections.Count).ToList())
			{
				partitionsToPower.Enqueue(partition);
			}

			while (partitionsToPower.Count > 0)
			{
				PartitionGameModel candidate = partitionsToPower.Dequeue();
				if (!ConnectToPowerGrid(candidate, candidate, tGraph, poweredPartitions))
				{
					continue;
				}
				
				foreach (PartitionGameModel partition in candidate.connections)
				{
					if (ConnectToPowerGrid(candidate, partition, tGraph, poweredPartitions))
					{
						// connect corridors to last room
						foreach (PartitionGameModel subPartition in partition.connections)
						{
							ConnectToPowerGrid(candidate, subPartition, tGraph, poweredPartitions);
						}
					}
				}
			}

			// A partition still unpowered joins the core that holds its first powered neighbour,
			// but it is not marked powered, so later ones cannot attach through it. One with no
			// powered neighbour is marked InAccessible when all its links lead to inaccessible
			// partitions, which includes having no links at all.
			foreach (PartitionGameModel unConnectedPartition in locPartitions.Where(p => !poweredPartitions.Contains(p) && !p.InAccessible))
			{
				PartitionGameModel poweredConnector = unConnectedPartition.connections.Where(c => poweredPartitions.Contains(c)).FirstOrDefault();

				// likely there's another unpowered room forcing us to wander around
				if (poweredConnector == null)
				{
					if (unConnectedPartition.connections.Count == unConnectedPartition.connections.Count(c => c.InAccessible))
					{
						unConnectedPartition.InAccessible = true;
					}
					continue;
				}

				
				PartitionGameModel owningCore = tGraph.Where((KeyValuePair<PartitionGameModel, HashSet<PartitionGameModel>> kvp) => kvp.Value.Contains(poweredConnector)).First().Key;
				tGraph[owningCore].Add(unConnectedPartition);
			}
			

			// A core with fewer than two rooms merges with a neighbouring core. Merges remove
			// keys, hence the ContainsKey check on the copied key list. In the example, core A
			// holds two rooms and is kept; core C, with only C and c2, finds B beside c2 and
			// absorbs A, leaving one core.
			foreach (PartitionGameModel core in tGraph.Keys.ToList())
			{	
                if (!tGraph.ContainsKey(core))
                {
                    continue;
                }
                if (tGraph[core].Where(partition => !partition.partitionForm.IsJoiningPartition).Count() >= 2)
				{
					continue;
				}
					
				DiscoverAndMergeCore(core, tGraph);
			}
		
			return tGraph;
		}

		/// <summary>
		/// Starts a new core when subNode is the core itself and neither is in use yet. Otherwise
		/// it adds subNode to an existing core if subNode is unpowered. It returns false in every
		/// other case, including a core that is not a key, which is how BuildPowerGrid skips
		/// candidates already powered elsewhere.
		/// </summary>
		private static bool ConnectToPowerGrid(PartitionGameModel core, PartitionGameModel subNode, Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graph, HashSet<PartitionGameModel> powered)
		{
			if(core == subNode && !graph.ContainsKey(core) && !powered.Contains(subNode))
			{
				graph.Add(core, new HashSet<PartitionGameModel>{ subNode });
				powered.Add(subNode);
				return true;
			}
			else if (graph.ContainsKey(core) && !powered.Contains(subNode))
			{
                graph[core].Add(subNode);
                powered.Add(subNode);
                return true;
			}

			return false;
		}

		/// <summary>
		/// core1 keeps its key and takes in core2's members, and core2's key is removed.
		/// </summary>
		private static void MergeCores(PartitionGameModel core1, PartitionGameModel core2, Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graph)
		{
			graph[core1] = graph[core1].Concat(graph[core2]).ToHashSet();
			graph.Remove(core2);
		}
		
		/// <summary>
		/// Finds the first core holding each node and merges the second node's core into the
		/// first's.
		/// </summary>
		private static void MergeCoresFromSubNodes(PartitionGameModel fromNode, PartitionGameModel toNode, Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graph)
		{
			PartitionGameModel fromCore = graph.Where((KeyValuePair<PartitionGameModel, HashSet<PartitionGameModel>> kvp) => kvp.Value.Contains(fromNode)).First().Key;
			PartitionGameModel toCore = graph.Where((KeyValuePair<PartitionGameModel, HashSet<PartitionGameModel>> kvp) => kvp.Value.Contains(toNode)).First().Key;
			MergeCores(fromCore, toCore, graph);
		}

		/// <summary>
		/// Merges into fromCore the first other core holding a partition linked to any member of
		/// fromCore. It returns right after one merge, so the lazy query over graph is not resumed
		/// after graph changes. It returns false when no neighbouring core exists.
		/// </summary>
		private static bool DiscoverAndMergeCore(PartitionGameModel fromCore, Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graph)
		{
			PartitionGameModel potential;
			foreach (var foreignSubNode in graph.Where(kvp => kvp.Key != fromCore).SelectMany(kvp => kvp.Value))
			{
				potential = foreignSubNode;

				foreach (PartitionGameModel ourSubNode in graph[fromCore])
				{
					if (ourSubNode.connections.Contains(potential))
					{
						var foreignCore = graph.Where(kvp => kvp.Value.Contains(potential)).First();
						PartitionGameModel toCore = foreignCore.Key;
						MergeCores(fromCore, toCore, graph);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Adds each consecutive pair in path as an edge both ways. A path of one partition or none
		/// adds nothing, and every partition on the path must already be a key.
		/// </summary>
		private static void AddPathToGraph(Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graph, List<PartitionGameModel> path)
		{
			for (int i = 0; i < path.Count - 1; i++)
			{
				PartitionGameModel current = path[i];
				PartitionGameModel next = path[i + 1];
				graph[current].Add(next);
				graph[next].Add(current);
			}
		}
	}
	

	public static class NameGenerator
	{
		/// <summary>
		/// Partitions that share a name get a letter suffix on FullName, in group order. A name
		/// used only once gets "the " put in front instead.
		/// </summary>
		public static void GeneratePartitionNames(LocationGameModel model)
		{
			var nameGroups = model.Partitions
				.GroupBy(p => p.name, (p) => p)
				.Select(g => g)
				.ToDictionary(g => g.Key, g => g.ToList());
			
			foreach (KeyValuePair<string, List<PartitionGameModel>> nameGroup in nameGroups)
			{
				if (nameGroup.Value.Count > 1)
				{
					for (int i = 0; i < nameGroup.Value.Count; i++)
					{
						// Letters cycle every 26 entries, and row is ceil(i / 26). The row is
						// appended only when it is above 1, so i = 1 gives B and i = 27 gives B-2.
						string postfix = "ABCDEFGHIJKLMNOPQRSTUVWXYZ"[i % 26].ToString();
						float row = UnityEngine.Mathf.Ceil(i / 26f);

						if (row > 1)
						{
							postfix += "-" + row;
						}
						
						PartitionGameModel p = nameGroup.Value[i];
						p.FullName = p.FullName + " " + postfix;
					}
				}
				else
				{
					nameGroup.Value.First().FullName = "the " + nameGroup.Value.First().FullName;
				}
			}
		}
	}
	

	public static class CrewGenerator
	{
		
		/// <summary>
		/// Creates the number of members per rank given by GetCrewRankCount. Each member gets the
		/// domain's final host template, its rank, and a branch drawn by weight from the
		/// distribution entries that rank allows, and is assigned to locModel. Relationships and
		/// knowledge registration are optional steps, run on the whole crew once it exists.
		/// </summary>
		public static HashSet<AlienAgentGameModel> GenerateCrew(LocationGameModel locModel, bool setRelationships=true, bool registerKnowledge=true)
		{
            AgentTemplate finalHostTemplate = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalHostTemplate;

            Dictionary<CrewRank, int> crewRankCount = locModel.GetCrewRankCount(40);
			Dictionary<CrewBranch, int> crewBranchDistribution = locModel.GetCrewBranchDistribution();
			
			HashSet<AlienAgentGameModel> crew = new HashSet<AlienAgentGameModel>();

			HashSet<AgentGameModel> allAgents = new HashSet<AgentGameModel>(); // using our own in-game source rather than EntityManager's static collection
			
			foreach (KeyValuePair<CrewRank, int> crewRank in crewRankCount)
			{
				CrewRank rank = crewRank.Key;
				for (int i = 0; i < crewRank.Value; i++)
				{
					AlienAgentGameModel crewmemberModel = new AlienAgentGameModel();
					// allAgents grows as members are made, so each FromTemplate call receives the
					// members created before it.
					crewmemberModel.FromTemplate(finalHostTemplate, allAgents);
					crewmemberModel.Rank = rank;
					crewmemberModel.Branch = crewBranchDistribution.Where(bKvp => rank.appropriateBranches.Contains(bKvp.Key)).RandomElementByWeight(bKvp => (double)bKvp.Value).Key;

					crew.Add(crewmemberModel);
					allAgents.Add(crewmemberModel);
					crewmemberModel.AssignedTo = locModel;
				}
			}
			
			if (setRelationships)
			{
				SetRelationships(crew);
			}

			if (registerKnowledge)
			{
                foreach (AlienAgentGameModel agent in crew)
				{
					DomainGameEntity.CurrentDomain.KnowledgeManager.Register(agent);
				}
			}

			return crew;
		}
		
		/// <summary>
		/// Sets random ratings of 1 to 5, since integer Random.Range excludes 6, in three layers.
		/// First, every ordered pair inside each cohort, including a member with itself. Second,
		/// all pairs among the cohort prefects. Third, from each member to every member whose rank
		/// is the one its rank reports to.
		/// </summary>
		private static void SetRelationships(IEnumerable<AlienAgentGameModel> crew)
		{
			// The step is ceil(count/5), so 12 crew gives steps of 3: Partition deals them into 3
			// groups of about five (here four).
			int step = UnityEngine.Mathf.CeilToInt(crew.Count() / 5f);

			var cohorts = crew.ToList().Partition(step);
				
			foreach (var cohort in cohorts)
			{
				foreach (AlienAgentGameModel crewMemberA in cohort)
				{
					foreach (AlienAgentGameModel crewMemberB in cohort)
					{
						crewMemberA.SetRelationship(crewMemberB, UnityEngine.Random.Range(1, 6), true);
					}
				}
			}

			// A cohort's prefect is the member whose relationship values average highest. Ties go
			// to the first in cohort order, as OrderByDescending is stable.
			var prefects = cohorts.Select(cohort => cohort.OrderByDescending(c => c.Relationships.Average(kvp => (int)kvp.Value)).First());	
			
			foreach (AlienAgentGameModel crewMemberA in prefects)
			{
				foreach (AlienAgentGameModel crewMemberB in prefects)
				{
					crewMemberA.SetRelationship(crewMemberB, UnityEngine.Random.Range(1, 6), true);
				}
			}
			
			foreach (AlienAgentGameModel c in crew)
			{
				foreach (AlienAgentGameModel sup in crew.Where(c2 => c.Rank.reportsTo == c2.Rank))
				{
					c.SetRelationship(sup, UnityEngine.Random.Range(1, 6), true);
				}
			}
			
			
		}
	}

	public static class EnvironmentGenerator
	{
		/// <summary>
		/// Every atmosphere factor starts at 0, so each enum value is a key before
		/// RandomlyDistributeValues runs.
		/// </summary>
		public static Dictionary<PlacesTemplateManager.AtmosphereFactors, int> GenerateAtmosphereFactors(LocationGameModel locModel)
		{
			var atmos = new Dictionary<PlacesTemplateManager.AtmosphereFactors, int>();
		
			foreach (PlacesTemplateManager.AtmosphereFactors a in (PlacesTemplateManager.AtmosphereFactors[]) Enum.GetValues(typeof(PlacesTemplateManager.AtmosphereFactors)))
			{
				atmos.Add(a, 0);
			}
			
			atmos.RandomlyDistributeValues(20, 80);

			return atmos;
		}

		public static Dictionary<PlacesTemplateManager.PowerFactors, int> GeneratePowerFactors(LocationGameModel locModel)
		{
			// Same pattern as the atmosphere factors, over the power factor enum.
			Dictionary<PlacesTemplateManager.PowerFactors, int> power = new Dictionary<PlacesTemplateManager.PowerFactors, int>();
			
			foreach (PlacesTemplateManager.PowerFactors p in (PlacesTemplateManager.PowerFactors[]) Enum.GetValues(typeof(PlacesTemplateManager.PowerFactors)))
			{
				power.Add(p, 0);
			}
			
			power.RandomlyDistributeValues(20, 80);

			return power;
		}

		public static Dictionary<PlacesTemplateManager.SecurityFactors, int> GenerateSecurityFactors(LocationGameModel locModel)
		{
			// Same pattern again for security factors, with the bounds 10 and 90 passed instead.
			var sec = new Dictionary<PlacesTemplateManager.SecurityFactors, int>();
			
			foreach (PlacesTemplateManager.SecurityFactors s in (PlacesTemplateManager.SecurityFactors[]) Enum.GetValues(typeof(PlacesTemplateManager.SecurityFactors)))
			{
				sec.Add(s, 0);
			}
			
			sec.RandomlyDistributeValues(10, 90);

			return sec;
		}

		public static Dictionary<PlacesTemplateManager.SignalFactors, int> GenerateSignalFactors(LocationGameModel locModel)
		{
			var signal = new Dictionary<PlacesTemplateManager.SignalFactors, int>();
			foreach (PlacesTemplateManager.SignalFactors s in (PlacesTemplateManager.SignalFactors[]) Enum.GetValues(typeof(PlacesTemplateManager.SignalFactors)))
			{
				// Each signal factor gets a value from 80 to 99, as integer Range excludes 100.
				signal.Add(s, UnityEngine.Random.Range(80, 100));
			}

			return signal;
		}
	}
	
}
