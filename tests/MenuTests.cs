using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 2: the Menu screen.</summary>
public class MenuTests : GameTest
{
    [Fact]
    public void Menu_OpensWithGameTimeStopped_InThePaletteColours()
    {
        Start();
        Assert.True(GameObject.Find("MenuPanel") != null);
        Assert.Equal(0f, Time.timeScale);
        ColorPaletteManager.ColorPalette palette = ColorPaletteManager.Instance.CurrentPalette;
        Assert.Equal(palette.buttonDefaultColor, GameObject.Find("Play").GetComponent<Button>().colors.normalColor);
        Assert.Equal(palette.buttonHoverColor, GameObject.Find("Exit").GetComponent<Button>().colors.highlightedColor);
        Assert.Equal(palette.ButtonClickColor, GameObject.Find("TutorialToggle").GetComponent<Toggle>().colors.pressedColor);
        Assert.Equal(palette.musicSliderColor, GameObject.Find("Music").GetComponent<Slider>().fillRect.GetComponent<Image>().color);
        Assert.Equal(palette.backgroundColor, Camera.main.backgroundColor);
        Assert.Equal(palette.backgroundColor, GameObject.Find("MenuPanel").GetComponent<Image>().color);
        NoErrors();
    }

    [Fact]
    public void MenuButtons_LoadTheirScenesThroughTheWrapper_KeepingOneOfEachKeptObject()
    {
        foreach ((string button, string scene) in new[] { ("Play", "Game"), ("Tutorial", "Tutorial"), ("Leaderboard", "Leaderboard") })
        {
            Fresh();
            Start();
            host.Wait(1);
            host.Execute("click " + button);
            Assert.Equal(scene, Engine.ActiveScene);
            Assert.Equal("Menu", GameSceneManagerWrapper.Instance.GetPreviousSceneName());
            foreach (string kept in new[] { "ColorPaletteManager", "GameSceneManagerWrapper", "UGSLeaderboardService", "AudioManager" })
                Assert.Single(Engine.SceneObjects(), g => g.name == kept);
        }
        NoErrors();
    }

    [Fact]
    public void TutorialToggle_KeepsItsStateToTheNextRun()
    {
        Start();
        Assert.Equal("on", Value("TutorialToggle"));
        host.Execute("click TutorialToggle");
        Assert.Equal("off", Value("TutorialToggle"));

        Fresh();
        Start();
        Assert.Equal("off", Value("TutorialToggle"));
        NoErrors();
    }

    [Fact]
    public void Exit_EndsTheProgram()
    {
        Start();
        Assert.False(host.Ended);
        host.Execute("click Exit");
        Assert.True(Application.quitRequested);
        Assert.True(host.Ended);
        NoErrors();
    }

    [Fact]
    public void ButtonsAndToggle_PlayHoverAndClickSounds()
    {
        Start();
        AudioSource source = AudioManager.Instance.GetComponent<AudioSource>();
        foreach (string control in new[] { "TutorialToggle", "Leaderboard" })
        {
            GameObject.Find(control).GetComponent<IPointerEnterHandler>().OnPointerEnter(new PointerEventData());
            Assert.Equal("ButtonHover", source.lastPlayed.name);
            int before = source.playCount;
            host.Execute("click " + control);
            Assert.Equal(before + 2, source.playCount);
            Assert.Equal("ButtonClick", source.lastPlayed.name);
        }
        NoErrors();
    }
}
