using UnityEngine;
using DG.Tweening;

/// <summary>
/// Shakes for 1 s as an alert, then charges along its facing (Map turns it south, at the chain)
/// and goes once it is 20 units behind the leader, when there is no leader, or after 30 s. Its
/// touch kills cubes (Cube.OnTriggerEnter).
/// </summary>
public class BunnyKing : MonoBehaviour
{
    private float speed = 6f;
    private float timer = 0f;
    private float maxDuration = 30f;
    private bool charging = false;
    private Map map;

    public void Init(Map map)
    {
        this.map = map;
    }

    public void StartWithAlert()
    {
        transform.DOShakePosition(1f, 0.3f).OnComplete(() => {
            timer = 0f;
            charging = true;
        });
    }

    void Update()
    {
        if (!charging)
            return;

        timer += Time.deltaTime;
        transform.position += transform.forward * speed * Time.deltaTime;

        var leader = CubeController.Inst.leaderCube;
        if (!leader || transform.position.z < leader.transform.position.z - 20f || timer > maxDuration)
        {
            charging = false;
            Destroy(gameObject);
        }
    }
}
