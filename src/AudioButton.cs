/*
 * Colors a UI Button from the current palette at start and plays click and hover sounds through
 * AudioManager, but only while the button is interactable. When flagged as the Play button, a
 * click also starts the game through GameSceneManagerWrapper. The pointer handlers and OnDestroy
 * read the Button cached in Start, so they rely on Start having run first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class AudioButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
{
    private Button button;
    /// <summary>
    /// Set in the inspector, and both adding and removing the click listener depend on it, so
    /// changing it at runtime would leave the two unbalanced.
    /// </summary>
    [SerializeField] private bool isPlayButton;

    private void Start()
    {
        button = GetComponent<Button>();
        
        // Инициализируем цвета кнопки через ColorBlock
        ColorBlock colorBlock = button.colors;
        // ColorBlock is a struct, so edits to this copy take effect only when it is assigned back
        // to button.colors below.
        colorBlock.normalColor = ColorPaletteManager.Instance.CurrentPalette.buttonDefaultColor;
        colorBlock.highlightedColor = ColorPaletteManager.Instance.CurrentPalette.buttonHoverColor;
        colorBlock.pressedColor = ColorPaletteManager.Instance.CurrentPalette.ButtonClickColor;
        // Не переопределяем disabledColor, чтобы сохранить цвет иконки из редактора
        button.colors = colorBlock;

        // Если это кнопка Play, добавляем обработчик
        if (isPlayButton)
        {
            button.onClick.AddListener(OnPlayButtonClick);
        }
        
    }

    private void OnPlayButtonClick()
    {
        GameSceneManagerWrapper.Instance.StartGame();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Не воспроизводим звук, если кнопка неактивна
        if (!button.interactable)
        {
            return;
        }
        AudioManager.Instance.PlaySound(AudioManager.SoundType.ButtonClick);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Не воспроизводим звук, если кнопка неактивна
        if (!button.interactable)
        {
            return;
        }
        AudioManager.Instance.PlaySound(AudioManager.SoundType.ButtonHover);
    }

    private void OnDestroy()
    {
        if (isPlayButton)
            button.onClick.RemoveListener(OnPlayButtonClick);
    }
}
