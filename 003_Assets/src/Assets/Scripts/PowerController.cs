/*
 * Shows one power icon for a cell type: the sprite starts gray, and Deactivate grays it again and
 * stops its particle effect including children.
 */
using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
    public class PowerController : MonoBehaviour
    {
        public CellType CellType;
        public UISprite Sprite;
        public Color GrayColor;
        public ParticleSystem Effect;

        void Start()
        {
            Sprite.color = GrayColor;
        }

        public void Deactivate()
        {
            Sprite.color = GrayColor;
            Effect.Stop(true);
        }
    }
}
