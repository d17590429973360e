/*
 * Toggles the WarpedRender control and adds or removes reverb and delay on audio bus 0 when the
 * powerup count switches between zero and nonzero.
 */
using Godot;

namespace Quavelia.Gambling.Powerups{
    public class TrippingPower : PowerupEffect
    {
        private bool _tripActive;
        private string description = "Psychedelic time";

        public override string Description => description;

        public override void ApplyEffect()
        {
            bool shouldBeActive = _powerupCount != 0;

            // Acting only on a change keeps the effects from being added twice.
            if(shouldBeActive != _tripActive)
            {
                _tripActive = shouldBeActive;

                var node = DataManager.Instance.GetViewport().GetCamera2D().FindChild("WarpedRender", recursive:true) as Control;
                node.Visible = _tripActive;

                if(_tripActive)
                {
                    AudioServer.AddBusEffect(0, new AudioEffectReverb());
                    AudioServer.AddBusEffect(0, new AudioEffectDelay());
                } else{
                    // Removing index 1 before index 0 keeps the second index valid, since removing
                    // 0 first shifts the later effect down.
                    AudioServer.RemoveBusEffect(0, 1);
                    AudioServer.RemoveBusEffect(0, 0);
                }
            }
        }
    }
}
