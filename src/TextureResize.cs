/*
 * Scales a size to fit inside a maximum box, fitting width first, falling back to height if too
 * tall, and truncating both dimensions to whole units.
 */
using UnityEngine;

public class TextureResize : MonoBehaviour 
{							   
	public static Vector2 ResizeToMaxSize(Vector2 maxSize, Vector2 originalSize)
	{
		float resizeFactor = maxSize.x / originalSize.x;
		if(originalSize.y * resizeFactor > maxSize.y)
			resizeFactor = maxSize.y / originalSize.y;
  
		return new Vector2(((int)(originalSize.x * resizeFactor)), ((int)(originalSize.y * resizeFactor)));
 	}	
}
