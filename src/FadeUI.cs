using UnityEngine;

public class FadeUI : MonoBehaviour
{
    [SerializeField] private bool showUI = true;
    [SerializeField] private CanvasGroup UIGroup;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.I))
        {
            ToggleUI();
        }

        // From alpha 0, a full fade-in takes about one second, because each frame adds that
        // frame's duration.
        if (showUI == true && UIGroup.alpha < 1)
        {
            UIGroup.alpha += Time.deltaTime;
            if (UIGroup.alpha >= 1)
            {
                UIGroup.alpha = 1;
            }
        }

        if (showUI == false && UIGroup.alpha >= 0)
        {
            UIGroup.alpha -= Time.deltaTime;
            if (UIGroup.alpha == 0)
            {
                UIGroup.alpha = 0f;
            }
        }
    }

    public void ToggleUI()
    {
        showUI = !showUI;
    }
}
