using UnityEngine;
using DG.Tweening;

/// <summary>
/// Grows out from nothing over 0.5 s and then removes itself.
/// </summary>
public class BarWave : MonoBehaviour
{
    public void Animate()
    {
        transform.localScale = Vector3.zero;
        transform.DOScale(Vector3.one * 3f, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
            Destroy(gameObject);
        });
    }
}
