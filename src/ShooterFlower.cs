using UnityEngine;

/// <summary>
/// Every 2 s, while the leader is south of it within 10 rows and 5 columns, it shoots a seed
/// south on the EnemyBullet layer. A bullet on the PlayerBullet layer kills it.
/// </summary>
public class ShooterFlower : Actor
{
    private float shootInterval = 2f;
    private float timer = 0f;
    private Map map;

    public void Init(Map map)
    {
        this.map = map;
        timer = 0f;
    }

    void Update()
    {
        if (map == null)
            return;

        timer += Time.deltaTime;
        if (timer < shootInterval)
            return;
        timer -= shootInterval;

        var leader = CubeController.Inst.leaderCube;
        if (!leader)
            return;

        var dx = leader.transform.position.x - transform.position.x;
        var dz = transform.position.z - leader.transform.position.z;
        if (dx >= -5f && dx <= 5f && dz > 0f && dz <= 10f)
        {
            var o = Utils.MakeResObj<GameObject>("Floors/bullet_seed");
            o.transform.SetParent(map.transform, false);
            o.GetComponent<BulletStraight>().Init(transform.position.withY(0.5f), Vector3.back, 5f, 8, "EnemyBullet");
        }
    }

    public void Die()
    {
        map[transform.position.RoundToInt()].tileType = TileType.FLOOR;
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
