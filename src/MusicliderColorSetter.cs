/*
 * Colors this slider at Start from the current palette: the normal and pressed tints come from
 * button colors, and the fill image gets the music slider color.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class MusicliderColorSetter : MonoBehaviour
{
    [SerializeField] private Image fillImage;
    private void Start()
    {
        SetSliderColor(GetComponent<Slider>());
    }

    private void SetSliderColor(Slider slider)
    {
        if (slider != null)
        {
            // ColorBlock is a struct, so the copy is edited and assigned back.
            ColorBlock colors = slider.colors;
            colors.normalColor = ColorPaletteManager.Instance.CurrentPalette.buttonDefaultColor;
            colors.pressedColor = ColorPaletteManager.Instance.CurrentPalette.buttonHoverColor;
            slider.colors = colors;
            fillImage.color = ColorPaletteManager.Instance.CurrentPalette.musicSliderColor;
        }
    }
}
