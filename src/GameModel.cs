public abstract class GameModel
{
	protected GameModel()
	{
	}

	/// <summary>
	/// Does nothing by default; subclasses read the fields they need.
	/// </summary>
	public virtual void FromTemplate(ModelTemplate template)
	{
	}
}
