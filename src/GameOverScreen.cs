using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Manages the game over screen when the player dies
/// Attach to a GameObject in your scene
/// </summary>
public class GameOverScreen : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private GameObject gameOverPanel;
    [SerializeField] private TextMeshProUGUI gameOverText;
    [SerializeField] private Button restartButton;
    [SerializeField] private Button quitButton;
    
    [Header("Settings")]
    [SerializeField] private string gameOverMessage = "GAME OVER";
    [SerializeField] private float delayBeforeShow = 1f; // Delay after player dies

    private static GameOverScreen instance;

    private void Awake()
    {
        // Singleton pattern
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Initially hide the game over panel
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(false);
        }

        // Setup button listeners
        if (restartButton != null)
            restartButton.onClick.AddListener(RestartGame);
        if (quitButton != null)
            quitButton.onClick.AddListener(QuitGame);
    }

    private void Start()
    {
        // Subscribe to player death event
        PlayerHealth player = FindFirstObjectByType<PlayerHealth>();
        if (player != null)
        {
            player.OnDeath += ShowGameOver;
            Debug.Log("<color=green>✓ GameOverScreen subscribed to player death</color>");
        }
        else
        {
            Debug.LogWarning("<color=yellow>⚠️ PlayerHealth not found! Game over screen won't show automatically.</color>");
        }
    }

    private void OnDestroy()
    {
        // Unsubscribe from event
        PlayerHealth player = FindFirstObjectByType<PlayerHealth>();
        if (player != null)
        {
            player.OnDeath -= ShowGameOver;
        }

        // Remove button listeners
        if (restartButton != null)
            restartButton.onClick.RemoveListener(RestartGame);
        if (quitButton != null)
            quitButton.onClick.RemoveListener(QuitGame);
    }

    /// <summary>
    /// Shows the game over screen with a delay
    /// </summary>
    public void ShowGameOver()
    {
        Debug.Log("<color=red>═══════════════════════════════════════</color>");
        Debug.Log("<color=red>💀 PLAYER DIED - GAME OVER</color>");
        Debug.Log("<color=red>═══════════════════════════════════════</color>");
        
        // Wait a bit before showing the screen
        Invoke(nameof(DisplayGameOverPanel), delayBeforeShow);
    }

    /// <summary>
    /// Actually displays the game over panel
    /// </summary>
    private void DisplayGameOverPanel()
    {
        // Without a panel the game is not paused and the cursor stays as it was.
        if (gameOverPanel != null)
        {
            // Show the panel
            gameOverPanel.SetActive(true);

            // Set the text
            if (gameOverText != null)
            {
                gameOverText.text = gameOverMessage;
            }

            // Pause the game
            Time.timeScale = 0f;

            // Enable mouse for clicking buttons
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            Debug.Log("<color=yellow>Game Over screen displayed</color>");
        }
        else
        {
            Debug.LogError("Game Over Panel is not assigned in GameOverScreen!");
        }
    }

    /// <summary>
    /// Restart the game by reloading the current scene
    /// </summary>
    public void RestartGame()
    {
        Debug.Log("<color=cyan>🔄 Restarting game...</color>");
        
        // Resume time
        Time.timeScale = 1f;

        // Reload current scene
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Quit the game
    /// </summary>
    public void QuitGame()
    {
        Debug.Log("<color=yellow>👋 Quitting game...</color>");
        
        // Resume time before quitting
        Time.timeScale = 1f;
        
        // Quit the application
        Application.Quit();
    }

    /// <summary>
    /// Static method to trigger game over from anywhere
    /// </summary>
    public static void TriggerGameOver()
    {
        // Only works after Awake has set the instance; otherwise it only logs a warning.
        if (instance != null)
        {
            instance.ShowGameOver();
        }
        else
        {
            Debug.LogWarning("GameOverScreen instance not found!");
        }
    }
}
