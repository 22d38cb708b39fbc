using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class VictoryScreen : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private GameObject victoryPanel;
    [SerializeField] private TextMeshProUGUI victoryText;
    [SerializeField] private Button restartButton;
    [SerializeField] private Button quitButton;
    
    [Header("Settings")]
    [SerializeField] private string victoryMessage = "VICTORY!";
    [SerializeField] private float delayBeforeShow = 5f; // Waiting time for cinematic before showing UI
    
    private static VictoryScreen instance;
    private static int enemiesKilled = 0;
    private static int totalEnemies = 0;
    private static bool isVictoryTriggered = false;

    private void Awake()
    {
        // Singleton
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Hide victory panel at start
        if (victoryPanel != null)
        {
            victoryPanel.SetActive(false);
        }

        // Setup button listeners
        if (restartButton != null)
        {
            restartButton.onClick.AddListener(RestartGame);
        }

        if (quitButton != null)
        {
            quitButton.onClick.AddListener(QuitGame);
        }
    }

    private void Start()
    {
        // Count total enemies in scene
        totalEnemies = FindObjectsByType<EnemyAI>(FindObjectsSortMode.None).Length;
        enemiesKilled = 0;
        isVictoryTriggered = false;
        Debug.Log($"<color=cyan>🎯 Total enemies in scene: {totalEnemies}</color>");
    }

    private void OnDestroy()
    {
        if (restartButton != null)
        {
            restartButton.onClick.RemoveListener(RestartGame);
        }

        if (quitButton != null)
        {
            quitButton.onClick.RemoveListener(QuitGame);
        }
    }

    // Called by enemy when killed
    public static void OnEnemyKilled(bool wasBoss = false)
    {
        if (isVictoryTriggered)
        {
            return; // Victory already triggered
        }

        // Boss death = instant victory
        if (wasBoss)
        {
            Debug.Log($"<color=red>👑 BOSS DEFEATED! INSTANT VICTORY!</color>");
            if (instance != null)
            {
                Debug.Log($"<color=green>✓ VictoryScreen instance found, showing victory...</color>");
                isVictoryTriggered = true;
                instance.ShowVictory();
            }
            else
            {
                Debug.LogError("<color=red>❌ VictoryScreen instance is NULL! Make sure VictoryScreen script is in the scene!</color>");
            }
            return;
        }

        // Regular enemy killed
        enemiesKilled++;
        Debug.Log($"<color=yellow>⚔️ Enemy killed! ({enemiesKilled}/{totalEnemies})</color>");

        // Check if all enemies are dead
        if (enemiesKilled >= totalEnemies && totalEnemies > 0)
        {
            if (instance != null)
            {
                isVictoryTriggered = true;
                instance.ShowVictory();
            }
            else
            {
                Debug.LogError("<color=red>❌ VictoryScreen instance is NULL!</color>");
            }
        }
    }

    // Display victory screen
    public void ShowVictory()
    {
        Debug.Log("<color=green>═══════════════════════════════════════</color>");
        Debug.Log("<color=green>👑 ALL ENEMIES DEFEATED - VICTORY!</color>");
        Debug.Log("<color=green>═══════════════════════════════════════</color>");
        
        // Stop ALL sounds for cinematic effect
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.StopAllSounds();
            Debug.Log("<color=cyan>✓ All sounds stopped for cinematic effect</color>");
        }

        // Disable player controller for cinematic
        ThirdPersonController playerController = FindFirstObjectByType<ThirdPersonController>();
        if (playerController != null)
        {
            playerController.enabled = false;
            Debug.Log("<color=cyan>✓ Player controller disabled for cinematic</color>");
        }

        // Disable invisible mask ability
        InvisibleMaskAbility invisibleMask = FindFirstObjectByType<InvisibleMaskAbility>();
        if (invisibleMask != null)
        {
            invisibleMask.enabled = false;
        }

        // Activate victory camera for cinematic rotation
        ThirdPersonCamera thirdPersonCamera = FindObjectOfType<ThirdPersonCamera>();
        if (thirdPersonCamera != null)
        {
            thirdPersonCamera.ActivateDeathCamera(); // Reuse death camera mode
            Debug.Log("<color=cyan>✓ Victory camera activated - cinematic rotation started</color>");
        }

        // Delay before showing UI panel (let camera rotation play)
        Debug.Log($"<color=cyan>🎬 Cinematic camera will rotate for {delayBeforeShow} seconds before showing UI...</color>");
        Invoke(nameof(DisplayVictoryPanel), delayBeforeShow);
    }

    private void DisplayVictoryPanel()
    {
        Debug.Log("<color=cyan>DisplayVictoryPanel called - Cinematic complete!</color>");
        
        if (victoryPanel != null)
        {
            Debug.Log("<color=green>✓ Victory panel found, activating...</color>");
            victoryPanel.SetActive(true);
            
            if (victoryText != null)
            {
                victoryText.text = victoryMessage;
            }

            // Stop game completely and show cursor
            Time.timeScale = 0f;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            Debug.Log("<color=green>Victory screen displayed - Game fully stopped</color>");
        }
        else
        {
            Debug.LogError("Victory Panel is not assigned in VictoryScreen!");
        }
    }

    // Restart game
    public void RestartGame()
    {
        Debug.Log("<color=cyan>🔄 Restarting game...</color>");
        Time.timeScale = 1f; // Resume time

        // Reset statics
        enemiesKilled = 0;
        totalEnemies = 0;
        isVictoryTriggered = false;

        // Reload current scene
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    // Quit game
    public void QuitGame()
    {
        Debug.Log("<color=yellow>👋 Quitting game...</color>");
        Time.timeScale = 1f; // Resume time
        
        // In build, this will close the application
        Application.Quit();

        // In editor, this stops playing
        #if UNITY_EDITOR
        UnityEditor.EditorApplication.isPlaying = false;
        #endif
    }

    // Static method to manually trigger victory (for testing or special events)
    public static void TriggerVictory()
    {
        if (instance != null)
        {
            isVictoryTriggered = true;
            instance.ShowVictory();
        }
        else
        {
            Debug.LogWarning("VictoryScreen instance not found!");
        }
    }

    // Check if victory has been triggered
    public static bool IsVictoryTriggered()
    {
        return isVictoryTriggered;
    }
}
