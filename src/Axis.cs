/*
 * Colors the start of the four axis lines once at Start from the current palette: the up and down
 * lines take the vertical-axis color, and the left and right lines take the horizontal-axis color.
 */
using UnityEngine;

public class Axis : MonoBehaviour
{
   [SerializeField] private LineRenderer upAxis;
   [SerializeField] private LineRenderer downAxis;
   [SerializeField] private LineRenderer leftAxis;
   [SerializeField] private LineRenderer rightAxis;

   private void Start()
   {
      upAxis.startColor = ColorPaletteManager.Instance.CurrentPalette.lensVerticalAxisColor;
      downAxis.startColor = ColorPaletteManager.Instance.CurrentPalette.lensVerticalAxisColor;
      leftAxis.startColor = ColorPaletteManager.Instance.CurrentPalette.lensHorizontalAxisColor;
      rightAxis.startColor = ColorPaletteManager.Instance.CurrentPalette.lensHorizontalAxisColor;
   }
}
