using UnityEngine;

/// <summary>
/// Rolls the cube model over and over in place, toward the facing it has at Start, one quarter
/// turn per Cube.baseRollTime, as Cube rolls.
/// </summary>
public class TestRoll : MonoBehaviour
{
    private Quaternion startRot;
    private Vector3 axis;
    private float angle = 0f;

    void Start()
    {
        startRot = transform.rotation;
        // The top rolls toward the facing, as Cube's roll does.
        axis = Vector3.Cross(Vector3.up, transform.forward);
    }

    void Update()
    {
        angle = (angle + 90f * Time.deltaTime / Cube.baseRollTime) % 360f;
        transform.rotation = Quaternion.AngleAxis(angle, axis) * startRot;
    }
}
