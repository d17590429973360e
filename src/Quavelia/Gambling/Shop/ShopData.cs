/*
 * Holds the shop's cost multiplier and chaos-shop flag as a Godot resource. Init restores the
 * multiplier to its default of 1 and clears the flag.
 */
using Godot;

namespace Quavelia.Gambling.Shop
{
    [GlobalClass]
    public partial class ShopData : Resource
    {
        public float ShopCostMultiplierDefault => 1f;
        public float ShopCostMultiplierMin => 0.05f;

        private float _shopCostMultiplier;
        public float ShopCostMultiplier { get => _shopCostMultiplier; set => _shopCostMultiplier = value; }

        private bool _forceChaosShop;
        public bool ForceChaosShop { get => _forceChaosShop; set => _forceChaosShop = value; }

        /// <summary>
        /// Until this runs, the multiplier keeps the field default of 0.
        /// </summary>
        public void Init()
        {
            ShopCostMultiplier = ShopCostMultiplierDefault;
            ForceChaosShop = false;
        }
    }
}
