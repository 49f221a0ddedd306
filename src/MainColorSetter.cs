/*
 * Sets this object's Camera background or UI Image color, chosen by isCamera, to the current
 * palette's background color at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainColorSetter : MonoBehaviour
{
    [SerializeField] private bool isCamera = false;
    private void Start()
    {
        if (isCamera)
            GetComponent<Camera>().backgroundColor = ColorPaletteManager.Instance.CurrentPalette.backgroundColor;
        else
            GetComponent<Image>().color = ColorPaletteManager.Instance.CurrentPalette.backgroundColor;
    }
}
