/*
 * Colors a Toggle from the current palette at start and plays click and hover sounds through
 * AudioManager on pointer events. The sounds are skipped while the toggle is not interactable. The
 * handlers read the toggle cached in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Toggle))]
public class AudioToggle : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
{
    private Toggle toggle;

    private void Start()
    {
        toggle = GetComponent<Toggle>();
        
        // Инициализируем цвета toggle через ColorBlock
        ColorBlock colorBlock = toggle.colors;
        colorBlock.normalColor = ColorPaletteManager.Instance.CurrentPalette.buttonDefaultColor;
        colorBlock.highlightedColor = ColorPaletteManager.Instance.CurrentPalette.buttonHoverColor;
        colorBlock.pressedColor = ColorPaletteManager.Instance.CurrentPalette.ButtonClickColor;
        // Не переопределяем disabledColor, чтобы сохранить цвет иконки из редактора
        colorBlock.selectedColor = ColorPaletteManager.Instance.CurrentPalette.ButtonClickColor;
        // The block is a struct copy, so nothing changes on the toggle until this assignment.
        toggle.colors = colorBlock;
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
        // Не воспроизводим звук, если toggle неактивен
        if (!toggle.interactable)
        {
            return;
        }
        AudioManager.Instance.PlaySound(AudioManager.SoundType.ButtonClick);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Не воспроизводим звук, если toggle неактивен
        if (!toggle.interactable)
        {
            return;
        }
        AudioManager.Instance.PlaySound(AudioManager.SoundType.ButtonHover);
    }
}
