namespace Wellezo.Poker.UI.Loyalty
{
using UnityEngine;
using Wellezo.Casino.Unity;

/// <summary>
/// Turns a loyalty badge around several axes at once, at degreesPerSecond on each axis, from the
/// moment StartRotating is called.
/// </summary>
public class RotateOverMultipleAxis : Behavior
{
    [SerializeField]
    private Vector3 degreesPerSecond = new Vector3(0f, 45f, 0f);

    private bool isRotating;
    private Vector3 angles;

    public void StartRotating()
    {
        angles = transform.localEulerAngles;
        isRotating = true;
    }

    public void StopRotating()
    {
        isRotating = false;
    }

    private void Update()
    {
        if (!isRotating)
        {
            return;
        }

        angles += degreesPerSecond * Time.deltaTime;
        angles = new Vector3(angles.x % 360f, angles.y % 360f, angles.z % 360f);
        transform.localRotation = Quaternion.Euler(angles);
    }
}
}
