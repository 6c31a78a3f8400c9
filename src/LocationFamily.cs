/// <summary>
/// Plain record of a location family: its id, name, description and family type.
/// </summary>
public class LocationFamily
{
    public int id { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public PlacesTemplateManager.LocationFamilies familyType;
}
