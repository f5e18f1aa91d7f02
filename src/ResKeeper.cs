/*
 * Loads shared prefabs and sound clips from Resources once, in Awake, and holds them in public
 * fields. A clip is loaded from Sound/ plus each resId in CubeSpec.table, so every cube in the
 * table gets an entry. A resource that cannot be found leaves its entry null.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared prefabs and clips, loaded from Resources in Awake.
/// </summary>
public class ResKeeper : Singleton<ResKeeper>
{
	public GameObject BarWave;
	public GameObject BeeDeathParticle;
	public GameObject SpawnParticle;
	public AudioClip CubeStepClip;
	public AudioClip CubePickupClip;
	public Dictionary<string, AudioClip> CubeAudioClipTable = new Dictionary<string, AudioClip>();

	void Awake()
	{
		BarWave = Resources.Load<GameObject>("BarWave");
		BeeDeathParticle = Resources.Load<GameObject>("BeeDeathParticle");
		SpawnParticle = Resources.Load<GameObject>("SpawnParticle");
		CubeStepClip = Resources.Load<AudioClip>("Sound/CubeStep");
		CubePickupClip = Resources.Load<AudioClip>("Sound/CubePickup");
		foreach (var resId in CubeSpec.table.Keys)
			CubeAudioClipTable[resId] = Resources.Load<AudioClip>("Sound/" + resId);
	}
}
