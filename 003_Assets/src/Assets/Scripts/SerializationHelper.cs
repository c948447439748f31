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

        private static readonly GameSerializer.GameModelSerializer serializer = new GameSerializer.GameModelSerializer();

        private static PlayerModel playerModel;

        #endregion

        #region Properties

        /// <summary>
        /// The player model, loaded from the save on first use (a new one when there is no save).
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
        /// Writes the player model to the save file.
        /// </summary>
        public static void SaveGame()
        {
            var model = PlayerModel;
            using (var stream = File.Create(SavePath))
            {
                serializer.Serialize(stream, model);
            }
        }

        /// <summary>
        /// A deep copy of a game, made through the serializer.
        /// </summary>
        /// <param name="gameData">The game to copy.</param>
        /// <returns>The copy.</returns>
        public static GameData Clone(GameData gameData)
        {
            return (GameData)serializer.DeepClone(gameData);
        }

        #endregion

        #region Methods

        private static PlayerModel Load()
        {
            if (!File.Exists(SavePath))
            {
                return new PlayerModel(true);
            }

            PlayerModel model;
            using (var stream = File.OpenRead(SavePath))
            {
                model = (PlayerModel)serializer.Deserialize(stream, null, typeof(PlayerModel));
            }

            model.FixVersion();
            foreach (var scoreData in model.Scores.Values)
            {
                scoreData.UpdateAfterDeserialization();
            }

            return model;
        }

        #endregion
    }
}
