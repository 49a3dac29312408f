// Stand-in for the Unity engine's value types (Vector2, Vector3, Rect, Color, Mathf) and the
// assets the plug-in passes around: Sprite and Material are named placeholders with no pixels.
// Canvas holds the UI's scale.
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
                this.x = x;
                this.y = y;
        }

        public static Vector2 zero
        {
                get { return new Vector2(0f, 0f); }
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }

        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }

        public override string ToString()
        {
                return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", x, y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
                this.x = x;
                this.y = y;
                this.z = z;
        }
    }

    /// <summary>A rectangle from its bottom-left corner.</summary>
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
                this.x = x;
                this.y = y;
                this.width = width;
                this.height = height;
        }

        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
        public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
                this.r = r;
                this.g = g;
                this.b = b;
                this.a = a;
        }

        public static Color white
        {
                get { return new Color(1f, 1f, 1f, 1f); }
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b)
        {
                return a > b ? a : b;
        }
    }

    /// <summary>A placeholder picture: it has a name and nothing to draw.</summary>
    public sealed class Sprite : Object
    {
    }

    /// <summary>A placeholder material: it has a name and nothing to draw.</summary>
    public sealed class Material : Object
    {
    }

    /// <summary>The root of a UI; scaleFactor is screen pixels per UI unit.</summary>
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }
}
