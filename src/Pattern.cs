/*
 * Serializable record pairing a texture with a lock flag and offset.
 */
using UnityEngine;

[System.Serializable]
public class Pattern
{
    public Texture2D texture;
    public bool locked;
    public Vector2 offset = new Vector2(0, 0);
}
