using System.Collections.Generic;

public delegate void Callback();

/// <summary>
/// Named broadcasts: every listener added under a name is called when that name is broadcast.
/// </summary>
public static class Messenger
{
	private static Dictionary<string, Callback> listeners = new Dictionary<string, Callback>();

	public static void AddListener(string eventType, Callback handler)
	{
		Callback existing;
		listeners.TryGetValue(eventType, out existing);
		listeners[eventType] = existing + handler;
	}

	public static void Broadcast(string eventType)
	{
		Callback handlers;
		if (listeners.TryGetValue(eventType, out handlers) && handlers != null)
		{
			handlers();
		}
	}
}
