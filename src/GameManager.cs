using UnityEngine;

public class GameManager : MonoBehaviour
{
    private void Awake()
    {
        QualitySettings.vSyncCount = 0;  // VSync must be disabled
        // Unity ignores this cap while vSyncCount is nonzero.
        Application.targetFrameRate = 60;
    }
    
}
