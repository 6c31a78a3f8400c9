/// <summary>
/// A critical effect an attack can cause; read from vwTemplateDamageCriticals.
/// </summary>
public class DamageCritical
{
	public int id;
	public string name;
	public string desc;
	public ArtifactTemplateManager.DamageCriticals label;
}
