// Stand-ins for services outside the game, not the services themselves: the ad service and the
// vibration device. They show no video and shake nothing.
using System;
using UnityEngine;

namespace Weltelio
{
    /// <summary>Ad service stand-in: every rewarded video counts as played to its end.</summary>
    public class AdvertisingManager
    {
        public static AdvertisingManager Instance { get; } = new AdvertisingManager();

        public void ShowRewardedVideo(Action onEnd)
        {
            Debug.Log("Rewarded video (ad service stand-in): no video shown, counted as watched to the end");
            onEnd();
        }
    }
}

/// <summary>Vibration device stand-in: holds the switch, vibrates nothing.</summary>
public static class Vibration
{
    public static bool IsEnabled { get; set; } = true;
}
