/*
 * Static helpers that spawn short-lived effect objects and tween UI or transforms. Each spawner
 * builds its object, starts its motion and arranges its own cleanup, so callers only get back the
 * GameObject.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class AnimLib
{
    public static GameObject CreateCoin(Vector3 position, Vector2 angleRange, Vector2 distRange)
    {
        var coin = Utils.MakeResObj<GameObject>("Floors/gold_coin");
        coin.transform.position = position;
        
        var rb = coin.GetComponent<Rigidbody>();
        rb.detectCollisions = false;
        rb.position = position;
        rb.rotation = Quaternion.Euler(0, UnityEngine.Random.value * 360, 0);
        // Horizontal speed is a random planar direction within angleRange scaled by a random
        // length in distRange, while vertical speed is separately 6 to 8 upward.
        var playVec = Utils.RandomPlanarDir(angleRange.x, angleRange.y) * UnityEngine.Random.Range(distRange.x, distRange.y);
        rb.velocity = new Vector3(playVec.x, UnityEngine.Random.Range(6f, 8f), playVec.z);
        rb.angularVelocity = new Vector3(UnityEngine.Random.Range(10f, 14f)*Utils.RandomSign(), UnityEngine.Random.Range(10f, 14f) * Utils.RandomSign(), UnityEngine.Random.Range(10f, 14f) * Utils.RandomSign());
        
        Singleton<FuncRunner>.Inst.Run(0.6f, delegate
        {
            // If the coin was destroyed before this callback runs, the Unity null check skips the
            // rest.
            if (!coin)
                return;
            coin.GetComponentInChildren<MeshRenderer>().enabled = false;
            coin.GetComponent<ParticleSystem>().Play();
            // Destruction waits startLifetime plus duration so the last particles can finish, e.g.
            // lifetime 1 and duration 0.5 keep the coin for 1.5 s after the burst starts.
            UnityEngine.Object.Destroy(coin, coin.GetComponent<ParticleSystem>().startLifetime + coin.GetComponent<ParticleSystem>().duration);
        });

        return coin;
    }

    public static GameObject CreateStartArrow(Transform parent, Vector3 position)
    {
        GameObject arrow = Utils.MakeResObj<GameObject>("Floors/arrow");
        arrow.transform.SetParent(parent);
        arrow.transform.position = position;
        // The arrow starts at double scale, and the tweens below pulse it between 1.6 and 2.2 and
        // end at 0, each step taking 0.5 s.
        arrow.transform.localScale *= 2;

        Utils.Make(DOTween.Sequence(), arrow.transform.DOScale(1.6f, 0.5f), arrow.transform.DOScale(2f, 0.5f), arrow.transform.DOScale(1.6f, 0.5f), arrow.transform.DOScale(2.2f, 0.5f), arrow.transform.DOScale(0f, 0.5f)).OnComplete(delegate 
        {
            UnityEngine.Object.Destroy(arrow);
        });
        
        return arrow;
    }

    public static GameObject CreateCubicWave(Transform parent, Vector3 position)
    {
        var wave = GameObject.Instantiate(Singleton<ResKeeper>.Inst.BarWave);
        wave.transform.position = position;
        wave.GetComponent<BarWave>().Animate();
        return wave;
    }

    public static void FlyIn(GameObject o, float duration, Vector2 deltaVec, Action done = null, Ease ease = Ease.Linear)
    {
        var rt = o.GetComponent<RectTransform>();
        var origPos = rt.anchoredPosition;
        // The object jumps to the offset first and tweens back, so it ends at its laid-out
        // position; deltaVec (0, 300) slides it down 300 units into place.
        rt.anchoredPosition = origPos + deltaVec;
        rt.DOAnchorPos(origPos, duration).SetEase(ease).OnComplete(delegate {
            if (done != null)
            {
                done();
            }
        });
    }

    public static void FlyOut(GameObject o, float duration, Vector2 deltaVec, Action done = null, Ease ease = Ease.Linear)
    {
        var rt = o.GetComponent<RectTransform>();
        var origPos = rt.anchoredPosition;
       
        // Unlike FlyIn, the position is not restored afterward, so the object stays at origPos +
        // deltaVec.
        rt.DOAnchorPos(origPos + deltaVec, duration).SetEase(ease).OnComplete(delegate {
            if (done != null)
            {
                done();
            }
        });
    }

    public static void ScaleIn(Transform t, float duration, Ease ease = Ease.Linear)
    {
        var orig = t.localScale;
        t.localScale = Vector3.zero;
        t.DOScale(orig, duration).SetEase(ease);
    }
}
