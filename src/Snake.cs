using UnityEngine;

/// <summary>
/// Slithers along its facing for 8 s with its tail one tile behind, then goes with the tail. A
/// bullet on the PlayerBullet layer kills it.
/// </summary>
public class Snake : Actor
{
    private float speed = 1.5f;
    private float timer = 0f;
    private float moveDuration = 8f;
    private bool moving = false;
    private Map map;
    private Transform tail;

    void Awake()
    {
        // Found here, since Map.CreateSnake moves the tail out to the map right after.
        tail = transform.FindChild("snake_tail");
    }

    public void Init(Map map)
    {
        this.map = map;
        timer = 0f;
        moving = true;
    }

    void Update()
    {
        if (!moving)
            return;

        timer += Time.deltaTime;
        transform.position += transform.forward * speed * Time.deltaTime;
        if (tail)
        {
            tail.position = transform.position - transform.forward * 1f;
            tail.rotation = transform.rotation;
        }

        if (timer > moveDuration)
        {
            Die();
        }
    }

    public void Die()
    {
        moving = false;
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // The tail is a child of the map, so it would outlive the head otherwise.
        if (tail)
        {
            Destroy(tail.gameObject);
        }
        tail = null;
    }

    void OnTriggerEnter(Collider col)
    {
        if (BulletStraight.IsPlayerBullet(col.gameObject))
        {
            Die();
        }
    }
}
