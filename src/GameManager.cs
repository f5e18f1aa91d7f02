using System.Collections;
using UnityEngine;

/// <summary>
/// The start: makes what a scene would hold (the map with its two sea planes, the audio manager),
/// runs sessions and counts their score, coins and keys.
/// </summary>
public class GameManager : Singleton<GameManager>
{
	public class Session
	{
		public int keyCount;
		public int score;
		public int coins;
		public bool over;
	}

	public Session session;
	public Map map;

	void Awake()
	{
		// The sea planes stay outside the map, since Map.Clear destroys every child of the map.
		map = new GameObject("Map").AddComponent<Map>();
		map.sea1 = new GameObject("sea1");
		map.sea2 = new GameObject("sea2");
		map.sea1.transform.SetParent(transform);
		map.sea2.transform.SetParent(transform);

		// AudioManager's Awake needs bgSource, so it is set while the object is still inactive.
		var audioObj = new GameObject("AudioManager");
		audioObj.SetActive(false);
		var audio = audioObj.AddComponent<AudioManager>();
		audio.bgSource = audioObj.AddComponent<AudioSource>();
		audio.bgSource.clip = Resources.Load<AudioClip>("Sound/Music");
		audio.bgSource.loop = true;
		audioObj.SetActive(true);

		var events = Singleton<GameEventManager>.Inst;
		events.Subscribe(GE.AddScore, args => session.score++);
		events.Subscribe(GE.ChangeCoin, args => session.coins += (int)args["deltaCount"]);
	}

	public void StartGameSession(string resId)
	{
		session = new Session();
		map.Clear();
		map.Init();

		var cube = Utils.MakeResObj<GameObject>("Cubes/" + resId).GetComponent<Cube>();
		cube.transform.SetParent(map.transform);
		cube.Init(map, CubeSpec.table[resId]);
		CubeController.Inst.Init(map, cube);
		Singleton<AudioManager>.Inst.StartMusic();
	}

	public void EndGameSession(string cubeResId, IntVec2 nextSpawn, bool flag)
	{
		session.over = true;
		Singleton<PlayerData>.Inst.effectiveGameCount.val++;
		Singleton<AudioManager>.Inst.StopMusic();
		Debug.Log("Game over with " + cubeResId + ": score " + session.score + ", coins " + session.coins
			+ ", next spawn " + nextSpawn);
	}
}
