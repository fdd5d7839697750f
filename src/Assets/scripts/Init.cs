using UnityEngine;

// The start of the Unity side: sits on the scene's camera.
public class Init : MonoBehaviour
{
    public static GameObject cameraGO = null;

    void Awake( )
    {
        cameraGO = gameObject;
    }
}
