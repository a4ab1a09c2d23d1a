// Stand-in for the Unity engine: values, maths, time, input and the screen's size.
namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator /(Vector3 v, float d)
        {
            return new Vector3(v.x / d, v.y / d, v.z / d);
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity = new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1;
        }

        public static Color green = new Color(0, 1, 0);
    }

    public static class Mathf
    {
        public static int Min(int a, int b)
        {
            return System.Math.Min(a, b);
        }

        public static int Max(int a, int b)
        {
            return System.Math.Max(a, b);
        }

        public static float Abs(float f)
        {
            return System.Math.Abs(f);
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static float value { get { return (float)random.NextDouble(); } }

        // The maximum is excluded
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed height, unlike Unity, which reports the real screen or window size.
        /// </summary>
        public static int height = 1920;
    }

    public static class Time
    {
        public static float deltaTime, time, unscaledTime;
        public static float timeScale = 1;
    }

    public enum KeyCode
    {
        None,
        P,
        R
    }

    public static class Input
    {
        // The key held in this frame
        internal static KeyCode held;

        public static bool GetKey(KeyCode key)
        {
            return key == held;
        }

        /// <summary>
        /// True on every frame the key is held, unlike Unity, which is true only in the frame the
        /// key goes down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return key == held;
        }
    }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
