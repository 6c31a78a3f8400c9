/*
 * Registers getters that turn the current video and audio settings into display strings for the
 * options menu, and also expose the credits text. The credits are loaded from Resources once and
 * cached in a field, so calling InitialiseDataDelegates again reuses the string instead of loading
 * the asset again. Each settings getter reads OptionsMenuGameState.VideoSettings or AudioSettings
 * at the time it is called and maps enum, bool or numeric values to labels such as "Enabled",
 * "MSAA 4x" or "75%".
 */
using UnityEngine;

public class OptionsMenuDataDelegate : DataDelegate
{
    /// <summary>
    /// Cached credits text; it stays null until the first InitialiseDataDelegates call loads it.
    /// </summary>
    private string credits;

    public OptionsMenuDataDelegate()
        : base()
    {
    }

    public override void InitialiseDataDelegates()
    {
        if (credits == null)
        {
            // Resources.Load returns null when no TextAsset exists at Text/Credits, and reading
            // .text would then throw, so that asset must be present.
            TextAsset creditsText = Resources.Load<TextAsset>("Text/Credits");
            credits = creditsText.text;
            // The text is copied into credits first, so the asset can be unloaded at once.
            Resources.UnloadAsset(creditsText);
        }

        CreateDataDelegate<string>("extraCredits", () =>
        {
            return credits;
        }, true);

        CreateDataDelegate<string[]>("optionsMenuResolutions", () =>
        {
            return OptionsMenuGameState.VideoSettings.GetAvailableResolutions();
        }, true);

        // Resolution

        CreateDataDelegate<string>("optionsMenuResolutionOnLoad", () =>
        {
            Resolution res = OptionsMenuGameState.VideoSettings.GetResolution();

            // A 1920 by 1080 resolution gives "1920 x 1080".
            return string.Format("{0} x {1}", res.width, res.height);
        }, true);

        // AA
        CreateDataDelegate<string>("optionsMenuAntiAliasingOnLoad", () =>
        {
            OptionsMenuGameState.VideoSettings.AntiAliasingModes currentValue = OptionsMenuGameState.VideoSettings.GetAntiAliasingMode();

            if (currentValue == OptionsMenuGameState.VideoSettings.AntiAliasingModes.Disabled)
            {
                return "Disabled";
            }
            else if (currentValue == OptionsMenuGameState.VideoSettings.AntiAliasingModes.MSAA2x)
            {
                return "MSAA 2x";
            }
            else if (currentValue == OptionsMenuGameState.VideoSettings.AntiAliasingModes.MSAA4x)
            {
                return "MSAA 4x";
            }
            else if (currentValue == OptionsMenuGameState.VideoSettings.AntiAliasingModes.MSAA8x)
            {
                return "MSAA 8x";
            }
            // Any mode not matched above is also shown as Disabled.
            return "Disabled";
        }, true);

        // Display mode

        CreateDataDelegate<string>("optionsMenuDisplayModeOnLoad", () =>
        {
            bool windowed = OptionsMenuGameState.VideoSettings.GetDisplayMode();
            return (windowed ? "Windowed" : "Fullscreen");
        }, true);

        // VSync

        CreateDataDelegate<string>("optionsMenuVerticalSyncOnLoad", () =>
        {
            int enabled;
            int queue;

            OptionsMenuGameState.VideoSettings.GetVerticalSync(out enabled, out queue);

            // A zero flag means vertical sync is off, whatever the queue value.
            if (enabled == 0)
                return "Disabled";

            // A queue of -1 is shown as enabled with no frame queue.
            if (queue == -1)
                return "Enabled (no queue)";

            // The plural suffix is dropped only for one frame, so queue 1 gives "Enabled (queue 1
            // frame)" and queue 2 gives "Enabled (queue 2 frames)".
            return string.Format("Enabled (queue {0} frame{1})", queue, (queue == 1 ? string.Empty : "s"));
        }, true);

        // FPS Cap

        CreateDataDelegate<string>("optionsMenuFPSCapOnLoad", () =>
        {
            int cap = OptionsMenuGameState.VideoSettings.GetFramerateLimit();
            return string.Format("{0}fps", cap);
        }, true);

        // Texture Quality

        CreateDataDelegate<string>("optionsMenuTextureQualityOnLoad", () =>
        {
            OptionsMenuGameState.VideoSettings.TextureQualityLevels value = OptionsMenuGameState.VideoSettings.GetTextureQuality();

            // Shows the enum member name as is.
            return value.ToString();
        }, true);

        // Shadow Quality

        CreateDataDelegate<string>("optionsMenuShadowQualityOnLoad", () =>
        {
            LightingManager.ShadowQualityLevels value = OptionsMenuGameState.VideoSettings.GetShadowQuality();
            // Only VeryHigh needs a space added; the other levels use their member names.
            if (value == LightingManager.ShadowQualityLevels.VeryHigh)
                return "Very High";

            return value.ToString();
        }, true);

        // Vignetting

        CreateDataDelegate<string>("optionsMenuVignetteOnLoad", () =>
        {
            bool vignette = OptionsMenuGameState.VideoSettings.GetVignettingEffect();
            return (vignette ? "Enabled" : "Disabled");
        }, true);

        // SSAO

        CreateDataDelegate<string>("optionsMenuSSAOOnLoad", () =>
        {
            bool ssao = OptionsMenuGameState.VideoSettings.GetSSAOEffect();
            return (ssao ? "Enabled" : "Disabled");
        }, true);

        // Bloom

        CreateDataDelegate<string>("optionsMenuBloomOnLoad", () =>
        {
            bool bloom = OptionsMenuGameState.VideoSettings.GetBloomEffect();
            return (bloom ? "Enabled" : "Disabled");
        }, true);

        // Master volume

        CreateDataDelegate<string>("optionsMenuMasterVolumeOnLoad", () =>
        {
            float vol = OptionsMenuGameState.AudioSettings.MasterVolume;

            // The volume is a fraction, and flooring after scaling drops partial percents, so
            // 0.756 gives "75%".
            return string.Format("{0}%", Mathf.FloorToInt(vol * 100.0f));
        }, false);

        // Sound volume

        CreateDataDelegate<string>("optionsMenuSoundVolumeOnLoad", () =>
        {
            float vol = OptionsMenuGameState.AudioSettings.SoundEffectVolume;

            return string.Format("{0}%", Mathf.FloorToInt(vol * 100.0f));
        }, false);

        // Music volume

        CreateDataDelegate<string>("optionsMenuMusicVolumeOnLoad", () =>
        {
            float vol = OptionsMenuGameState.AudioSettings.MusicVolume;

            return string.Format("{0}%", Mathf.FloorToInt(vol * 100.0f));
        }, false);
    }


}
