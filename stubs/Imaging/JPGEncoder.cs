// Stand-in for the JPGEncoder script: real JPEG bytes of the texture (StbImageWriteSharp). The original encodes on
// a thread; this one encodes at once and reports isDone from the next frame on.
using System.IO;
using StbImageWriteSharp;
using UnityEngine;

public class JPGEncoder
{
	readonly byte[] m_bytes;
	readonly int m_frame;

	public JPGEncoder(Texture2D texture, float quality)
	{
		MemoryStream stream = new MemoryStream();
		new ImageWriter().WriteJpg(Texture2D.TopDownBytes(texture, 3), texture.width, texture.height, ColorComponents.RedGreenBlue, stream, (int)quality);
		m_bytes = stream.ToArray();
		m_frame = Time.frameCount;
	}

	public bool isDone { get { return Time.frameCount > m_frame; } }

	public byte[] GetBytes() { return m_bytes; }
}
