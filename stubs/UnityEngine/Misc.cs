// Stand-in for smaller Unity engine classes: Random (System.Random behind a settable seed), Input and KeyCode (keys
// pressed through Host.PressKey), Screen, Application (URLs, Quit and LoadLevel through Host), Debug (to stderr),
// LayerMask, TextAnchor, Texture / Texture2D, Material, Renderer / MeshRenderer and Camera. Nothing is drawn.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Random
    {
        private static int currentSeed = Environment.TickCount;
        private static System.Random generator = new System.Random(currentSeed);

        /// <summary>Setting it reseeds the generator (Unity 4 API).</summary>
        public static int seed
        {
            get => currentSeed;
            set
            {
                currentSeed = value;
                generator = new System.Random(value);
            }
        }

        /// <summary>In [0, 1].</summary>
        public static float value => (float)generator.NextDouble();

        /// <summary>In [min, max).</summary>
        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);

        /// <summary>In [min, max].</summary>
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public static class Input
    {
        /// <summary>True during the frame after Host.PressKey(key).</summary>
        public static bool GetKeyDown(KeyCode key) => Host.IsKeyDown(key);
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; } = -2;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>JEWELIFE_DATA when set, else "save" under the current directory; made when missing, as Unity's always exists.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("JEWELIFE_DATA");
                return Directory.CreateDirectory(string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "save") : path).FullName;
            }
        }

        public static void OpenURL(string url) => Host.Report("url " + url);

        public static void Quit() => Host.QuitRequested = true;

        public static void LoadLevel(string name)
        {
            if (Host.LevelLoader == null)
            {
                Debug.LogError("Application.LoadLevel(" + name + "): no level loader");
                return;
            }

            Host.LevelLoader(name);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public struct LayerMask
    {
        /// <summary>The project's layers: Unity's built-in ones; a user layer is defined by the first use of its name.</summary>
        private static readonly string[] Names =
            {
                "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null
            };

        public static int NameToLayer(string layerName)
        {
            lock (Names)
            {
                var index = Array.IndexOf(Names, layerName);
                if (index < 0)
                {
                    index = Array.FindIndex(Names, 8, n => n == null);
                    if (index >= 0)
                    {
                        Names[index] = layerName;
                    }
                }

                return index;
            }
        }
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public class Texture : Object
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Material : Object
    {
        public Material(string name)
        {
            this.name = name;
        }

        public Material(Material source)
        {
            this.name = source.name;
            this.mainTexture = source.mainTexture;
        }

        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
        /// <summary>Screen and world coordinates are the same here (1:1, z kept).</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }
}
