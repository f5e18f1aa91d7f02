using UnityEngine;

/// <summary>
/// Flies straight at speed and removes itself after range tiles. Its layer tells whose bullet it
/// is: "PlayerBullet" kills creatures, any other layer kills cubes.
/// </summary>
public class BulletStraight : MonoBehaviour
{
    private Vector3 direction;
    private float speed;
    private int range;
    private float travelled = 0f;
    private bool flying = false;

    public static bool IsPlayerBullet(GameObject o)
    {
        return o.GetComponent<BulletStraight>() && o.layer == LayerMask.NameToLayer("PlayerBullet");
    }

    public void Init(Vector3 position, Vector3 direction, float speed, int range, string layerName)
    {
        gameObject.layer = LayerMask.NameToLayer(layerName);
        transform.position = position;
        this.direction = direction.normalized;
        this.speed = speed;
        this.range = range;
        travelled = 0f;
        flying = true;
    }

    void Update()
    {
        if (!flying)
            return;

        transform.position += direction * speed * Time.deltaTime;
        travelled += speed * Time.deltaTime;
        if (travelled >= range)
        {
            flying = false;
            Destroy(gameObject);
        }
    }
}
