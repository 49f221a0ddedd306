/*
 * Shows lens health in a Slider whose fill color comes from the palette. It resets to full at
 * start, then follows health-change events from EventBus until destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class HealthSlider : MonoBehaviour
{
    private Slider healthSlider;
    
    private void Start()
    {
        healthSlider = GetComponent<Slider>();
        if (healthSlider != null)
        {
            healthSlider.fillRect.GetComponent<Image>().color = ColorPaletteManager.Instance.CurrentPalette.healthSliderColor;
        }
        
        // Всегда начинаем с 100% здоровья
        UpdateHealthSlider(1.0f);
        
        // Подписываемся на события изменения здоровья через EventBus
        EventBus.OnLensHealthChanged += UpdateHealthSlider;
    }

    public void UpdateHealthSlider(float healthPercentage)
    {
        // Expects a fraction, so 1.0 fills the slider when it has the default 0 to 1 range.
        healthSlider.value = healthPercentage;
    }

    private void OnDestroy()
    {
        EventBus.OnLensHealthChanged -= UpdateHealthSlider;
    }
}
