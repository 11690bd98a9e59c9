/*
 * Recolours whichever Image or TextMeshPro text sits on the same object to a light or dark colour,
 * following FlipChartController's dark-mode event while enabled. On enable it also applies the
 * current mode at once, so objects enabled after a toggle still match.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DarkModeColorSwitcher : MonoBehaviour
{

    public Color lightModeColor;
    public Color darkModeColor;
    Image image;
    TMP_Text text;
    TextMeshProUGUI textUI;


    private void ToggleDarkMode(bool darkMode)
    {
        if (image != null)
            image.color = (darkMode ? darkModeColor : lightModeColor);
        if (text != null)
            text.color = (darkMode ? darkModeColor : lightModeColor);
        if (textUI != null)
            textUI.color = (darkMode ? darkModeColor : lightModeColor);
    }
    private void OnEnable()
    {
        image = GetComponent<Image>();
        text = GetComponent<TMP_Text>();
        textUI = GetComponent<TextMeshProUGUI>();
        FlipChartController.OnToggleDarkMode += ToggleDarkMode;

        if (FlipChartController.instance != null)
            ToggleDarkMode(FlipChartController.instance.darkMode);
    }

    private void OnDisable()
    {
        // Removing the handler stops the static event from calling this component once it is
        // disabled.
        FlipChartController.OnToggleDarkMode -= ToggleDarkMode;

    }
}
