/*
 * Swaps the sprite of the Image on the same object between light and dark versions. It subscribes
 * to FlipChartController's dark-mode event while enabled and applies the current mode on enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class DarkModeImageSwitcher : MonoBehaviour
{

    public Sprite lightModeImage;
    public Sprite darkModeImage;

    Image image;

    private void ToggleDarkMode(bool darkMode)
    {
        if (image != null)
            image.sprite = darkMode ? darkModeImage : lightModeImage;
    }
    private void OnEnable()
    {
        image = GetComponent<Image>();

        FlipChartController.OnToggleDarkMode += ToggleDarkMode;

        if (FlipChartController.instance != null)
            ToggleDarkMode(FlipChartController.instance.darkMode);
    }

    private void OnDisable()
    {
        FlipChartController.OnToggleDarkMode -= ToggleDarkMode;

    }
}
