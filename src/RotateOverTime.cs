using UnityEngine;

public class RotateOverTime : MonoBehaviour
{
    public Vector3 Rotation;
    
    // Update is called once per frame
    private void Update()
    {
        // Rotation is Euler degrees per second, applied about local axes.
        Quaternion deltaRotation = Quaternion.Euler(Rotation * Time.deltaTime);
        transform.rotation *= deltaRotation;
    }
}
