/*
 * Inspector-filled registry of effect resources: six animated sprite pools and seven sound clips,
 * with PrismaticSound having no matching pool. CheckPoolSize forwards the same check to each pool
 * in turn.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class EffectsModel : MonoBehaviour
    {
        public AnimatedSpritePool Explosion9Pool;

        public AudioClip Explosion9Sound;

        public AnimatedSpritePool FireLinePool;

        public AudioClip FireLineSound;

        public AnimatedSpritePool YellowSpiralPool;

        public AudioClip CrossStarsSound;

        public AnimatedSpritePool LightningPool;

        public AudioClip LightningSound;

        public AnimatedSpritePool GreenSplashPool;

        public AudioClip GreenPuffSound;

        public AnimatedSpritePool PurpleSplashPool;

        public AudioClip PurpleSplashSound;

        public AudioClip PrismaticSound;

        /// <summary>
        /// Calls CheckPoolSize on all six pools; any pool field left unassigned raises a
        /// NullReferenceException here.
        /// </summary>
        public void CheckPoolSize()
        {
            Explosion9Pool.CheckPoolSize();
            FireLinePool.CheckPoolSize();
            YellowSpiralPool.CheckPoolSize();
            LightningPool.CheckPoolSize();
            GreenSplashPool.CheckPoolSize();
            PurpleSplashPool.CheckPoolSize();
        }
    }
}
