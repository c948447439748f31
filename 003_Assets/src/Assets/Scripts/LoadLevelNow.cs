/*
 * Sets the target frame rate to 60, waits two seconds, then loads the scene named in LevelName.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Scripts
{
    public class LoadLevelNow : MonoBehaviour
    {
        public string LevelName;

        private IEnumerator Start()
        {
            Application.targetFrameRate = 60;
            yield return new WaitForSeconds(2f);
            Application.LoadLevel(LevelName);
        }
    }
}
