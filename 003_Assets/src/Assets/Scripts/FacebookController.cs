/*
 * Drives one login/logout button for Facebook and keeps a saved auto-login flag in step with the
 * session. Start either waits for AndroidGameServices to finish connecting and then logs in
 * automatically, or shows the button; both paths initialise the SDK and continue in
 * OnInitComplete. Successful logins reach ProcessLoggedIn, which starts a coroutine fetching the
 * first name for the label. SetEnabled is the outside switch for the button.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;
using GameSerializer;
using UnityEngine;

namespace Assets.Scripts
{
    public class FacebookController : MonoBehaviour
    {
        public GameObject ButtonLogin;

        public UILabel LabelLogin;

        public AndroidGameServices AndroidGameServices;

        /// <summary>
        /// isButtonEnabled holds what SetEnabled last asked for; isButtonVisible mirrors the last
        /// SetVisibility call.
        /// </summary>
        private bool isButtonEnabled;

        private bool isButtonVisible;

        private bool isConnected;

        private bool isWaitingAutoLogin;

        /// <summary>
        /// True while a first-name request is outstanding; MaintenanceCoroutine polls it and the
        /// callback clears it.
        /// </summary>
        private bool isWaitingMaintetanceCallback;

        public bool IsConnectInProgress { get; private set; }

        public string UserName { get; private set; }

        private IEnumerator Start()
        {
            UIEventListener.Get(ButtonLogin).onClick = OnLoginClick;

            isButtonVisible = false;
            isConnected = false;

            if (SerializationHelper.PlayerModel.AutoLoginFacebook)
            {
                // Hides the button so it cannot be pressed during the delayed automatic login.
                isWaitingAutoLogin = true;
                SetVisibility(false);

                yield return new WaitForSeconds(2f);

                // Polls once per second until AndroidGameServices finishes connecting; only then
                // does the Facebook login begin.
                while (AndroidGameServices.IsConnectInProgress)
                {
                    yield return new WaitForSeconds(1f);
                }

                IsConnectInProgress = true;
                isWaitingAutoLogin = false;
                LabelLogin.text = "Logout";

                FB.Init(() => OnInitComplete(true));
            }
            else
            {
                IsConnectInProgress = false;
                LabelLogin.text = "Login with Facebook";
                SetVisibility(true);

                FB.Init(() => OnInitComplete(false));
            }
        }

        private void OnLoginClick(GameObject unused)
        {
            // Clicks are ignored while the button is disabled or either service is still
            // connecting.
            if (!isButtonEnabled || IsConnectInProgress || AndroidGameServices.IsConnectInProgress)
            {
                return;
            }

            if (isConnected)
            {
                isConnected = false;
                UserName = null;
                FB.Logout();

                LabelLogin.text = "Login with Facebook";
                SetVisibility(true);

                // Clearing and saving the flag stops the next launch from logging in
                // automatically.
                if (SerializationHelper.PlayerModel.AutoLoginFacebook)
                {
                    SerializationHelper.PlayerModel.AutoLoginFacebook = false;
                    SerializationHelper.SaveGame();
                }
            }
            else
            {
                LabelLogin.text = "Logout";
                IsConnectInProgress = true;
                SetVisibility(false);

                FB.Login("public_profile,user_friends,publish_actions", LoginCallback);
            }
        }

        private void OnInitComplete(bool login)
        {
            Debug.Log("C# OnInitComplete, auto login: " + login);

            FB.ActivateApp();

            // Only the auto-login path logs in here; with login false the SDK is just initialised
            // and activated, and the user must press the button.
            if (login && !FB.IsLoggedIn)
            {
                FB.Login("public_profile,user_friends,publish_actions", LoginCallback);
            }
            else if (login && FB.IsLoggedIn)
            {
                ProcessLoggedIn();
            }
        }

        private void LoginCallback(FBResult result)
        {
            Debug.Log("C# LoginCallback Text: " + result.Text + "; Error: " + result.Error);
            // The result is disposed right after logging; only FB.IsLoggedIn decides the outcome
            // below.
            result.Dispose();

            if (FB.IsLoggedIn)
            {
                ProcessLoggedIn();
            }
            else
            {
                isConnected = false;
                IsConnectInProgress = false;
                LabelLogin.text = "Login with Facebook";
                SetVisibility(isButtonEnabled);
                // On failure the state returns to logged out and coroutines on this object, such
                // as the name fetch, are stopped.
                StopAllCoroutines();
            }
        }

        private void ProcessLoggedIn()
        {
            IsConnectInProgress = false;
            isConnected = true;
            LabelLogin.text = "Logout";
            // The button reappears only if SetEnabled last allowed it.
            SetVisibility(isButtonVisible = isButtonEnabled);

            StartCoroutine(MaintenanceCoroutine());

            if (!SerializationHelper.PlayerModel.AutoLoginFacebook)
            {
                SerializationHelper.PlayerModel.AutoLoginFacebook = true;
                SerializationHelper.SaveGame();
            }
        }

        /// <summary>
        /// Sets the view state.
        /// </summary>
        /// <param name="enable">Enable.</param>
        public void SetEnabled(bool enable)
        {
            isButtonEnabled = enable;

            // Three checks in order: hide when disabled, show when enabled and nothing is
            // connecting, and hide again when visible during a connect or pending auto-login.
            if (!isButtonEnabled && isButtonVisible)
            {
                SetVisibility(false);
            }

            if (isButtonEnabled && !isButtonVisible && !IsConnectInProgress && !isWaitingAutoLogin)
            {
                SetVisibility(true);
            }

            if (isButtonVisible)
            {
                if (IsConnectInProgress || isWaitingAutoLogin)
                {
                    SetVisibility(false);
                }
            }

            // With a name known the label reads the name followed by "(tap to logout)"; connected
            // without a name it reads "Logout".
            if (!isConnected)
            {
                LabelLogin.text = "Login with Facebook";
            }
            else if (UserName != null && UserName.Length > 0)
            {
                LabelLogin.text = UserName + " (tap to logout)";
            }
            else
            {
                LabelLogin.text = "Logout";
            }
        }

        private void SetVisibility(bool visible)
        {
            isButtonVisible = visible;
            NGUITools.SetActive(ButtonLogin, visible);
        }

        private IEnumerator MaintenanceCoroutine()
        {
            Debug.Log("Started Facebook maintenance");

            // Repeats the request while logged in and no name is known; a failed parse leaves
            // UserName empty, so another request follows.
            while (FB.IsLoggedIn && (UserName == null || UserName.Length == 0))
            {
                isWaitingMaintetanceCallback = true;
                FB.API("/me?fields=first_name", HttpMethod.GET, MaintenanceCoroutineCallback);

                // Checks the callback flag every five seconds, so the label can lag a reply by up
                // to that long.
                while (isWaitingMaintetanceCallback)
                {
                    yield return new WaitForSeconds(5f);
                }
            }

            if (!isConnected)
            {
                LabelLogin.text = "Login with Facebook";
            }
            else if (UserName != null && UserName.Length > 0)
            {
                LabelLogin.text = UserName + " (tap to logout)";
            }
            else
            {
                LabelLogin.text = "Logout";
            }
        }

        private void MaintenanceCoroutineCallback(FBResult result)
        {
            try
            {
                Debug.Log("Response from Facebook: " + result.Text);

                var response = (Dictionary<string, object>)Json.Deserialize(result.Text);
                // Throws if the reply is not a JSON object or lacks first_name; the catch logs it
                // and leaves UserName unchanged.
                UserName = response["first_name"].ToString();
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Can't deserialize Facebook result: " + e);
            }
            finally
            {
                // Runs on success or failure so the waiting loop in MaintenanceCoroutine moves on.
                isWaitingMaintetanceCallback = false;
                result.Dispose();
            }
        }
    }
}
