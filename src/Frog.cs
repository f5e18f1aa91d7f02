using UnityEngine;
using DG.Tweening;

/// <summary>
/// Hops along its facing at speed for 8 s and then removes itself, as Bee does. A rained frog
/// first drops to the ground and only then starts. A bullet on the PlayerBullet layer kills it.
/// </summary>
public class Frog : Actor
{
    private enum State
    {
        Idle,
        Falling,
        Moving,
    }

    public float speed;
    private float timer = 0f;
    private float moveDuration = 8f;
    private Map map;
    private State state = State.Idle;

    public void Init(Map map)
    {
        this.map = map;
        timer = 0f;
        state = State.Moving;
    }

    /// <summary>
    /// Call after Init. The frog falls from the sky point to y 0 in 0.6 s before it moves.
    /// </summary>
    public void StartWithRain(Vector3 from)
    {
        state = State.Falling;
        transform.position = from;
        transform.DOMoveY(0f, 0.6f).SetEase(Ease.Linear).OnComplete(() => {
            timer = 0f;
            state = State.Moving;
        });
    }

    void Update()
    {
        if (state == State.Moving)
        {
            timer += Time.deltaTime;
            transform.position += transform.forward * speed * Time.deltaTime;

            if (timer > moveDuration)
            {
                Destroy(gameObject);
            }
        }
    }

    public void Die()
    {
        Destroy(gameObject);
    }

    void OnTriggerEnter(Collider col)
    {
        if (BulletStraight.IsPlayerBullet(col.gameObject))
        {
            Die();
        }
    }
}
