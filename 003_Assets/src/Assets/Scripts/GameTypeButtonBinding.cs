/*
 * Serializable button-to-game-type pairing, so lists of them show in the inspector.
 */
using System;
using UnityEngine;

namespace Assets.Scripts
{
    [Serializable]
    public class GameTypeButtonBinding
    {
        public GameObject Button;

        public GameModel.GameType GameType;
    }
}
