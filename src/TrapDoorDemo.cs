using System.Collections;
using UnityEngine;

public class TrapDoorDemo : MonoBehaviour
{
    public Animator TrapDoorAnim;

    private void Awake()
    {
        // Replaces any value assigned in the Inspector with the Animator on this object.
        TrapDoorAnim = GetComponent<Animator>();
        StartCoroutine(OpenCloseTrap());
    }

    /// <summary>
    /// Fires "open", then "close", two seconds apart, and restarts itself, so each full cycle takes
    /// four seconds.
    /// </summary>
    private IEnumerator OpenCloseTrap()
    {
        TrapDoorAnim.SetTrigger("open");
        yield return new WaitForSeconds(2);
        TrapDoorAnim.SetTrigger("close");
        yield return new WaitForSeconds(2);
        StartCoroutine(OpenCloseTrap());
    }
}
