using Fabric;
using UnityEngine;

/// <summary>
/// Plays and stops Fabric audio events. Nothing new plays while the "sound" setting is off; the
/// setting is read once and kept until loaded is cleared, which the settings screen does when the
/// player toggles sound. Stops always go through, so a loop can be silenced after sound is off.
/// </summary>
public static class SoundPlayer
{
    public static bool loaded = false;
    private static bool _soundOn;

    public static void Play(string eventName)
    {
        Post(eventName, EventAction.PlaySound, null, null);
    }

    public static void Play(string eventName, EventAction action)
    {
        Post(eventName, action, null, null);
    }

    public static void Play(string eventName, GameObject parent)
    {
        Post(eventName, EventAction.PlaySound, null, parent);
    }

    public static void Play(string eventName, EventAction action, GameObject parent)
    {
        Post(eventName, action, null, parent);
    }

    public static void Play(string eventName, GameObject parent, InitialiseParameters parameters)
    {
        Post(eventName, EventAction.PlaySound, parameters, parent);
    }

    public static void Stop(string eventName)
    {
        Post(eventName, EventAction.StopSound, null, null);
    }

    private static void Post(string eventName, EventAction action, InitialiseParameters parameters, GameObject parent)
    {
        if (action == EventAction.PlaySound && !IsSoundOn())
        {
            return;
        }
        EventManager.Instance.PostEvent(eventName, action, parameters, parent);
    }

    /// <summary>
    /// Sound is on unless the setting holds something other than 1 (the settings toggle stores 0
    /// or 1, and ApplicationConfig defaults it to 1).
    /// </summary>
    private static bool IsSoundOn()
    {
        if (!loaded)
        {
            _soundOn = !PlayerPrefs.HasKey("sound") || PlayerPrefs.GetInt("sound") == 1;
            loaded = true;
        }
        return _soundOn;
    }
}
