/*
 * Stores a value of type T set once by the constructor, readable only through Value.
 */
using UnityEngine;

public class GenericValueWrapper<T> : GenericValueWrapper
{
	private T genericValue;
	public GenericValueWrapper(T value)
	{
		this.genericValue = value;
	}

	public T Value {
		get { return this.genericValue; }
	}
}
