using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs an action after a delay, on a coroutine of this object.
/// </summary>
public class FuncRunner : Singleton<FuncRunner>
{
	public void Run(float delay, Action action, object unused = null)
	{
		StartCoroutine(RunAfter(delay, action));
	}

	IEnumerator RunAfter(float delay, Action action)
	{
		yield return new WaitForSeconds(delay);
		action();
	}
}
