/*
 * On start, Glow is shown only for secret hotspots, in a TutorialGame, or when the player has a
 * fish finder.
 */
using UnityEngine;

public class HotspotMarker : MonoBehaviour {

    public LakeController Lake;

    public GameObject Glow;
    public GameObject JumpingFish;

    public bool IsSecret;

    // Use this for initialization
    void Start () {
        if (Glow) Glow.SetActive(IsSecret || Lake.Game is TutorialGame || Lake.Game.Player.HasFishFinder);
    }
}
