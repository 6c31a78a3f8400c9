/// <summary>
/// A kind of consumable that components use up or hold; read from vwTemplateConsumables. Used as
/// the key of the components' consumable use and magazine size lookups.
/// </summary>
public class ConsumableTemplate
{
	public int id;
	public string name;
	public string desc;
}
