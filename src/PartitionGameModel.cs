/*
 * Holds one partition's rectangle on a grid, its template and form, and a zone grid built on first
 * read. FromTemplate sets the names from the template. AssignForm then sets width, height and a
 * weighted-random layout. The corner, centre and alignment properties and ZoneLayout all read w, h
 * or partitionForm, so AssignForm has to run before them. StructuralIntegrity and ZoneLayout each
 * compute their value on first read and keep it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
public class PartitionGameModel: GameModel {
	public long dbRef = -1;
	public PartitionTemplate partitionTemplate { get; set; }
	public PartitionForm partitionForm { get; set; }

	public string templateName {
		get {
			return this.partitionTemplate.name;
		}
	}

	public string templateDesc {
		get {
			return this.partitionTemplate.desc;
		}
	}

	public int templateId {
		get {
			return this.partitionTemplate.id;
		}
	}

	public string templateLayoutName {
		get {
			return this.partitionTemplate.layoutName;
		}
	}

	public int templateLayoutId {
		get {
			return this.partitionTemplate.layoutId;
		}
	}

	public PlacesTemplateManager.SignalFactors PrimarySignal { get; set; }
	public bool InAccessible { get; set;}
	public PartitionMirror Knowledge { get; set; }
	public string name;
	public string shortName;
	//may be different to template name
	public string FullName { get; set; }
	public int StructuralIntegrity {
		get {
			// A negative value means not yet set, so any negative set here makes the next read
			// roll again. The integer Random.Range excludes its upper bound, giving 1–9 when
			// InAccessible and 30–54 otherwise, so InAccessible must be set before the first read.
			if (_structuralIntegrity < 0) {
				if (this.InAccessible) {	
					_structuralIntegrity = UnityEngine.Random.Range(1,10);
				} else {
					_structuralIntegrity = UnityEngine.Random.Range(30,55);
				}
			}
			return _structuralIntegrity;
		}
		set {
			_structuralIntegrity = value;
		}
	}

	private int _structuralIntegrity = -1;

	public PartitionLayout partitionLayout { get; set; }

	private PlacesTemplateManager.PartitionZones[,] _zoneGrid { get; set; }

	public PlacesTemplateManager.PartitionZones[,] ZoneLayout {
		get {
			
			// The grid is cached, so a layout or size assigned after the first read is not picked
			// up.
			if (this.partitionLayout != null && this._zoneGrid == null) {
				this._zoneGrid = partitionLayout.GetPlan(1);	

				// If the plan's first dimension is not the width, it is passed through Rotate
				// once; if that still does not match, the layout cannot fit and an exception is
				// thrown.
				if (this._zoneGrid.GetLength(0) != this.w) {//x must equal width
					this._zoneGrid = this._zoneGrid.Rotate<PlacesTemplateManager.PartitionZones>();
					if (this._zoneGrid.GetLength(0) != this.w) {
						throw new Exception("Could not match zone layout to partition game model: " + this.partitionLayout.name + " > " + this.name);
					}
				}
			} else if (this.partitionLayout == null && this._zoneGrid == null) {
				// With no layout, every cell of a w by h grid is VACANT.
				this._zoneGrid = new PlacesTemplateManager.PartitionZones[(int)w, (int)h];
				for (int x = 0;x < this.w;x++) {
					for (int y = 0;y < this.h;y++) {
						this._zoneGrid[x,y] = PlacesTemplateManager.PartitionZones.VACANT;	
					}
				}
			}
			return this._zoneGrid;
		}
	}

	public Dictionary<Point, PlacesTemplateManager.PartitionZones> ZoneToLocationCoord {
		get;
		set;
	}

	public string ZoneLayoutReadable {
		get {
			if (this.ZoneLayout != null) {
				return PartitionLayout.GetPlanAsReadableString(this.ZoneLayout);
			}
			return null;
		}
	}

	public HashSet<PartitionGameModel> connections = new HashSet<PartitionGameModel>();

	public float x1 { get; set; }

	public float y1 { get; set; }

	/// <summary>
	/// Corners are inclusive: x1 = 10 and w = 4 give x2 = 13.
	/// </summary>
	public float x2 {
		get { 
			return x1 + w - 1;
		}
	}

	public float y2 {
		get {
			return y1 + h - 1;
		}
	}

	public float w { get; set; }

	public float h { get; set;}

	public Vector2 centrePoint {
		get { 
			// Picks the lower-left middle cell: w = 4 gives x1 + 1, and w = 5 gives x1 + 2.
			return new Vector2(this.x1 + Mathf.Ceil (w / 2) - 1, this.y1 + Mathf.Ceil (h / 2) - 1);
		}
	}


	/// <summary>
	/// Always 3, half of a 5-cell block rounded up, used to reach the middle cell of each block.
	/// </summary>
	float halfDivision = Mathf.Ceil(5f/2);

	public float[] xAlignments {
		get {
			// A joining partition that is wider than 5 gets one alignment per column, x1 through
			// x2.
			if (this.partitionForm.IsJoiningPartition) {
				float[] alignments = new float[Math.Max(1,(int)Mathf.Floor(w/5))];	

				if (w > 5) {
					alignments = new float[(int)w];
				}
					
				for (int i = 0;i < alignments.Length;i++) {

					if (w <= 5) {
						alignments[i] = this.centrePoint.x;
					} else {
						alignments[i] = this.x1 + i;
					}
				}
				return alignments;

			}
			// Other partitions get one alignment per whole 5-cell block, at its middle: x1 = 0 and
			// w = 12 give 2 and 7. Any width of 5 or less gives one entry at the centre.
			float[] alignments2 = new float[Math.Max(1,(int)Mathf.Floor(w / 5))];
			for (int i = 0;i < alignments2.Length;i++) {
				if (w <= 5) {
					alignments2[i] = this.centrePoint.x;
				} else {
					alignments2[i] = this.x1 + (i * 5) + halfDivision - 1;
				}
			}
			return alignments2;
		}
	}

	public float[] yAlignments {
		get {
			// Same rules as xAlignments, applied to height and y1.
			if (this.partitionForm.IsJoiningPartition) {
				float[] alignments = new float[Math.Max(1,(int)Mathf.Floor(h/5))];
				if (h > 5) {
					alignments = new float[(int)h];
				}
				for (int i = 0;i < alignments.Length;i++) {
					if (h <= 5) {
						alignments[i] = this.centrePoint.y;
					} else {
						alignments[i] = this.y1 + i;
					}
				}
				return alignments;

			}
			float[] alignments2 = new float[Math.Max(1,(int)Mathf.Floor(h / 5))];

			for (int i = 0;i < alignments2.Length;i++) {
				if (h <= 5) {
					alignments2[i] = this.centrePoint.y;
				} else {
					alignments2[i] = this.y1 + (i * 5) + halfDivision - 1;
				}
			}
			return alignments2;
		}
	}

	public Dictionary<AgentManager.SituationFactors, int> SituationFactors = new Dictionary<AgentManager.SituationFactors, int>(EnumComparer<AgentManager.SituationFactors>.Comparer);

	public override void FromTemplate(ModelTemplate template) {
		PartitionTemplate ptemp = (PartitionTemplate)template;
		this.partitionTemplate = ptemp;

		// Only name is marked as an instance; shortName and FullName keep the bare template name.
		this.name = "(Instanced) " + this.templateName;
		this.shortName = this.templateName;
		this.FullName= this.shortName;
		
	}

	public void AssignForm(PartitionForm form) {
		this.partitionForm = form;
		this.w = form.width;
		this.h = form.height;

		// The layouts map each layout to its weight; the chosen key becomes the layout that
		// ZoneLayout reads.
		this.partitionLayout  = (form.layouts).RandomElementByWeight(layoutWeight => (double)layoutWeight.Value).Key;

	}
	
}
