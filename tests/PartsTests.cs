/*
 * Tests for the game's support parts. Every fact but the FSM one starts with Engine.Reset, then
 * builds objects or fetches singletons and advances time with Engine.Step or Play.Seconds.
 * Play.Seconds steps ceil(s × 30) frames, so 0.5 s is 15 frames. Checks read only what can be seen
 * from outside: active flags, parents, transform values, audio source flags, localized text and
 * GUI labels. Assert.False and Assert.True on an object pass or fail by whether it has been
 * destroyed.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartsTests
{
	[Fact]
	public void PoolPrewarmsAndRecycles()
	{
		Engine.Reset();
		var pool = Singleton<MapPoolManager>.Inst;
		Engine.Step();
		// Prewarming happens during the first frame. The bound 13 × 400 + 5 × 100 + 2 × 20 = 5740
		// is a floor on the pool's children, so any count above it still passes.
		Assert.True(pool.transform.childCount >= 13 * 400 + 5 * 100 + 2 * 20);
		var key = pool.Get("key");
		Assert.True(key.activeSelf);
		Assert.Equal("key", key.GetComponent<PrefabRoot>().poolKey);
		// Once recycled, the object is inactive, and the next Get for the same key must hand back
		// that very instance rather than a new one.
		pool.PoolDestroy(key);
		Assert.False(key.activeSelf);
		Assert.Same(key, pool.Get("key"));
	}

	[Fact]
	public void PoolDestroyRecyclesPooledChildrenAndDestroysTheRest()
	{
		Engine.Reset();
		var pool = Singleton<MapPoolManager>.Inst;
		var holder = new GameObject("holder");
		var key = pool.Get("key");
		key.transform.SetParent(holder.transform);
		var stray = new GameObject("stray").AddComponent<PrefabRoot>();
		stray.transform.SetParent(holder.transform);
		pool.PoolDestroy(holder);
		// The pooled child goes back under the pool at once, before any frame passes, and is ready
		// to be handed out again.
		Assert.Same(pool.transform, key.transform.parent);
		Assert.Same(key, pool.Get("key"));
		// The holder and the non-pooled stray are only checked after a frame, so destruction that
		// is deferred to the frame's end still passes.
		Engine.Step();
		Assert.False(holder);
		Assert.False(stray);
		Assert.True(key);
	}

	static AudioManager Audio()
	{
		Engine.Reset();
		// Reading Inst makes the GameManager exist before the AudioManager is fetched; ToString
		// only gives the expression a use.
		Singleton<GameManager>.Inst.ToString();
		return Singleton<AudioManager>.Inst;
	}

	[Fact]
	public void EffectsShareAPoolThatGrowsWhenBusy()
	{
		var audio = Audio();
		audio.soundVolume = 0.5f;
		var clip = Resources.Load<AudioClip>("Sound/CubeStep");
		// All 21 plays happen in the same frame, so the shared pool must grow to 21 sources that
		// are playing at once.
		for (int i = 0; i < 21; i++)
			audio.Play(clip);
		var sources = new List<AudioSource>();
		audio.GetComponentsInChildren(true, sources);
		// bgSource carries the music (see the next test) and is not one of the effect sources
		// being counted.
		sources.Remove(audio.bgSource);
		Assert.Equal(21, sources.Count);
		Assert.All(sources, s => Assert.True(s.isPlaying && s.volume == 0.5f));
		Singleton<PlayerData>.Inst.sound = false;
		// 40 frames is about 1.33 s, which lets the earlier plays end. With sound off, the new
		// Play must leave every source idle.
		Engine.Step(40);
		audio.Play(clip);
		Assert.DoesNotContain(sources, s => s.isPlaying);
	}

	[Fact]
	public void MusicStopsWhenOffAndGlidesPitch()
	{
		var audio = Audio();
		audio.StartMusic();
		audio.SetMusicPitch(2f);
		Engine.Step(5);
		// After 5 frames the pitch lies strictly between its start and the target, so it glides
		// rather than jumping. By frame 40 it must equal 2 exactly.
		Assert.InRange(audio.bgSource.pitch, 1.1f, 1.9f);
		Engine.Step(35);
		Assert.Equal(2f, audio.bgSource.pitch);
		// Past the clip's length: the music loops.
		Assert.True(audio.bgSource.isPlaying);
		Singleton<PlayerData>.Inst.music = false;
		// The music stops within one frame of the setting being turned off.
		Engine.Step();
		Assert.False(audio.bgSource.isPlaying);
	}

	[Fact]
	public void CoinPopsThenBursts()
	{
		Engine.Reset();
		var coin = AnimLib.CreateCoin(Vector3.zero, new Vector2(0f, 360f), new Vector2(3f, 4f));
		// The coin must start with an upward velocity between 6 and 8.
		Assert.InRange(coin.GetComponent<Rigidbody>().velocity.y, 6f, 8f);
		// By 0.7 s (21 frames) the mesh is hidden and the particle burst is playing. One
		// startLifetime plus duration later, the whole coin object is gone.
		Play.Seconds(0.7f);
		Assert.False(coin.GetComponentInChildren<MeshRenderer>().enabled);
		var particles = coin.GetComponent<ParticleSystem>();
		Assert.True(particles.isPlaying);
		Play.Seconds(particles.startLifetime + particles.duration);
		Assert.False(coin);
	}

	[Fact]
	public void StartArrowPulsesThenGoes()
	{
		Engine.Reset();
		var arrow = AnimLib.CreateStartArrow(new GameObject("ui").transform, Vector3.zero);
		Assert.Equal(2f, arrow.transform.localScale.x);
		Play.Seconds(0.5f);
		// The arrow starts at scale 2 and reads 1.6 to two decimals after 15 frames. 2.1 s more
		// and it is destroyed.
		Assert.Equal(1.6f, arrow.transform.localScale.x, 2);
		Play.Seconds(2.1f);
		Assert.False(arrow);
	}

	[Fact]
	public void CubicWaveGrowsThenGoes()
	{
		Engine.Reset();
		// With a null parent, the wave's world position equals the point passed in.
		var wave = AnimLib.CreateCubicWave(null, new Vector3(3f, 0f, 4f));
		Assert.Equal(new Vector3(3f, 0f, 4f), wave.transform.position);
		Play.Seconds(0.3f);
		Assert.True(wave.transform.localScale.x > 0f);
		Play.Seconds(0.3f);
		Assert.False(wave);
	}

	[Fact]
	public void PanelsFlyAndScale()
	{
		Engine.Reset();
		var panel = new GameObject("panel");
		var rt = panel.AddComponent<RectTransform>();
		rt.anchoredPosition = new Vector2(10f, 20f);
		bool done = false;
		AnimLib.FlyIn(panel, 1f, new Vector2(0f, -500f), () => done = true);
		// FlyIn jumps to the offset at once, (10, 20) + (0, −500) = (10, −480), then eases back to
		// (10, 20) and runs the callback within 1.1 s.
		Assert.Equal(new Vector2(10f, -480f), rt.anchoredPosition);
		Play.Seconds(1.1f);
		Assert.True(done);
		Assert.Equal(new Vector2(10f, 20f), rt.anchoredPosition);
		AnimLib.FlyOut(panel, 0.5f, new Vector2(300f, 0f), null, DG.Tweening.Ease.Linear);
		// FlyOut and ScaleIn run together on one panel. Within 0.6 s the panel ends at (10 + 300,
		// 20) and its scale goes from zero to one.
		AnimLib.ScaleIn(rt, 0.5f, DG.Tweening.Ease.Linear);
		Assert.Equal(Vector3.zero, rt.localScale);
		Play.Seconds(0.6f);
		Assert.Equal(new Vector2(310f, 20f), rt.anchoredPosition);
		Assert.Equal(Vector3.one, rt.localScale);
	}

	class ScoreParams : RegisterGlobalParameters
	{
		public override string GetParameterValue(string name)
		{
			// Only SCORE gets a value; every other name gives null.
			return name == "SCORE" ? "7" : null;
		}
	}

	[Fact]
	public void LanguageFollowsSetLanguageIntoDropdowns()
	{
		Engine.Reset();
		var menu = new GameObject("menu");
		var dropdown = menu.AddComponent<Dropdown>();
		var localize = menu.AddComponent<LocalizeDropdown>();
		localize._Terms.AddRange(new[] { "English", "Korean" });
		// The terms become the dropdown's options on the first frame. Switching to Korean then
		// re-localizes the same two options in place.
		Engine.Step();
		Assert.Equal("English", dropdown.options[0].text);
		var set = menu.AddComponent<SetLanguage>();
		set._Language = "Korean";
		set.ApplyLanguage();
		Assert.Equal("Korean", LocalizationManager.CurrentLanguage);
		Assert.Equal("영어", dropdown.options[0].text);
		Assert.Equal(2, dropdown.options.Count);
		set._Language = "Klingon";
		// An unknown language name leaves CurrentLanguage as it was.
		set.ApplyLanguage();
		Assert.Equal("Korean", LocalizationManager.CurrentLanguage);
	}

	[Fact]
	public void GlobalParametersFillTerms()
	{
		Engine.Reset();
		var holder = new GameObject("params").AddComponent<ScoreParams>();
		Assert.Equal("Score: 7", ScriptLocalization.Get("Score"));
		holder.enabled = false;
		// Once the component is disabled, its parameter is no longer looked up, so the {[SCORE]}
		// placeholder stays as written.
		Assert.Equal("Score: {[SCORE]}", ScriptLocalization.Get("Score"));
	}

	[Fact]
	public void FpsOverlayShowsFrameTime()
	{
		Engine.Reset();
		var cam = new GameObject("camera");
		cam.AddComponent<Camera>();
		cam.AddComponent<FPS>();
		// 60 frames at a fixed step of 1/30 s give 33.3 ms per frame, or 30 fps, and that label
		// must appear in GUI.labels.
		Engine.Step(60);
		Assert.Contains("33.3 ms (30 fps)", GUI.labels);
	}

	[Fact]
	public void ShockwaveCentersOnItsObject()
	{
		Engine.Reset();
		var cam = new GameObject("camera");
		cam.AddComponent<Camera>();
		var distortion = cam.AddComponent<WaveDistortion>();
		distortion.mat = new Material();
		var wave = new GameObject("wave").AddComponent<Shockwave>();
		wave.mat = new Material();
		wave.transform.position = new Vector3(0f, 0f, 10f);
		// The point (0, 0, 10) lies straight ahead of a camera at the origin, so its screen
		// position, and so _CenterUV, is (0.5, 0.5) to three decimals.
		Engine.Step();
		var uv = wave.mat.GetVector("_CenterUV");
		Assert.Equal(0.5f, uv.x, 3);
		Assert.Equal(0.5f, uv.y, 3);
	}

	[Fact]
	public void MovementPreviewRollsEachCubeInTurn()
	{
		Engine.Reset();
		new GameObject("preview").AddComponent<PlayAllCubeMovements>();
		// After 5.1 s a TestRoll exists without a Cube and turns every frame. Five seconds later
		// that first one is gone and another TestRoll has taken its place.
		Play.Seconds(5.1f);
		var first = Object.FindObjectOfType<TestRoll>();
		Assert.Null(first.GetComponent<Cube>());
		var rot = first.transform.rotation;
		Engine.Step();
		Assert.NotEqual(rot, first.transform.rotation);
		Play.Seconds(5f);
		Assert.False(first);
		Assert.NotNull(Object.FindObjectOfType<TestRoll>());
	}

	[Fact]
	public void EditorPreviewShowsTheWholeMapAndClears()
	{
		Engine.Reset();
		var map = new GameObject("map").AddComponent<Map>();
		map.InEditorInit();
		int rows = 0;
		// Rows are counted by walking up column 0 until the indexer gives null. The test expects
		// 12 children for each row.
		while (map[new IntVec2(0, rows)] != null)
			rows++;
		Assert.Equal(12 * rows, map.transform.childCount);
		map.InEditorClear();
		Assert.Equal(0, map.transform.childCount);
	}

	class Ping : FSM<List<string>>.State
	{
		public override FSM<List<string>>.State Enter(List<string> log) { log.Add("ping"); return new Pong(); }
		public override void Exit(List<string> log) { log.Add("ping exit"); }
	}

	class Pong : FSM<List<string>>.State
	{
		public override FSM<List<string>>.State Enter(List<string> log) { log.Add("pong"); return null; }
		public override FSM<List<string>>.State Update(List<string> log) { log.Add("pong update"); return null; }
		public override void Exit(List<string> log) { log.Add("pong exit"); }
	}

	[Fact]
	public void FsmChainsHandoversAndStopsWithoutExit()
	{
		var log = new List<string>();
		var fsm = new FSM<List<string>>();
		fsm.Run(log, new Ping());
		fsm.Update(log);
		Assert.IsType<Pong>(fsm.runningState);
		// Ping's Enter hands over to Pong, so Ping exits and Pong enters before Pong's update is
		// logged. Stop drops Pong without calling its Exit, and the Update after it logs nothing.
		fsm.Stop();
		fsm.Update(log);
		Assert.Null(fsm.runningState);
		Assert.Equal(new[] { "ping", "ping exit", "pong", "pong update" }, log);
	}

	[Fact]
	public void DataHolderValueTravelsWithCopies()
	{
		Engine.Reset();
		var holder = new GameObject("holder").AddComponent<DataHolder>();
		holder.data = 2.5f;
		// The clone made by Instantiate carries the original's data value.
		Assert.Equal(2.5f, Object.Instantiate(holder.gameObject).GetComponent<DataHolder>().data);
	}
}
