using System;
using System.Collections.Generic;
using System.IO;
using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Loads and saves the player model (options, scores, saved games, treasury) in the persistent data folder.
    /// </summary>
    public static class SerializationHelper
    {
        #region Constants and Fields

        /// <summary>
        /// Name of the save file in Application.persistentDataPath.
        /// </summary>
        private const string SaveFileName = "player.dat";

        private const string TempFileSuffix = ".tmp";

        private const string CorruptFileSuffix = ".corrupt";

        private static readonly GameSerializer.GameModelSerializer serializer = new GameSerializer.GameModelSerializer();

        private static PlayerModel playerModel;

        #endregion

        #region Properties

        /// <summary>
        /// The player model, loaded from the save on first use (a new one when there is no readable save).
        /// </summary>
        public static PlayerModel PlayerModel
        {
            get
            {
                if (playerModel == null)
                {
                    playerModel = Load();
                }

                return playerModel;
            }
        }

        private static string SavePath
        {
            get
            {
                return Path.Combine(Application.persistentDataPath, SaveFileName);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the player model to the save file. The model is written to a temporary file first and then moved
        /// over the save, so that an interrupted write leaves the previous save intact.
        /// </summary>
        public static void SaveGame()
        {
            var model = PlayerModel;
            var path = SavePath;
            var tempPath = path + TempFileSuffix;

            try
            {
                var folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                using (var stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    serializer.Serialize(stream, model);
                    stream.Flush(true);
                }

                File.Move(tempPath, path, true);
            }
            catch (Exception e)
            {
                Debug.LogError("unity/JeweLife cannot save the game to " + path + ": " + e.Message);
                TryDelete(tempPath);
            }
        }

        /// <summary>
        /// A deep copy of a game, made through the serializer.
        /// </summary>
        /// <param name="gameData">The game to copy (null gives null).</param>
        /// <returns>The copy.</returns>
        public static GameData Clone(GameData gameData)
        {
            if (gameData == null)
            {
                return null;
            }

            return (GameData)serializer.DeepClone(gameData);
        }

        #endregion

        #region Methods

        private static PlayerModel Load()
        {
            var model = Read(SavePath) ?? new PlayerModel(true);

            model.FixVersion();

            if (model.Scores == null)
            {
                model.Scores = new Dictionary<GameType, ScoreData>();
            }

            if (model.SavedGames == null)
            {
                model.SavedGames = new Dictionary<GameType, GameData>();
            }

            foreach (var scoreData in model.Scores.Values)
            {
                if (scoreData == null)
                {
                    continue;
                }

                if (scoreData.Rows == null)
                {
                    scoreData.Rows = new List<ScoreRow>();
                }

                scoreData.UpdateAfterDeserialization();
            }

            return model;
        }

        private static PlayerModel Read(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (stream.Length == 0)
                    {
                        throw new InvalidDataException("the save file is empty");
                    }

                    var model = (PlayerModel)serializer.Deserialize(stream, null, typeof(PlayerModel));
                    if (model == null)
                    {
                        throw new InvalidDataException("the save file holds no player model");
                    }

                    return model;
                }
            }
            catch (Exception e)
            {
                // keep the unreadable save aside: the next save would overwrite it
                Debug.LogError("unity/JeweLife cannot read the save " + path + ", starting anew: " + e.Message);
                try
                {
                    File.Copy(path, path + CorruptFileSuffix, true);
                }
                catch (Exception copyException)
                {
                    Debug.LogWarning("unity/JeweLife cannot keep the unreadable save: " + copyException.Message);
                }

                return null;
            }
        }

        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
                // nothing more to do: the next save overwrites it
            }
        }

        #endregion
    }
}
