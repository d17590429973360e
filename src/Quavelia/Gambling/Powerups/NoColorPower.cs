/*
 * Shows or hides the NoColorRender control under the viewport's 2D camera when the powerup count
 * switches between zero and nonzero.
 */
using Godot;

namespace Quavelia.Gambling.Powerups{
    public class NoColorPower : PowerupEffect
    {
        private bool _noColor;
        private string description = "Your colorful perception";

        public override string Description => description;

        public override void ApplyEffect()
        {
            bool shouldBeActive = _powerupCount != 0;

            // Acting only on a change skips the node lookup on repeated calls with an unchanged
            // count.
            if(shouldBeActive != _noColor)
            {
                _noColor = shouldBeActive;

                var node = DataManager.Instance.GetViewport().GetCamera2D().FindChild("NoColorRender", recursive:true) as Control;
                node.Visible = _noColor;
            }
        }
    }
}
