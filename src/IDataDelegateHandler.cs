using System;

/// <summary>
/// Implemented by the world controls that own a DataDelegate, so a view control can ask for a named
/// value without knowing which delegate publishes it.
/// </summary>
public interface IDataDelegateHandler
{
	/// <summary>
	/// The receiver is called with the named value on every update of the owning delegate. T must
	/// match the type the delegate publishes under that name.
	/// </summary>
	void RegisterViewControlForData<T>(string dataName, Action<T> receiver);
}
