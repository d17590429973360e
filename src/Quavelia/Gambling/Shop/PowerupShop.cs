/*
 * Runs a three-item powerup shop that is restocked on the first frame and after every tenth spin,
 * sometimes in a "chaos" form with its own music, selection sounds and exit rule. Opening the shop
 * registers hold-time inputs for cycling, buying and leaving, fades the shop music in, and mutes
 * the main music; closing undoes these. A purchase withdraws the cost, activates the powerup and
 * closes the shop, and further opening is refused until the next refresh clears the bought flag.
 * Listeners follow the shop through its refresh, open, close and selection signals.
 */
using Quavelia.Gambling.Input;
using Quavelia.Gambling.Powerups;
using Godot;
using System;

namespace Quavelia.Gambling.Shop
{
    public partial class PowerupShop : Node
    {
        private const int ITEM_AMOUNT = 3;
        /// <summary>
        /// Number of spins counted by ReceiveSpin before the stock is regenerated.
        /// </summary>
        private const int REFRESH_SHOP_SPINS = 10;
        private const float CHAOS_SHOP_CHANCE = 0.2f;
        /// <summary>
        /// These hold times also identify the subscriptions, since CloseShop unsubscribes by the
        /// same values.
        /// </summary>
        private const float NEXT_PONY_TIME = 0f;
        private const float BUY_POWERUP_TIME = 1.5f;
        private const float QUIT_SHOP_TIME = 3f;

        // Powerup generation
        [Export] private PowerupHandler powerupHandler;

        // External sounds
        [Export] private GameManager _gameManager;
        [Export] private MusicManager _musicManager;

        // Audio players
        [Export] private AudioStreamPlayer2D _musicPlayer;
        [Export] private AudioStreamPlayer2D _sfxPlayer;

        [Export] private Godot.Collections.Array<AudioStream> _discordSounds;
        [Export] private Godot.Collections.Array<AudioStream> _ponySounds;

        [Export] private AudioStream _normlpMusic;
        [Export] private AudioStream _chaosMusic;

        [Export] private AudioStream _buySound;
        [Export] private AudioStream _choasIntroSound;

        [Export] private Sprite2D _lyra;

        // Shop State
        private Powerup[] _powerups = new Powerup[ITEM_AMOUNT];
        public Powerup[] Powerups => _powerups;
        private int _selectedPowerup = 0;
        private bool _chaosShop = false;
        private bool _boughtItem = false;
        private int _spinsSinceRefresh = 0;
        /// <summary>
        /// False from a successful purchase until the next refresh.
        /// </summary>
        public bool ShopAvailable => !_boughtItem;

        // Signals
        [Signal] public delegate void ShopRefreshEventHandler(bool chaos);
        [Signal] public delegate void ShopCloseEventHandler();
        [Signal] public delegate void ShopOpenEventHandler();
        [Signal] public delegate void SelectionEventHandler(int index);

        public override void _Ready()
        {
            // Passing true keeps the first stock out of the random chaos roll, though a forced
            // chaos flag still applies.
            RefreshShop(true);

            // A polyphonic stream with six voices lets the buy, chaos intro and selection sounds
            // overlap on one player; Play is started here so later GetStreamPlayback calls yield
            // the polyphonic playback.
            AudioStreamPolyphonic poly = new AudioStreamPolyphonic();
            poly.Polyphony = 6;

            _sfxPlayer.Stream = poly;
            _sfxPlayer.Play();
        }

        public void RefreshShop(bool firstShop = false)
        {
            _boughtItem = false;
            _selectedPowerup = 0;
            // Because && binds tighter than ||, the stored force flag makes a chaos shop even on
            // the first refresh; otherwise a roll below 0.2 does.
            _chaosShop = !firstShop && Random.Shared.NextSingle() < CHAOS_SHOP_CHANCE
                || DataManager.Instance.ShopDataInstance.ForceChaosShop;

            // The force flag is consumed so that it affects a single refresh.
            DataManager.Instance.ShopDataInstance.ForceChaosShop = false;

            _musicPlayer.Stream = _chaosShop ? _chaosMusic : _normlpMusic;
            // Pitch lands between 1 and 1.2, e.g. a roll of 0.5 gives 1.1.
            _musicPlayer.PitchScale = 1 + Random.Shared.NextSingle() * CHAOS_SHOP_CHANCE;
            // The bought flag was just cleared, so this always restores the full-white sprite.
            _lyra.Modulate = ShopAvailable ? new Color(1, 1, 1, 1) : new Color(0, 0, 0, 0.1f);

            for (int i = 0; i < ITEM_AMOUNT; i++)
            {
                Powerups[i] = powerupHandler.GeneratePowerup(_chaosShop);
            }

            EmitSignal(SignalName.ShopRefresh, _chaosShop);
            EmitSignal(SignalName.Selection, _selectedPowerup);
            GD.Print("Refresh shop, chaos: " + _chaosShop);
        }

        private void BuyPowerup()
        {
            // Nothing is activated unless Withdraw reports success for the selected item's cost.
            if (DataManager.Instance.BitContainerInstance.Withdraw(_powerups[_selectedPowerup].Cost))
            {
                _boughtItem = true;
                powerupHandler.ActivatePowerup(_powerups[_selectedPowerup]);

                (_sfxPlayer.GetStreamPlayback() as AudioStreamPlaybackPolyphonic).PlayStream(_buySound);

                CloseShop();
            }
            else
            {
                _gameManager.SetErrorMessage("Too poor!");
            }
        }

        public bool OpenShop()
        {
            if (_boughtItem)
            {
                return false;
            }

            EmitSignal(SignalName.ShopOpen);

            _musicManager.MuteAudio(true);
            // A zero hold time makes cycling immediate, while buying needs 1.5 seconds and leaving
            // 3.
            InputHandler.SubscribeInput(NEXT_PONY_TIME, "Next Item", SetNext);
            InputHandler.SubscribeInput(BUY_POWERUP_TIME, "Buy Item", BuyPowerup);

            if (_chaosShop == false)
            {
                InputHandler.SubscribeInput(QUIT_SHOP_TIME, "Quit Shop", CloseShop);
            }
            else
            {
                // In a chaos shop the long hold does nothing, so this input cannot close the shop.
                InputHandler.SubscribeInput(QUIT_SHOP_TIME, "Cancel Buy", () =>
                {
                    return;
                });
            }

            _musicPlayer.VolumeDb = -80f;
            _musicPlayer.Play();

            Tween tween = CreateTween();
            // Music fades from -80 dB to 0 over one second, then after a further one-second pause
            // the first selection sound plays.
            _ = tween.TweenProperty(_musicPlayer, "volume_db", 0, 1);
            _ = tween.TweenInterval(1);
            _ = tween.Connect("finished", Callable.From(PlaySelectAudio));

            if (_chaosShop == true)
            {
                (_sfxPlayer.GetStreamPlayback() as AudioStreamPlaybackPolyphonic).PlayStream(_choasIntroSound);
            }
            return true;
        }

        public void CloseShop()
        {
            // After a purchase this dims the sprite to near-transparent black; a plain quit leaves
            // it white.
            _lyra.Modulate = ShopAvailable ? new Color(1, 1, 1, 1) : new Color(0, 0, 0, 0.1f);

            InputHandler.UnsubscribeInput(NEXT_PONY_TIME);
            InputHandler.UnsubscribeInput(BUY_POWERUP_TIME);
            InputHandler.UnsubscribeInput(QUIT_SHOP_TIME);
            _musicManager.MuteAudio(false);

            Tween tween = CreateTween();
            _ = tween.TweenProperty(_musicPlayer, "volume_db", -80, 1);
            // The player is stopped only once the one-second fade to -80 dB finishes.
            _ = tween.Connect("finished", Callable.From(_musicPlayer.Stop));

            EmitSignal(SignalName.ShopClose);
        }

        private void ReceiveSpin()
        {
            _spinsSinceRefresh++;

            // On the tenth call the counter resets to zero and the shop restocks with the normal
            // chaos roll.
            if (_spinsSinceRefresh >= REFRESH_SHOP_SPINS)
            {
                _spinsSinceRefresh = 0;
                RefreshShop();
            }
        }

        private void SetNext()
        {
            // Wraps around the three items: from index 2 the increment gives 3, and 3 % 3 returns
            // to 0.
            _selectedPowerup = ++_selectedPowerup % ITEM_AMOUNT;

            EmitSignal(SignalName.Selection, _selectedPowerup);
            PlaySelectAudio();
        }

        private void PlaySelectAudio()
        {
            AudioStream sfx;
            if (_chaosShop == true)
            {
                sfx = _discordSounds.PickRandom();
            }
            else
            {
                sfx = _ponySounds.PickRandom();
            }

            (_sfxPlayer.GetStreamPlayback() as AudioStreamPlaybackPolyphonic).PlayStream(sfx);
        }
    }
}
