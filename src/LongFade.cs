/*
 * While the first group is fully hidden, a timer runs; after 10 seconds the second group fades at
 * quarter speed, about four seconds from alpha 1 to 0. Showing the first group fully resets the
 * timer and the second group's alpha.
 */
using UnityEngine;

public class LongFade : MonoBehaviour
{
    [SerializeField] private CanvasGroup UIGroup;
    [SerializeField] private CanvasGroup UIGroup2;
    private float timer;

    void Update()
    {
        if (UIGroup.alpha == 0f)
        {
            timer += Time.deltaTime;
            if (timer >= 10f)
            {
                if (UIGroup2.alpha != 0f)
                {
                    UIGroup2.alpha -= Time.deltaTime * 0.25f;
                }
                else if (timer > 30f)
                {
                    timer = 0f;
                    UIGroup2.alpha += Time.deltaTime * 0.25f;
                }
            }
        }
        if (UIGroup.alpha == 1f)
        {
            timer = 0f;
            UIGroup2.alpha = 1f;
        }
    }
}
