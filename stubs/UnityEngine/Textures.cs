// Stand-in for the engine's textures: Texture2D holds real pixels (rows bottom-up, as the engine keeps them),
// decodes PNG/JPEG with StbImageSharp and encodes PNG with StbImageWriteSharp. As on the device, one loaded
// non-readable (WWW.textureNonReadable) can be drawn but refuses its pixels. WebCamTexture has two devices and no
// frames: a playing one reports the size asked for.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat { RGB24, RGBA32 }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Color[] m_pixels;
		internal bool m_readable = true;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// mipmap is ignored and format only recorded: pixels keep float colour with alpha even for
		/// RGB24, where Unity stores 8 bits per channel and no alpha.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.format = format;
			Resize(width, height);
		}

		public bool Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			m_pixels = new Color[width * height];
			return true;
		}

		public Color[] GetPixels() { return (Color[])_Readable().Clone(); }
		/// <summary>
		/// No mip levels exist here, so any level gives the full image; Unity returns the smaller
		/// array of that level.
		/// </summary>
		public Color[] GetPixels(int miplevel) { return GetPixels(); }
		public void SetPixels(Color[] colors) { Array.Copy(colors, _Readable(), m_pixels.Length); }
		public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }
		/// <summary>
		/// Empty here since pixels set take effect at once; Unity needs Apply to upload changes to
		/// the GPU.
		/// </summary>
		public void Apply() { }

		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * width - 0.5f, y = v * height - 0.5f;
			int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
			float fx = x - x0, fy = y - y0;
			Color bottom = _Pixel(x0, y0) * (1 - fx) + _Pixel(x0 + 1, y0) * fx;
			Color top = _Pixel(x0, y0 + 1) * (1 - fx) + _Pixel(x0 + 1, y0 + 1) * fx;
			return bottom * (1 - fy) + top * fy;
		}

		Color _Pixel(int x, int y)
		{
			x = Math.Clamp(x, 0, width - 1);
			y = Math.Clamp(y, 0, height - 1);
			return _Readable()[y * width + x];
		}

		Color[] _Readable()
		{
			if (!m_readable)
				throw new InvalidOperationException("Texture '" + name + "' is not readable");
			return m_pixels;
		}

		/// <summary>There is no renderer: the frame read is blank (opaque black).</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height && destY + y < height; y++)
				for (int x = 0; x < (int)source.width && destX + x < width; x++)
					m_pixels[(destY + y) * width + destX + x] = Color.black;
		}

		public bool LoadImage(byte[] data)
		{
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			Resize(image.Width, image.Height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int i = ((height - 1 - y) * width + x) * 4;
					m_pixels[y * width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
				}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream stream = new MemoryStream();
			new ImageWriter().WritePng(TopDownBytes(this, 4), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			return stream.ToArray();
		}

		/// <summary>The pixels as bytes, rows top-down, with 3 (RGB) or 4 (RGBA) components each: what image files hold.</summary>
		public static byte[] TopDownBytes(Texture2D texture, int components)
		{
			Color[] pixels = texture._Readable();
			byte[] bytes = new byte[texture.width * texture.height * components];
			for (int y = 0; y < texture.height; y++)
				for (int x = 0; x < texture.width; x++)
				{
					Color c = pixels[(texture.height - 1 - y) * texture.width + x];
					int i = (y * texture.width + x) * components;
					bytes[i] = _Byte(c.r);
					bytes[i + 1] = _Byte(c.g);
					bytes[i + 2] = _Byte(c.b);
					if (components == 4)
						bytes[i + 3] = _Byte(c.a);
				}
			return bytes;
		}

		static byte _Byte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
	}

	public struct WebCamDevice
	{
		public string name { get; internal set; }
	}

	public class WebCamTexture : Texture
	{
		readonly int m_requestedWidth, m_requestedHeight;
		bool m_playing;

		public static WebCamDevice[] devices
		{
			get { return new[] { new WebCamDevice { name = "Back Camera" }, new WebCamDevice { name = "Front Camera" } }; }
		}

		public WebCamTexture(string deviceName) : this(deviceName, 640, 480, 30) { }

		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
		{
			name = deviceName;
			m_requestedWidth = requestedWidth;
			m_requestedHeight = requestedHeight;
		}

		public override int width { get { return m_playing ? m_requestedWidth : 16; } }
		public override int height { get { return m_playing ? m_requestedHeight : 16; } }
		public void Play() { m_playing = true; }
		public void Stop() { m_playing = false; }
	}
}
