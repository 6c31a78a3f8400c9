/*
 * Keeps named value providers, each a getter function with a list of receivers, and on every
 * Update passes each provider's current value to its receivers unless suspended. Receivers may
 * register before a name has a provider, in which case a placeholder returning default(T) is
 * created. A later CreateDataDelegate for that name replaces the placeholder and keeps its
 * receivers. Exceptions from getters and receivers are logged and do not stop the loop.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public abstract class DataDelegate
{
	public interface IDataProvider
	{
		void Update();
	}

	public class DataProvider<T> : IDataProvider
	{
		private readonly string name;
		private readonly Func<T> data;
		private readonly bool isStaticData;
		private readonly T staticData;
		private readonly List<Action<T>> receivers;
		private readonly DataDelegate dataDelegateSource;

		/// <summary>
		/// With isStatic, the getter runs here once and its result is reused by every Update.
		/// </summary>
		public DataProvider(string delegateName, Func<T> dataProvider, DataDelegate sourceDataDelegate, bool isStatic = false, List<Action<T>> receiverList = null)
		{
			name = delegateName;
			data = dataProvider;
			dataDelegateSource = sourceDataDelegate;

			isStaticData = isStatic;

			if (isStatic)
			{
				staticData = data.Invoke();
			}

			if (receiverList == null)
			{
				receivers = new List<Action<T>>();
			}
			else
			{
				receivers = receiverList;
			}
		}

		void IDataProvider.Update()
		{
			// If the getter throws, receivers are still called, with default(T).
			var currentData = default(T);

			if (isStaticData == false)
			{
				try
				{
					currentData = data.Invoke();
				}
				catch (Exception e)
				{
					// Exceptions from data delegates should not crash the game.
					// Log then move on.

					Debug.LogError(string.Concat("Data delegate \"", dataDelegateSource.GetType().Name, "\" value for \"", name, "\" of type \"", typeof(T).Name, "\" failed with error: ", e));
				}
			}
			else
			{
				currentData = staticData;
			}

			for (int i = 0; i < receivers.Count; ++i)
			{
				try
				{
					receivers[i](currentData);
				}
				catch (Exception e)
				{
					// Exceptions from data delegates should not crash the game.
					// Log then move on.

					Debug.LogError(string.Concat("Data delegate \"", dataDelegateSource.GetType().Name, "\" receiver for \"", name, "\" of type \"", typeof(T).Name, "\" failed with error: ", e));
				}
			}
		}

		public List<Action<T>> Receivers
		{
			get
			{
				return receivers;
			}
		}

		public void AddReceiver(Action<T> receiver)
		{
			receivers.Add(receiver);
		}
	}

	public abstract void InitialiseDataDelegates();

	private bool suspended;

	private Dictionary<string, IDataProvider> dataDelegates = new Dictionary<string, IDataProvider>(StringComparer.Ordinal);
	/// <summary>
	/// Flat copy of the dictionary values, rebuilt after each registration so that Update walks a
	/// list.
	/// </summary>
	private List<IDataProvider> cachedDataProviders = new List<IDataProvider>(32);

	protected DataDelegate()
	{
	}

	public void Suspend()
	{
		suspended = true;
	}
	public void Resume()
	{
		suspended = false;
	}

	private void UpdateDataProviderCache()
	{
		cachedDataProviders.Clear();
		cachedDataProviders.AddRange(dataDelegates.Values);
	}

	protected void CreateDataDelegate<T>(string name, Func<T> data, bool isStatic = false)
	{
		if (isStatic)
		{
			// The getter runs once now; the wrapper returns that stored value, so the provider's
			// own static evaluation gets the same result.
			var staticData = data();

			data = () => staticData;
		}

		IDataProvider element;
		if (dataDelegates.TryGetValue(name, out element) == false)
		{
			element = new DataProvider<T>(name, data, this, isStatic);
			dataDelegates.Add(name, element);
		}
		else
		{
			var originalElement = element as DataProvider<T>;
			// The receiver list is passed along, so receivers registered earlier survive; the name
			// must be created again with the same T it had before.
			dataDelegates[name] = new DataProvider<T>(name, data, this, isStatic, originalElement.Receivers);
		}

		UpdateDataProviderCache();
	}

	public void RegisterDataReceiver<T>(string dataName, Action<T> receiver)
	{
		IDataProvider element;
		if (dataDelegates.TryGetValue(dataName, out element) == false)
		{
			// Placeholder that sends default(T) until a real getter is registered under this name.
			CreateDataDelegate<T>(dataName, () => default(T));
			element = dataDelegates[dataName];
		}

		// The receiver's T must match the provider's T for this name.
		var typedElement = element as DataProvider<T>;
		typedElement.AddReceiver(receiver);

		UpdateDataProviderCache();
	}

	public void Update()
	{
		// While suspended, no getter runs and no receiver is called.
		if (suspended)
		{
			return;
		}
		
		for (int i = 0; i < cachedDataProviders.Count; ++i)
		{
			var dataProvider = cachedDataProviders[i];
			dataProvider.Update();
		}
	}
}
