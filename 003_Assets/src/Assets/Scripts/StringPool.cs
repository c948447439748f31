using System.Globalization;

namespace Assets.Scripts
{
    /// <summary>
    /// Cached texts of small numbers, so that labels updated every frame do not allocate strings.
    /// </summary>
    public static class StringPool
    {
        #region Constants and Fields

        /// <summary>
        /// Numbers below this are cached.
        /// </summary>
        private const int ScoreCacheSize = 1024;

        /// <summary>
        /// Times below this (in seconds) are cached.
        /// </summary>
        private const int TimeCacheSize = 3600;

        private static readonly string[] scoreNumbers = new string[ScoreCacheSize];

        private static readonly string[] timeNumbers = new string[TimeCacheSize];

        #endregion

        #region Public Methods

        /// <summary>
        /// The number as text.
        /// </summary>
        /// <param name="number">The number.</param>
        /// <returns>Its decimal text.</returns>
        public static string GetScoreNumber(int number)
        {
            if (number < 0 || number >= ScoreCacheSize)
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }

            var text = scoreNumbers[number];
            if (text == null)
            {
                text = number.ToString(CultureInfo.InvariantCulture);
                scoreNumbers[number] = text;
            }

            return text;
        }

        /// <summary>
        /// A time as minutes and seconds ("m:ss").
        /// </summary>
        /// <param name="seconds">The time in seconds.</param>
        /// <returns>The text, e.g. "1:05".</returns>
        public static string GetTimeNumber(int seconds)
        {
            if (seconds >= TimeCacheSize)
            {
                return FormatTime(seconds);
            }

            var text = timeNumbers[seconds];
            if (text == null)
            {
                text = FormatTime(seconds);
                timeNumbers[seconds] = text;
            }

            return text;
        }

        #endregion

        #region Methods

        private static string FormatTime(int seconds)
        {
            return (seconds / 60).ToString(CultureInfo.InvariantCulture) + ":" + (seconds % 60).ToString("00", CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
