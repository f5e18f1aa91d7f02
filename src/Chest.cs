using UnityEngine;
using DG.Tweening;

/// <summary>
/// Requires a child named "lid", which swings open about its own right axis.
/// </summary>
public class Chest : MonoBehaviour
{
    public void Open()
    {
        var lid = transform.FindChild("lid");
        Quaternion quat = lid.rotation * Quaternion.AngleAxis(-110f, Vector3.right);
        lid.DORotate(quat.eulerAngles, 0.3f);
    }
}
