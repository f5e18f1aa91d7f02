/*
 * Rotating pickup that grants a CubeSkill for a fixed time. After FollowLeaderAsStatus it follows
 * the leader cube and counts down from the duration set in Init. It blinks near the end and
 * expires when time runs out or the leader is gone. ForceExpire raises OnBoosterExpired and
 * destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MovementEffects;

public enum BoosterType
{
    Trample,
    Axe,
}

public class Booster : MonoBehaviour
{
    public BoosterType boosterType;
    private bool statusMode;
    private float timer = 0;
    private IEnumerator<float> blinkingCoro;

    /// <summary>
    /// The empty default handler lets the event be raised with no subscribers.
    /// </summary>
    public event Action OnBoosterExpired = delegate { };

    public CubeSkill boosterSkill { get; set; }
    public float duration { get; set; }
    /// <summary>
    /// With the duration of 7 from Init, blinking starts after 4.69 s.
    /// </summary>
    private readonly float critRatio = 0.67f;

    public void Init()
    {
        if (boosterType == BoosterType.Axe)
        {
            boosterSkill = CubeSkill.TreeStomper;
        }
        if (boosterType == BoosterType.Trample)
        {
            boosterSkill = CubeSkill.BridgeBuilder;
        }
        this.duration = 7;
        this.timer = 0;
    }

    public void AnimateBlinkFade()
    {
        // This guard stops LateUpdate, which calls this every frame late in the countdown, from
        // starting a second blink loop.
        if (blinkingCoro != null)
            return;

        blinkingCoro = Timing.RunCoroutine(BlinkFade());
    }
    
    IEnumerator<float> BlinkFade()
    {
        // Toggles the renderer every 0.1 s with no end; only KillCoroutines in ForceExpire stops
        // it.
        for(var mr = GetComponentInChildren<MeshRenderer>(true);;)
        {
            mr.enabled = !mr.enabled;
            yield return Timing.WaitForSeconds(0.1f);
        }
    }

    public void ForceExpire()
    {
        Timing.KillCoroutines(blinkingCoro);
        OnBoosterExpired();
        Destroy(gameObject);
    }

    public void FollowLeaderAsStatus(Cube self)
    {
        statusMode = true;
        // The collider is turned off so the status copy no longer registers contacts.
        this.GetComponent<Collider>().enabled = false;
    }

    void LateUpdate()
    {
        var cube = Singleton<CubeController>.Inst.leaderCube;

        if(!cube)
        {
            if(statusMode)
            {
                ForceExpire();
            }
            return;
        }

        if(statusMode)
        {
            timer += Time.deltaTime;
            if (timer >= duration)
            {
                ForceExpire();
            }
            else
            {
                // On 67% of playtime, make blink-fade
                if(timer > duration * critRatio)
                {
                    AnimateBlinkFade();
                }
                transform.position = Vector3.Lerp(transform.position, cube.transform.position, 0.7f).withY(1.8f);
                transform.Rotate(Vector3.up, Time.deltaTime * 160);
            }
        }
        else
        {
            transform.Rotate(Vector3.up, Time.deltaTime * 160);
        }
    }
}
