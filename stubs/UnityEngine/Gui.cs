// Stand-in for the engine's immediate-mode GUI: nothing is drawn; each frame's textures and labels are recorded
// with their rects in screen pixels (after GUI.matrix and groups) for the host's `screen` command.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum EventType { Repaint }

	public class Event
	{
		public EventType type = EventType.Repaint;
		/// <summary>
		/// Always a Repaint event in this stub; in Unity the current event changes during OnGUI,
		/// layout and input events included.
		/// </summary>
		public static Event current { get; } = new Event();
	}

	public enum TextAnchor { MiddleLeft, MiddleCenter, MiddleRight, LowerRight }

	public class GUIStyle
	{
		public Font font;
		public TextAnchor alignment;
	}

	public class GUISkin
	{
		public Font font;
		public GUIStyle label = new GUIStyle();
	}

	/// <summary>One thing drawn this frame: a texture (Text is its name) or a label.</summary>
	public class GuiItem
	{
		public bool IsLabel;
		public bool WithTexCoords;
		public Texture Texture;
		public string Text;
		public Rect Rect;
		public float Angle;
	}

	public static class GUI
	{
		internal static readonly List<GuiItem> s_items = new List<GuiItem>();
		static readonly Stack<Vector2> s_groups = new Stack<Vector2>();
		static Vector2 s_groupOffset;

		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		/// <summary>
		/// Nothing here reads it; in Unity it orders different scripts' OnGUI calls.
		/// </summary>
		public static int depth;
		public static GUISkin skin = new GUISkin();

		public static void DrawTexture(Rect position, Texture image) { _Record(position, new GuiItem { Texture = image, Text = image != null ? image.name : "null" }); }
		/// <summary>
		/// texCoords is ignored here; Unity draws only that part of the texture.
		/// </summary>
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { _Record(position, new GuiItem { Texture = image, Text = image != null ? image.name : "null", WithTexCoords = true }); }
		public static void Label(Rect position, string text) { _Record(position, new GuiItem { IsLabel = true, Text = text }); }

		public static void BeginGroup(Rect position)
		{
			s_groups.Push(s_groupOffset);
			s_groupOffset = new Vector2(s_groupOffset.x + position.x, s_groupOffset.y + position.y);
		}

		public static void EndGroup() { s_groupOffset = s_groups.Count > 0 ? s_groups.Pop() : Vector2.zero; }

		internal static void BeginFrame()
		{
			s_items.Clear();
			s_groups.Clear();
			s_groupOffset = Vector2.zero;
		}

		internal static void BeginComponent()
		{
			color = Color.white;
			matrix = Matrix4x4.identity;
			depth = 0;
		}

		static void _Record(Rect r, GuiItem item)
		{
			if (color.a <= 0f)
				return;
			Vector3 center = matrix.MultiplyPoint(new Vector3(s_groupOffset.x + r.x + r.width * 0.5f, s_groupOffset.y + r.y + r.height * 0.5f, 0));
			float w = r.width * (float)Math.Sqrt(matrix.m00 * matrix.m00 + matrix.m10 * matrix.m10);
			float h = r.height * (float)Math.Sqrt(matrix.m01 * matrix.m01 + matrix.m11 * matrix.m11);
			item.Rect = new Rect(center.x - w * 0.5f, center.y - h * 0.5f, w, h);
			item.Angle = (float)(Math.Atan2(matrix.m10, matrix.m00) * 180.0 / Math.PI);
			s_items.Add(item);
		}
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			GUI.matrix = Matrix4x4.Translate(pivotPoint.x, pivotPoint.y) * Matrix4x4.RotateZ(angle) * Matrix4x4.Translate(-pivotPoint.x, -pivotPoint.y) * GUI.matrix;
		}
	}
}
