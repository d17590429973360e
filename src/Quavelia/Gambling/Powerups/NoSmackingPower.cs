/*
 * Sets the spinner data's NoSmacking flag on every call, true while at least one of this powerup
 * is held.
 */
using Godot;

namespace Quavelia.Gambling.Powerups{
    public class NoSmackingPower : PowerupEffect
    {
        private string description = "Your hooves";

        public override string Description => description;
        
        public override void ApplyEffect()
        {
            DataManager.Instance.SpinnerDataInstance.NoSmacking = _powerupCount > 0;
        }

    }
}
