using System;
using System.Collections;

using UnityEngine;

public class DownloadedImageNode
{
	public Texture2D image;
	public string name;
	public string imageurl;
	public bool imageDownloading = false;
	/// <summary>
	/// Shared flag across all nodes, so there is only one download at a time in the app; it is set
	/// back after the yield, not on failure paths of the image.
	/// </summary>
	public static bool g_imageIsDownloading = false;
	public string date = "unspecified";
	public string id = "0";
	public int likes = 0;
	public bool liked = false;

	public bool imageDrawnThisFrame = false;

	public IEnumerator DownloadImage()
	{
		g_imageIsDownloading = true;
		imageDownloading = true;
		
		// Adds the scheme when a URL lacks it; one that starts with http or https is kept.
		if (!imageurl.StartsWith("http"))
		{
			imageurl = "http://" + imageurl;
		}

		
		WWW imageDownloadWWW = new WWW(imageurl);
	
		yield return imageDownloadWWW;
		
		image = imageDownloadWWW.texture;
		
		g_imageIsDownloading = false;
	}
}
