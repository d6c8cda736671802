/*
 * Names the three kinds of Tapjoy view: offer wall, full-screen ad and video ad.
 */
using UnityEngine;

public enum TapjoyViewType
{
    OFFERWALL,
    FULL_SCREEN_AD,
    VIDEO_AD
};
