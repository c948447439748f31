/*
 * Shows a randomly chosen background as three textured parts (top, middle, bottom) and cross-fades
 * to a new one using two alternating widget sets. ChangeBackground picks an index different from
 * the current one, and SetBackground swaps sets. The first call shows the image at once with a
 * shared simple material. Later calls give each set its own fade materials, tween the old set out
 * and the new set in, and OptimizeAndFinish hides the old set and returns to the simple material
 * after one second. inProgress blocks new changes meanwhile, and FixedUpdate resizes the widgets
 * when the UI root's height changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts
{
    public class BackgroundManager : MonoBehaviour
    {
        public UIRoot GuiRoot;

        public Texture2D[] BackgroundImages;
        public Vector2[] BackgroundSizes;

        public UITexture Top1;
        public UITexture Top2;
        public UITexture Mid1;
        public UITexture Mid2;
        public UITexture Bot1;
        public UITexture Bot2;

        public Material SimpleShaderMaterial;
        public Material FadeShaderMaterialFirst;
        public Material FadeShaderMaterialLast;

        private Material fadeMaterialLast1;
        private Material fadeMaterialFirst1;
        private Material fadeMaterialLast2;
        private Material fadeMaterialFirst2;

        public AdjustHeight RootAdjustment;

        private int backgroundIndex;
        private bool backgroundVisible;
        private int widgetIndex;
        private UITexture top;
        private UITexture mid;
        private UITexture bot;
        private float activeHeight;
        private bool started;
        private bool inProgress;

        /// <summary>
        /// Guarded by started because ChangeBackground also calls it, so the material copies exist
        /// even if a change comes before Unity runs Start. Copying keeps texture changes off the
        /// shared material assets.
        /// </summary>
        private void Start()
        {
            if (started) return;

            SimpleShaderMaterial = new Material(SimpleShaderMaterial);
            fadeMaterialLast1 = new Material(FadeShaderMaterialLast);
            fadeMaterialFirst1 = new Material(FadeShaderMaterialFirst);
            fadeMaterialLast2 = new Material(FadeShaderMaterialLast);
            fadeMaterialFirst2 = new Material(FadeShaderMaterialFirst);

            started = true;
            backgroundIndex = -1;
            activeHeight = GuiRoot.activeHeight;
            SetSimpleMaterial();
        }

        private void FixedUpdate()
        {
            // Resizes only after a height change of at least 0.1 and once a background has been
            // chosen, since UpdateBackgroundSize indexes BackgroundSizes with backgroundIndex.
            if (Mathf.Abs(GuiRoot.activeHeight - activeHeight) < 0.1f
                || backgroundIndex == -1) return;

            activeHeight = GuiRoot.activeHeight;
            UpdateBackgroundSize();

        }

        private void SetBackground(int index)
        {
            if (backgroundIndex == index) return;

            inProgress = true;

            // top, mid and bot still point at the outgoing set here, so these tweens fade the old
            // image out over one second.
            if (backgroundVisible)
            {
                SetTransparentMaterial();

                TweenAlpha.Begin(top.gameObject, 1.0f, 0.0f);
                TweenAlpha.Begin(mid.gameObject, 1.0f, 0.0f);
                TweenAlpha.Begin(bot.gameObject, 1.0f, 0.0f);
            }
            else
            {
                SetSimpleMaterial();
            }

            // Alternates between 0 and 1, so Top1/Mid1/Bot1 and Top2/Mid2/Bot2 take turns as the
            // incoming set.
            widgetIndex = (++widgetIndex) % 2;
            NGUITools.SetActive((top = (widgetIndex == 0 ? Top1 : Top2)).gameObject, true);
            NGUITools.SetActive((mid = (widgetIndex == 0 ? Mid1 : Mid2)).gameObject, true);
            NGUITools.SetActive((bot = (widgetIndex == 0 ? Bot1 : Bot2)).gameObject, true);

            // Must run before backgroundIndex changes, so that the outgoing set's fade materials
            // get the old texture and the incoming set's get the new one.
            if (backgroundVisible)
            {
                (widgetIndex == 0 ? fadeMaterialLast2 : fadeMaterialLast1).mainTexture = BackgroundImages[backgroundIndex];
                (widgetIndex == 0 ? fadeMaterialFirst2 : fadeMaterialFirst1).mainTexture = BackgroundImages[backgroundIndex];
            }

            backgroundIndex = index;
            SimpleShaderMaterial.mainTexture = BackgroundImages[index];

            if (backgroundVisible)
            {
                (widgetIndex == 0 ? fadeMaterialLast1 : fadeMaterialLast2).mainTexture = BackgroundImages[index];
                (widgetIndex == 0 ? fadeMaterialFirst1 : fadeMaterialFirst2).mainTexture = BackgroundImages[index];
                TweenAlpha.Begin(top.gameObject, 1.0f, 1.0f);
                TweenAlpha.Begin(mid.gameObject, 1.0f, 1.0f);
                TweenAlpha.Begin(bot.gameObject, 1.0f, 1.0f);

                StartCoroutine(OptimizeAndFinish());
            }
            else
            {
                // On the first call nothing is fading, so the other set is hidden and made
                // transparent, ready to fade in on the next change.
                NGUITools.SetActive((widgetIndex == 0 ? Top2 : Top1).gameObject, false);
                (widgetIndex == 0 ? Top2 : Top1).color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                NGUITools.SetActive((widgetIndex == 0 ? Mid2 : Mid1).gameObject, false);
                (widgetIndex == 0 ? Mid2 : Mid1).color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                NGUITools.SetActive((widgetIndex == 0 ? Bot2 : Bot1).gameObject, false);
                (widgetIndex == 0 ? Bot2 : Bot1).color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                inProgress = false;
            }

            UpdateBackgroundSize();
            backgroundVisible = true;
        }

        private void SetSimpleMaterial()
        {
            Top1.material = SimpleShaderMaterial;
            Top2.material = SimpleShaderMaterial;
            Mid1.material = SimpleShaderMaterial;
            Mid2.material = SimpleShaderMaterial;
            Bot1.material = SimpleShaderMaterial;
            Bot2.material = SimpleShaderMaterial;
        }

        /// <summary>
        /// Each set gets its own fade materials so both images can be drawn at once; top and bottom
        /// share the First copy and the middle uses the Last copy.
        /// </summary>
        private void SetTransparentMaterial()
        {
            Top1.material = fadeMaterialFirst1;
            Top2.material = fadeMaterialFirst2;
            Mid1.material = fadeMaterialLast1;
            Mid2.material = fadeMaterialLast2;
            Bot1.material = fadeMaterialFirst1;
            Bot2.material = fadeMaterialFirst2;
        }

        /// <summary>
        /// Scales to the root height only when that scale exceeds the one that fits a width of 640;
        /// otherwise sizes are left unchanged. For a 640x960 image and height 1136 the factor is
        /// about 1.183, so all three parts are 757 wide. Top and bottom are 1136 high and the
        /// middle is 640 high, with a UV rect starting near 0.218 and spanning about 0.563, while
        /// extra of about 0.782 offsets the top and bottom.
        /// </summary>
        private void UpdateBackgroundSize()
        {
            Vector2 backgroundSize = BackgroundSizes[backgroundIndex];
            const int targetSize = 640;
            
            float factorWidth = targetSize / backgroundSize.x;

            float actualFactor = GuiRoot.activeHeight / backgroundSize.y;

            if (actualFactor > factorWidth)
            {
                float height = backgroundSize.y * actualFactor;
                float extra = 1.0f - ((height - targetSize) / 2.0f / height);
                top.GetComponent<UIWidget>().SetDimensions(Mathf.RoundToInt(backgroundSize.x * actualFactor), Mathf.RoundToInt(height ));
                top.uvRect = new Rect(0.0f, extra, 1.0f, 1.0f);
                mid.GetComponent<UIWidget>().SetDimensions(Mathf.RoundToInt(backgroundSize.x * actualFactor), Mathf.RoundToInt(targetSize));
                mid.uvRect = new Rect(0.0f, (1.0f - targetSize / height) / 2.0f, 1.0f, targetSize / height);
                bot.GetComponent<UIWidget>().SetDimensions(Mathf.RoundToInt(backgroundSize.x * actualFactor), Mathf.RoundToInt(height));
                bot.uvRect = new Rect(0.0f, -extra, 1.0f, 1.0f);
            }

        }

        /// <summary>
        /// Waits out the one-second tweens and the end of that frame before hiding the outgoing
        /// set; finally clears inProgress even if hiding throws.
        /// </summary>
        private IEnumerator OptimizeAndFinish()
        {
            yield return new WaitForSeconds(1.0f);
            yield return new WaitForEndOfFrame();

            try
            {
                NGUITools.SetActive((widgetIndex == 0 ? Top2 : Top1).gameObject, false);
                NGUITools.SetActive((widgetIndex == 0 ? Mid2 : Mid1).gameObject, false);
                NGUITools.SetActive((widgetIndex == 0 ? Bot2 : Bot1).gameObject, false);

                SetSimpleMaterial();
            }
            finally
            {
                inProgress = false;
            }
        }

        public void ChangeBackground()
        {
            if (inProgress) return;
            Start();

            int newIndex = Random.Range(0, BackgroundImages.Length);
            // Redraws until the index differs from the current one; with a single image the first
            // draw is kept, and the initial -1 never matches.
            while (newIndex == backgroundIndex && BackgroundImages.Length > 1)
            {
                newIndex = Random.Range(0, BackgroundImages.Length);
            }

            SetBackground(newIndex);
        }
    }
}
