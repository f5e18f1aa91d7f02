/*
 * Plays sound effects through a pool of AudioSources on this object that grows on demand, and
 * drives a separate background source whose pitch glides toward a target. Both volumes start from
 * the PlayerData sound and music flags. The sound flag is rechecked on every Play and the music
 * flag every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AudioManager : Singleton<AudioManager>
{
    private List<AudioSource> srcPool = new List<AudioSource>();

    private float _soundVolume = 1f;
    public float soundVolume
    {
        get { return _soundVolume; }
        set
        {
            _soundVolume = value;
            // Pushes the new volume to every pooled source, including ones already playing.
            for(int i=0;i<srcPool.Count;i++)
            {
                srcPool[i].volume = _soundVolume;
            }
        }
    }

    private float _musicVolume = 1f;
    public float musicVolume
    {
        get { return _musicVolume; }
        set
        {
            _musicVolume = value;
            bgSource.volume = _musicVolume;
        }
    }

    void Awake()
    {
        soundVolume = Singleton<PlayerData>.Inst.sound?1:0;
        musicVolume = Singleton<PlayerData>.Inst.music?1:0;

        for(int i=0;i<20;i++)
        {
            srcPool.Add(gameObject.AddComponent<AudioSource>());
        }
    }

    public void RandomPlay(params AudioClip[] clips)
    {
        float pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        // Integer Random.Range excludes the upper bound, so idx is a valid index, but an empty
        // clips array throws here.
        int idx = UnityEngine.Random.Range(0, clips.Length);
        AudioClip clip = clips[idx];
        Play(clip, pitch);
    }

    public void Play(AudioClip clip, float pitch = 1)
    {
        if (!Singleton<PlayerData>.Inst.sound)
            return;

		AudioSource src = null;
        for (int i = 0; i < srcPool.Count;i++ )
        {
            if(!srcPool[i].isPlaying)
            {
                src = srcPool[i];
				break;
            }
        }

        // When all sources are busy, the pool grows by one and keeps that source for later reuse.
        if(src == null)
        {
            src = gameObject.AddComponent<AudioSource>();
            srcPool.Add(src);
        }

		src.pitch = pitch;
		src.volume = soundVolume;
		src.clip = clip;
		src.Play();
    }

    public AudioSource bgSource;
    private float srcPitch = 1;
    private float dstPitch = 1;
    private float bgmLerpTimer;
    private const float srcBgmPitchTime = 0.3f;
    public void Update()
    {
        // Mathf.Lerp clamps t, so the pitch moves over 0.3 s and then holds; going from 1 to 1.5
        // it is 1.25 at 0.15 s.
        bgSource.pitch = Mathf.Lerp(srcPitch, dstPitch, bgmLerpTimer / srcBgmPitchTime);
        bgmLerpTimer += Time.deltaTime;

        if(!Singleton<PlayerData>.Inst.music)
        {
            if(bgSource.isPlaying)
            {
                bgSource.Stop();
            }
        }
    }

    public void StartMusic()
    {
        if (Singleton<PlayerData>.Inst.music)
            bgSource.Play();
    }

    public void StopMusic()
    {
        bgSource.Stop();
    }

    public void SetMusicPitch(float pitch)
    {
        // The glide starts from the previous target, not from the pitch currently heard.
        srcPitch = dstPitch;
        dstPitch = pitch;
        bgmLerpTimer = 0;
    }
}
