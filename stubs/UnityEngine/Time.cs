// Stand-in for UnityEngine.Time (Unity engine): the simulated clock that Host.Frame advances; deltaTime is scaled by
// timeScale (and is fixedDeltaTime inside FixedUpdate), realtimeSinceStartup is not.
namespace UnityEngine
{
    public static class Time
    {
        internal static double scaledTime;
        internal static double realTime;
        internal static float delta;
        internal static float unscaledDelta;
        internal static bool inFixedStep;

        public static float deltaTime => inFixedStep ? fixedDeltaTime : delta;

        public static float realtimeSinceStartup => (float)realTime;

        public static int frameCount { get; internal set; }

        public static float fixedDeltaTime { get; set; } = 1f / 60f;

        public static float timeScale { get; set; } = 1f;
    }
}
