/*
 * Shares the caught fish to Facebook. SetFish must be called first, because the caption is built
 * from that fish's text and passed with a fixed link, title and image to the share call.
 */
using UnityEngine;

public class ShareController : MonoBehaviour
{
    FishEntry caughtFish;

    public void SetFish(FishEntry fish)
    {
        caughtFish = fish;
    }

    public void PressedShareFacebook()
    {
		var shareCaption = "I just caught " + caughtFish.ToString();
		
		System.Uri linkUri = new System.Uri("http://share.example/redir/dailycatchshare.html");
		string linkTitle = "Aldedex Daily Catch";
		string linkDescription = shareCaption;
		System.Uri imageUri = new System.Uri("http://images.example/uploads/banner.jpg");
		
		Facebook.Unity.FB.ShareLink(linkUri, linkTitle, linkDescription, imageUri, null);
    }
}
