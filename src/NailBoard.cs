using UnityEngine;

/// <summary>
/// Shows either the crushed or the raised nails. Requires children named "crushed" and "raised".
/// </summary>
public class NailBoard : MonoBehaviour
{
    public void SetCrushed(bool crushed)
    {
        transform.FindChild("crushed").gameObject.SetActive(crushed);
        transform.FindChild("raised").gameObject.SetActive(!crushed);
    }
}
