/*
 * Keeps one palette holder alive across scene loads and exposes the palette picked by an index, so
 * other components can read colors through the static Instance. Awake registers the first instance
 * and removes later duplicates. Setters such as the background and slider color components then
 * read CurrentPalette in their own Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorPaletteManager : MonoBehaviour
{
    [SerializeField] private int currentPaletteIndex = 0;
    [Header("Color Palettes")]
    [SerializeField] private List<ColorPalette> palettes = new List<ColorPalette>();
    public static ColorPaletteManager Instance { get; private set; }
    public ColorPalette CurrentPalette {
        get
        {
            // Returns null rather than throwing when the list is missing or the index is past its
            // end; with two palettes, index 2 gives null.
            if (palettes == null || palettes.Count <= currentPaletteIndex)
                return null;
            return palettes[currentPaletteIndex];
        }
    }

    void Awake()
    {
        // The first object to wake becomes the shared instance and survives scene changes; a later
        // copy, such as one in a scene loaded again, destroys its whole game object so only one
        // palette source remains.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    [System.Serializable]
    public class ColorPalette
    {
        [Header("System")]
        public Color backgroundColor;
        public Color buttonDefaultColor;
        public Color buttonHoverColor;
        public Color ButtonClickColor;
        public Color UIBackgroundMainColor;
        public Color UIBackgroundSecondColor;
        public Color musicSliderColor;
        public Color healthSliderColor;

        [Header("Lens")]
        public Color dragAreaHoverColor;
        public Color controlPointHoverColor;
        public Color controlPointDragColor;
        public Color verticalControlPointColor;
        public Color verticalDragAreaColor;
        public Color horizontalControlPointColor;
        public Color horizontalDragAreaColor;
        public Color rotationHandleDefaultColor;
        public Color rotationHandleHoverColor;
        public Color rotationHandleActiveColor;

        [Header("LeaderBoard")]
        public Color leaderboard1PlaceColor;
        public Color leaderboard2PlaceColor;
        public Color leaderboard3PlaceColor;
        public Color leaderboardDefaultColor;
        public Color leaderboardCurrentColor;

        [Header("Game")]
        public Color lightRayColor = new Color(1.0f, 0.5f, 0.0f);
        public Color lensVerticalAxisColor = Color.green;
        public Color lensHorizontalAxisColor = Color.red;
        public Color enemyStartColor = Color.green;
        public Color enemyEndColor = Color.red;

        [Header("Text")]
        public Color defaultTextColor = Color.white;
        public Color errorTextColor = Color.red;
        public Color successTextColor = Color.green;
        public Color warningTextColor = new Color(1.0f, 0.5f, 0.0f);
    }
}
