using UnityEngine;

/// <summary>
/// Sits on the main camera and follows the leader from behind and above, looking at it.
/// </summary>
public class GameCamera : Singleton<GameCamera>
{
    private Vector3 offset = new Vector3(0f, 10f, -6f);

    void Awake()
    {
        if (!GetComponent<Camera>())
            gameObject.AddComponent<Camera>();
    }

    public void FocusOnPlayer()
    {
        var leader = CubeController.Inst.leaderCube;
        if (!leader)
            return;

        transform.position = leader.transform.position + offset;
        transform.rotation = Quaternion.LookRotation(leader.transform.position - transform.position);
    }

    void LateUpdate()
    {
        FocusOnPlayer();
    }
}
