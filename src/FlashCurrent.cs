/*
 * Plays the assigned particle system when Space is pressed or when Collect is called.
 */
using UnityEngine;

public class FlashCurrent : MonoBehaviour
{
    [SerializeField] private ParticleSystem Flash;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Collect();
        }
    }

    public void Collect()
    {
        Flash.Play();
    }
}
