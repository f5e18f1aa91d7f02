/*
 * Keeps one multicast delegate for each event id. Subscribe and Unsubscribe combine with the
 * current delegate, which is null for a new id. Dispatch calls the subscribers in the order they
 * were added, and does nothing when none remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class GameEventManager : Singleton<GameEventManager>
{
	private Dictionary<GE, Action<Hashtable>> handlers = new Dictionary<GE, Action<Hashtable>>();

	public void Subscribe(GE e, Action<Hashtable> handler)
	{
		Action<Hashtable> current;
		handlers.TryGetValue(e, out current);
		handlers[e] = current + handler;
	}

	public void Unsubscribe(GE e, Action<Hashtable> handler)
	{
		Action<Hashtable> current;
		handlers.TryGetValue(e, out current);
		handlers[e] = current - handler;
	}

	/// <summary>
	/// Each subscriber of e gets args, which may be null.
	/// </summary>
	public void Dispatch(GE e, Hashtable args)
	{
		Action<Hashtable> handler;
		if (handlers.TryGetValue(e, out handler) && handler != null)
			handler(args);
	}
}
