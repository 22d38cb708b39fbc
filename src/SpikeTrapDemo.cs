/*
 * Cycles a spike trap's Animator between its "open" and "close" triggers with two seconds between
 * them, restarting the coroutine so the four-second loop repeats.
 */
using System.Collections;
using UnityEngine;

public class SpikeTrapDemo : MonoBehaviour
{
    public Animator spikeTrapAnim;

    private void Awake()
    {
        spikeTrapAnim = GetComponent<Animator>();
        StartCoroutine(OpenCloseTrap());
    }

    private IEnumerator OpenCloseTrap()
    {
        spikeTrapAnim.SetTrigger("open");
        yield return new WaitForSeconds(2);
        spikeTrapAnim.SetTrigger("close");
        yield return new WaitForSeconds(2);
        StartCoroutine(OpenCloseTrap());
    }
}
