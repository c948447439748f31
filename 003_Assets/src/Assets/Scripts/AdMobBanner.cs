using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// The ad banner placeholder: shown unless the player has bought the removal of ads.
    /// </summary>
    public class AdMobBanner : MonoBehaviour
    {
        #region Constants and Fields

        /// <summary>
        /// The banner placeholder object.
        /// </summary>
        public GameObject Banner;

        #endregion

        #region Public Methods

        /// <summary>
        /// Hides the banner for good (ads bought off).
        /// </summary>
        public void DisableAds()
        {
            NGUITools.SetActive(this.Banner, false);
        }

        #endregion

        #region Methods

        private void Start()
        {
            NGUITools.SetActive(this.Banner, !AdsTurnedOff(SerializationHelper.PlayerModel));
        }

        /// <summary>
        /// Whether the saved codes say that ads were bought off (as BillingController.TurnOffAds writes them).
        /// </summary>
        private static bool AdsTurnedOff(PlayerModel playerModel)
        {
            return playerModel.Code1 == 7 && playerModel.Code2 == 8 && playerModel.Code3 == 2;
        }

        #endregion
    }
}
