/*
 * Saves the chosen screen mode to PlayerPrefs and applies it. Start reapplies the saved mode,
 * defaulting to full screen, and each public setter saves and then applies. HD and FHD are fixed
 * windowed sizes; full screen uses the monitor's current resolution.
 */
using UnityEngine;

/// <summary>
/// 画面サイズ（解像度）を切り替える
/// </summary>
public class ScreenSizeManager : MonoBehaviour
{
    const string PrefsKey = "ScreenMode";

    const int ModeHD = 0;
    const int ModeFHD = 1;
    const int ModeFullScreen = 2;

    void Start()
    {
        // 前回選んだ画面サイズを起動時に復元
        Apply(PlayerPrefs.GetInt(PrefsKey, ModeFullScreen));
    }

    public void SetHD()
    {
        Save(ModeHD);
    }

    public void SetFHD()
    {
        Save(ModeFHD);
    }

    public void SetFullScreen()
    {
        Save(ModeFullScreen);
    }

    void Save(int mode)
    {
        PlayerPrefs.SetInt(PrefsKey, mode);
        // Written to disk now rather than waiting for the app to quit.
        PlayerPrefs.Save();
        Apply(mode);
    }

    void Apply(int mode)
    {
        // A stored value matching no case leaves the resolution unchanged.
        switch (mode)
        {
            case ModeHD:
                Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
                break;
            case ModeFHD:
                Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
                break;
            case ModeFullScreen:
                Screen.SetResolution(
                    Screen.currentResolution.width,
                    Screen.currentResolution.height,
                    FullScreenMode.FullScreenWindow);
                break;
        }
    }
}
