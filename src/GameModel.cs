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

	/// <summary>
	/// The entity that holds this model, found through EntityManager; null when there is none or
	/// it is not a T.
	/// </summary>
	public T ModelToEntity<T>() where T : GameEntity
	{
		return EntityManager.ModelToEntity<T>(this);
	}
}
