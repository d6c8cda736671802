using UnityEngine;

/// <summary>
/// The image effect that greys out what it sits on while it is enabled (a locked lake's icon on the globe).
/// </summary>
public class SaturationBrightnessContrast : MonoBehaviour
{
}
