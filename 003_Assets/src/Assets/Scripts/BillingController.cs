/*
 * Runs the purchase menu for two in-app items, remove-ads and fill-treasury, through a Java
 * billingController object read from the current activity. Enable slides the menu in, shows
 * loading labels and asks the plugin for item status. The reply arrives as a string in
 * OnItemsResult, and the outcome of a purchase started by a button arrives in OnBuyResult. Both
 * apply owned items to the saved player model through TurnOffAds and FillTreasury, and Disable
 * slides the menu out before deactivating it.
 */
using System.Collections;
using System.Collections.Generic;
using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
    public class BillingController : MonoBehaviour
    {
        public GameObject MenuPanel;
        public GameObject MenuContainer;
        public GameObject ButtonBuyAds;
        public UILabel ButtonBuyAdsLabel;
        public UILabel LabelLoadingAds;
        public GameObject ButtonBuyTreasury;
        public UILabel ButtonBuyTreasuryLabel;
        public UILabel LabelLoadingTreasury;
        public GameObject ButtonBillingRestore;

        public AdMobBanner AdMobBanner;

        /// <summary>
        /// Set by Buy and cleared only when OnBuyResult runs, so buy clicks are ignored until the
        /// plugin answers.
        /// </summary>
        private bool buyInProgress;
        private AndroidJavaObject controller;
        private bool pluginInitialized;

        private void Start()
        {
            NGUITools.SetActive(MenuPanel, false);

            InitializeBilling();

            UIEventListener.Get(ButtonBuyAds).onClick = OnBuyAdsClick;
            UIEventListener.Get(ButtonBuyTreasury).onClick = OnBuyTreasuryClick;

            NGUITools.SetActive(ButtonBuyAds, false);
            NGUITools.SetActive(LabelLoadingAds.gameObject, true);
            NGUITools.SetActive(ButtonBuyTreasury, false);
            NGUITools.SetActive(LabelLoadingTreasury.gameObject, true);
        }

        private void InitializeBilling()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            controller = activity.Get<AndroidJavaObject>("billingController");

            // Sends initialize to the plugin at most once per component instance.
            if (!pluginInitialized)
            {
                controller.Call("initialize");
                pluginInitialized = true;
            }

            ButtonBillingRestore.SetActive(false);
        }

        /// <summary>
        /// Expects a semicolon-separated reply whose first element is "true" and whose other
        /// elements are id:x:owned triples. For example,
        /// "true;turn_off_ads:x:true;fill_treasury:x:false" removes ads and shows the treasury
        /// price. Any other first element puts ERROR on both loading labels.
        /// </summary>
        public void OnItemsResult(string result)
        {
            Debug.Log("unity/JeweLife query items result: " + result);

            string[] items = result.Split(';');
            if (items.Length <= 0 || items[0] != "true")
            {
                LabelLoadingAds.text = "ERROR";
                LabelLoadingTreasury.text = "ERROR";
                return;
            }

            NGUITools.SetActive(ButtonBuyAds, true);
            NGUITools.SetActive(LabelLoadingAds.gameObject, false);
            NGUITools.SetActive(ButtonBuyTreasury, true);
            NGUITools.SetActive(LabelLoadingTreasury.gameObject, false);

            PlayerModel playerModel = SerializationHelper.PlayerModel;

            // Ownership is cleared before the reply is applied, so items the store does not report
            // as owned lose their effect. The leading "true" element matches no case and is
            // skipped.
            for (int i = 0; i < playerModel.PaidTreasuryMatrix.Length; i++)
            {
                playerModel.PaidTreasuryMatrix[i] = false;
            }
            playerModel.Code1 = 0;
            playerModel.Code2 = 0;
            playerModel.Code3 = 0;

            foreach (string item in items)
            {
                string[] field = item.Split(':');
                switch (field[0])
                {
                    case "turn_off_ads":
                    case "turn_off_ads_jewelife":
                        if (field[2] == "true")
                        {
                            TurnOffAds(playerModel);
                        }
                        else
                        {
                            ButtonBuyAdsLabel.text = "BUY 0.99$";
                        }
                        break;
                    case "fill_treasury":
                    case "fill_treasury_jewelife":
                        if (field[2] == "true")
                        {
                            FillTreasury(playerModel);
                        }
                        else
                        {
                            ButtonBuyTreasuryLabel.text = "BUY 3.99$";
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Expects "true;&lt;item id&gt;" on success. The finally block clears buyInProgress on
        /// every reply, including failures and replies that throw while being parsed.
        /// </summary>
        public void OnBuyResult(string result)
        {
            try
            {
                Debug.Log("unity/JeweLife buy item result: " + result);

                string[] fields = result.Split(';');

                if (fields[0] != "true") return;

                if (fields[1] == "turn_off_ads" || fields[1] == "turn_off_ads_jewelife")
                {
                    TurnOffAds(SerializationHelper.PlayerModel);
                }
                else if (fields[1] == "fill_treasury" || fields[1] == "fill_treasury_jewelife")
                {
                    FillTreasury(SerializationHelper.PlayerModel);
                }
            }
            finally
            {
                buyInProgress = false;
            }
        }

        private void LoadStatus()
        {
            controller.Call("requestItems", "turn_off_ads,fill_treasury");
        }

        private void Buy(string id)
        {
            buyInProgress = true;
            controller.Call("buyItem", id);
        }

        public void Enable()
        {
            // The menu starts 1000 units to the left and tweens to the origin in 0.5 s.
            MenuContainer.transform.localPosition = new Vector3(-1000, 0, -100);
            NGUITools.SetActive(MenuPanel, true);
            TweenPosition.Begin(MenuContainer, 0.5f, new Vector3());

            NGUITools.SetActive(ButtonBuyAds, false);
            NGUITools.SetActive(LabelLoadingAds.gameObject, true);
            NGUITools.SetActive(ButtonBuyTreasury, false);
            NGUITools.SetActive(LabelLoadingTreasury.gameObject, true);

            LoadStatus();
        }

        private void OnBuyAdsClick(GameObject a)
        {
            if (!buyInProgress) Buy("turn_off_ads");
        }

        private void OnBuyTreasuryClick(GameObject a)
        {
            if (!buyInProgress) Buy("fill_treasury");
        }

        /// <summary>
        /// Marks every PaidTreasuryMatrix entry as paid and replaces the buy button with a COMPLETE
        /// label.
        /// </summary>
        private void FillTreasury(PlayerModel playerModel)
        {
            NGUITools.SetActive(ButtonBuyTreasury, false);
            NGUITools.SetActive(LabelLoadingTreasury.gameObject, true);

            LabelLoadingTreasury.text = "COMPLETE";
            for (int i = 0; i < playerModel.PaidTreasuryMatrix.Length; i++)
            {
                playerModel.PaidTreasuryMatrix[i] = true;
            }
        }

        /// <summary>
        /// Writes the three code values into the model as they stand, then switches ads off on the
        /// banner.
        /// </summary>
        private void TurnOffAds(PlayerModel playerModel)
        {
            NGUITools.SetActive(ButtonBuyAds, false);
            NGUITools.SetActive(LabelLoadingAds.gameObject, true);

            LabelLoadingAds.text = "COMPLETE";
            playerModel.Code1 = 7;
            playerModel.Code2 = 8;
            playerModel.Code3 = 2;
            AdMobBanner.DisableAds();
        }

        /// <summary>
        /// The panel is deactivated only after the 0.5 s slide, so it stays visible while moving
        /// out.
        /// </summary>
        public void Disable()
        {
            TweenPosition.Begin(MenuContainer, 0.5f, new Vector3(-1000, 0, -100));
            StartCoroutine(HidePanel(0.5f));
        }

        private IEnumerator HidePanel(float slideDuration)
        {
            yield return new WaitForSeconds(slideDuration);
            NGUITools.SetActive(MenuPanel, false);
        }
    }
}
