using System;

/// <summary>
/// Something that calls a handler on each of its events, such as UnityEvents.UpdateEventSubscriber
/// calling it every frame.
/// </summary>
public interface IEventSubscriber
{
	void Subscribe(Action handler);
}
