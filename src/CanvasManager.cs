/*
 * Runs the in-game canvas. The first instance is reachable through the static Instance. It shows
 * the gameplay UI and locks the cursor at start, and swaps to a paused restart screen on request.
 * Both ShowRestartScreen and its delayed form defer to VictoryScreen, so once victory is triggered
 * the restart screen stays hidden. HideRestartScreen and RestartGame undo the pause by restoring
 * timeScale to 1. Callers push health and mask counts in.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class CanvasManager : MonoBehaviour
{
    [Header("UI Panels")]
    [SerializeField] private GameObject restartScreen;
    [SerializeField] private GameObject gameplayUI;
    
    [Header("Health Display")]
    [SerializeField] private Slider healthSlider;
    
    [Header("Mask Collection Display")]
    [SerializeField] private TextMeshProUGUI maskCollectionText;
    
    private static CanvasManager instance;
    
    public static CanvasManager Instance => instance;

    private void Awake()
    {
        // The first Awake claims the instance; any later copy destroys its whole GameObject, not
        // only this component.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        if (restartScreen != null)
            restartScreen.SetActive(false);
        
        if (gameplayUI != null)
            gameplayUI.SetActive(true);
        
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        // Time.timeScale is global, so a 0 left over from a paused screen before a scene load
        // would otherwise carry into this scene.
        Time.timeScale = 1f;
    }

    public void ShowRestartScreen()
    {
        // Don't show restart screen if victory was already triggered
        if (VictoryScreen.IsVictoryTriggered())
        {
            Debug.Log("<color=yellow>⚠️ Victory already triggered - skipping restart screen</color>");
            return;
        }
        
        if (restartScreen != null)
        {
            restartScreen.SetActive(true);
            Debug.Log("Restart screen shown");
        }
        
        if (gameplayUI != null)
            gameplayUI.SetActive(false);
        
        // The realtime wait in the delayed path still completes while timeScale is 0.
        Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void ShowRestartScreenWithDelay(float delay)
    {
        StartCoroutine(ShowRestartScreenDelayed(delay));
    }

    private System.Collections.IEnumerator ShowRestartScreenDelayed(float delay)
    {
        Debug.Log($"Death animation playing... Restart screen in {delay} seconds");
        
        // Wait for death animation to finish (using unscaled time)
        yield return new WaitForSecondsRealtime(delay);
        
        // Check if victory was triggered during the delay
        if (VictoryScreen.IsVictoryTriggered())
        {
            // Victory can be triggered during the wait, so it is checked again here before
            // ShowRestartScreen repeats the same check.
            Debug.Log("<color=yellow>⚠️ Victory triggered during death delay - skipping restart screen</color>");
            yield break;
        }
        
        // Now show the restart screen
        ShowRestartScreen();
    }

    public void HideRestartScreen()
    {
        if (restartScreen != null)
            restartScreen.SetActive(false);
        
        if (gameplayUI != null)
            gameplayUI.SetActive(true);
        
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    public void RestartGame()
    {
        // Always reset timeScale before restart
        Time.timeScale = 1f;

        // Restart the current scene
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        // LoadScene finishes loading in a later frame, so this log still runs now.
        Debug.Log("Game restarted");
    }

    public void UpdateHealthUI(float healthPercentage)
    {
        if (healthSlider != null)
        {
            // Slider clamps the value to its own min and max, so callers must match the slider's
            // configured range.
            healthSlider.value = healthPercentage;
        }
    }

    public void UpdateMaskCollection(int collected, int total)
    {
        if (maskCollectionText != null)
        {
            // For example, collected 2 and total 5 shows "Masks: 2/5".
            maskCollectionText.text = $"Masks: {collected}/{total}";
        }
    }

    public void QuitGame()
    {
        Debug.Log("Quitting game");
        // Application.Quit has no effect while playing in the Unity Editor.
        Application.Quit();
    }
}
