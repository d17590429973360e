/*
 * Builds the entire main scene in code. The constructor creates every node under Main, fills each
 * script's exported fields through Set with its source-generated PropertyName, and finally
 * connects the signals between them. Helpers do the repeated work: Add creates, names and parents
 * a node, Silence and Player supply blank sounds, AddAnimations gives players empty timed
 * animations, AddEndScreen builds each end screen, and Prefab packs nodes for later instancing.
 * Program.Start constructs Main, packs it under ScenePath and makes it the current scene, and
 * GameEndMenu is handed that same path.
 */
using Godot;
using Godot.Collections;
using Quavelia.Gambling;
using Quavelia.Gambling.Input;
using Quavelia.Gambling.Machine;
using Quavelia.Gambling.Powerups;
using Quavelia.Gambling.Shop;

/// <summary>
/// The main scene, built in code: every node with its exports, the animations, blank sounds and
/// pictures, and the signals between the nodes.
/// </summary>
public partial class Main : Node
{
    /// <summary>
    /// The path the main scene is packed under; Retry reloads it from here.
    /// </summary>
    public const string ScenePath = "res://main.tscn";

    public Main()
    {
        Name = "Main";
        Add<InputHandler>(this, "InputHandler");

        // The camera that the flip and overlay powerups look for.
        var camera = Add<Camera2D>(this, "Camera");
        // Owner is set to Main only on these two overlays; in Godot a packed scene keeps a
        // descendant only when its owner is the packed root.
        foreach (var overlay in new[] { "NoColorRender", "WarpedRender" })
        {
            var render = Add<Control>(camera, overlay);
            render.Visible = false;
            render.Owner = this;
        }

        var musicManager = Add<MusicManager>(this, "MusicManager");
        // Add returns the new child, so the music player is created under MusicManager and
        // assigned to its export in one step.
        musicManager.Set(MusicManager.PropertyName._player, Add<AudioStreamPlayer2D>(musicManager, "MusicPlayer"));
        // Three silent tracks of 4, 5 and 6 seconds. At Silence's 8000 bytes a second the first
        // holds 32000 bytes, so the audio stub's player finishes it after 4 seconds of real time.
        musicManager.Set(MusicManager.PropertyName._playlist, new Array<AudioStream> { Silence(4), Silence(5), Silence(6) });

        // The machine: five reels of five slots each.
        var slotMachine = Add<SlotMachine>(this, "SlotMachine");
        var scrolls = Add<HBoxContainer>(slotMachine, "Scrolls");
        var slotLights = new Array<SlotLight>();
        // Five scrolls, each a Wheel box of five Slot panels, give the 5 by 5 grid. Each slot
        // carries its own SlotLight and TextureRect, and each scroll gets its slots list and wheel
        // once the inner loop has filled them.
        for (int s = 1; s <= 5; s++)
        {
            var scroll = Add<SlotMachineScroll>(scrolls, "Scroll" + s);
            var wheel = Add<VBoxContainer>(scroll, "Wheel");
            var slots = new Array<Panel>();
            for (int i = 1; i <= 5; i++)
            {
                var slot = Add<Slot>(wheel, "Slot" + i);
                var light = Add<SlotLight>(slot, "SlotLight");
                light.Set(SlotLight.PropertyName._textureRect, Add<TextureRect>(slot, "TextureRect"));
                light.Set(SlotLight.PropertyName.cycles, 10f);
                light.Set(SlotLight.PropertyName.duration, 2.5f);
                slot.Set(Slot.PropertyName.SlotLight, light);
                // light is declared inside the loop body, so each lambda captures its own slot's
                // light: one SpinWasted from this scroll calls _light on all five of that scroll's
                // slots.
                scroll.SpinWasted += _ => light.Call(SlotLight.MethodName._light);
                slots.Add(slot);
            }
            scroll.Set(SlotMachineScroll.PropertyName.ScrollSpeed, 24f);
            scroll.Set(SlotMachineScroll.PropertyName.Slots, slots);
            scroll.Set(SlotMachineScroll.PropertyName._wheel, wheel);
        }
        var animator = Add<SlotMachineAnimator>(slotMachine, "Animator");
        // Both animations drive Scrolls' position.y, a path Godot resolves from the player's root
        // node, by default its parent, here SlotMachine. With length 3, spin_start gets keys at 0,
        // 1 and 3 seconds.
        AddAnimations(animator, ("spin_start", 3f, false, "Scrolls:position:y"), ("smack", 0.3f, false, "Scrolls:position:y"));
        var machineAudio = Add<SlotMachineAudio>(slotMachine, "MachineAudio");
        machineAudio.Set(SlotMachineAudio.PropertyName._smackSounds, new Array<AudioStream> { Silence(0.3), Silence(0.3) });
        machineAudio.Set(SlotMachineAudio.PropertyName._spinSounds, new Array<AudioStream> { Silence(0.5), Silence(0.5) });
        // Each of the seven single-sound exports gets one second of silence.
        foreach (var sound in new[] { SlotMachineAudio.PropertyName._jackpotSound, SlotMachineAudio.PropertyName._winSound,
            SlotMachineAudio.PropertyName._rollerDoneSound, SlotMachineAudio.PropertyName._rollerStartSound,
            SlotMachineAudio.PropertyName._rollerStuckSound, SlotMachineAudio.PropertyName._rollingRollersSound,
            SlotMachineAudio.PropertyName._patternSound })
        {
            machineAudio.Set(sound, Silence(1));
        }
        slotMachine.Set(SlotMachine.PropertyName._scrollsContainer, scrolls);
        slotMachine.Set(SlotMachine.PropertyName._animate, animator);
        slotMachine.Set(SlotMachine.PropertyName._machineAudio, machineAudio);

        // The pony at the machine, its button and the jackpot burst.
        var hoofa = Add<Hoofa>(this, "Hoofa");
        // These animations have no track, so they only take time: a non-looping squish or smack
        // ends after 0.2 seconds.
        hoofa.Set(Hoofa.PropertyName._anim, AddAnimations(Add<AnimationPlayer>(hoofa, "AnimationPlayer"), ("squish", 0.2f, false, null), ("smack", 0.2f, false, null)));
        var button = Add<ButtonSquish>(this, "Button");
        button.Set(ButtonSquish.PropertyName._anim, AddAnimations(Add<AnimationPlayer>(button, "AnimationPlayer"), ("squish", 0.2f, false, null)));
        var winParticle = Add<WinParticle>(this, "WinParticle");
        // A GPUParticles2D emits from the start unless told otherwise, so the burst stays off
        // until a win. As a one-shot, each later burst stops itself once its lifetime has passed.
        winParticle.Emitting = false;
        winParticle.OneShot = true;

        var flimAndFlam = Add<FlimAndFlam>(this, "FlimAndFlam");
        // idle and wander loop, so they run until another animation replaces them; caught plays
        // once.
        flimAndFlam.Set(FlimAndFlam.PropertyName._anim, AddAnimations(Add<AnimationPlayer>(flimAndFlam, "AnimationPlayer"),
            ("idle", 1f, true, null), ("wander", 1f, true, null), ("caught", 1f, false, null)));
        // Player makes a child AudioStreamPlayer2D with its stream already set, and that player is
        // what the export receives.
        flimAndFlam.Set(FlimAndFlam.PropertyName._wanderAudioStream, Player(flimAndFlam, "WanderAudio", Silence(1)));
        flimAndFlam.Set(FlimAndFlam.PropertyName._caughtAudioStream, Player(flimAndFlam, "CaughtAudio", Silence(1)));
        flimAndFlam.Set(FlimAndFlam.PropertyName._slotMachine, slotMachine);
        flimAndFlam.Set(FlimAndFlam.PropertyName._minInterval, 10f);
        flimAndFlam.Set(FlimAndFlam.PropertyName._maxInterval, 30f);
        flimAndFlam.Set(FlimAndFlam.PropertyName._minWanderTime, 0.5f);
        flimAndFlam.Set(FlimAndFlam.PropertyName._maxWanderTime, 2f);
        flimAndFlam.Set(FlimAndFlam.PropertyName._deviation, 0.7f);

        // The displays.
        var fluctuation = Prefab(new Label());
        var quickStats = Add<QuickStats>(this, "QuickStats");
        foreach (var stat in new[] { QuickStats.PropertyName._rock, QuickStats.PropertyName._apple, QuickStats.PropertyName._pear,
            QuickStats.PropertyName._crystal, QuickStats.PropertyName._bit, QuickStats.PropertyName._mango,
            QuickStats.PropertyName._mare, QuickStats.PropertyName._pattern, QuickStats.PropertyName._symbol })
        {
            // The label's name is the export's name without its leading underscore: _rock gives a
            // Label named rock, and _symbol one named symbol.
            quickStats.Set(stat, Add<Label>(quickStats, ((string)stat)[1..]));
        }
        // QuickStats, SpinCost and Bits share one packed Label; each instance made from it is a
        // separate node.
        quickStats.Set(QuickStats.PropertyName._moneyFluctuationPrefab, fluctuation);
        var spinCost = Add<SpinCostContainer>(this, "SpinCost");
        spinCost.Set(SpinCostContainer.PropertyName.label, Add<Label>(spinCost, "SpinCostLabel"));
        spinCost.Set(SpinCostContainer.PropertyName._moneyFluctuationPrefab, fluctuation);
        var bits = Add<ShopBitUI>(this, "Bits");
        bits.Set(ShopBitUI.PropertyName._moneyDisplay, Add<Label>(bits, "BitsLabel"));
        bits.Set(ShopBitUI.PropertyName._moneyFluctuationPrefab, fluctuation);
        // This label is created here but only handed over further down, to GameManager.
        var errorMessage = Add<Label>(this, "ErrorMessage");

        var inputUI = Add<InputUI>(this, "InputUI");
        // Progress groups the current and next action names and the progress bar, and is itself
        // handed to InputUI as its progress panel.
        var progress = Add<Control>(inputUI, "Progress");
        inputUI.Set(InputUI.PropertyName._audioStream, Add<AudioStreamPlayer2D>(inputUI, "Audio"));
        inputUI.Set(InputUI.PropertyName._clickSound, Silence(0.1));
        inputUI.Set(InputUI.PropertyName._selectSound, Silence(0.2));
        inputUI.Set(InputUI.PropertyName._progressPanel, progress);
        inputUI.Set(InputUI.PropertyName._currentActionName, Add<Label>(progress, "CurrentAction"));
        inputUI.Set(InputUI.PropertyName._nextActionName, Add<Label>(progress, "NextAction"));
        inputUI.Set(InputUI.PropertyName._actionProgress, Add<ProgressBar>(progress, "ActionProgress"));
        inputUI.Set(InputUI.PropertyName._selectedActionName, Add<Label>(inputUI, "SelectedAction"));

        // The shop.
        var powerupHandler = Add<PowerupHandler>(this, "PowerupHandler");
        // The powerupprinter node gets the PowerupHandler as thingie, a label as text and a packed
        // Button as butPrefab.
        var debugPanel = Add<powerupprinter>(this, "DebugPanel");
        debugPanel.Set(powerupprinter.PropertyName.thingie, powerupHandler);
        debugPanel.Set(powerupprinter.PropertyName.text, Add<Label>(debugPanel, "SpinnerData"));
        debugPanel.Set(powerupprinter.PropertyName.butPrefab, Prefab(new Button()));

        var shop = Add<PowerupShop>(this, "PowerupShop");
        var shopLayer = Add<ShopLayer>(this, "ShopLayer");
        // The shop layer starts hidden; the ShopOpen and ShopClose connections below call its
        // _visible and _invisible.
        shopLayer.Visible = false;
        var shopUI = Add<ShopUI>(shopLayer, "ShopUI");
        var normalShop = Add<Control>(shopUI, "NormalShop");
        var chaosShop = Add<Control>(shopUI, "ChaosShop");
        Add<TradeOfferAnim>(chaosShop, "TradeOffer").Set(TradeOfferAnim.PropertyName._scaleStrength, 0.4f);
        var cards = new Array<PowerupCardUI>();
        // Three cards, each with pony and icon pictures, a selected panel and four labels. ShopUI
        // receives them as _ponies, next to three placeholder pictures.
        for (int i = 1; i <= 3; i++)
        {
            var card = Add<PowerupCardUI>(shopUI, "Card" + i);
            card.Set(PowerupCardUI.PropertyName._pony, Add<TextureRect>(card, "Pony"));
            card.Set(PowerupCardUI.PropertyName._icon, Add<TextureRect>(card, "Icon"));
            card.Set(PowerupCardUI.PropertyName._offerPanel, Add<Panel>(card, "Selected"));
            card.Set(PowerupCardUI.PropertyName._name, Add<Label>(card, "Name"));
            card.Set(PowerupCardUI.PropertyName._cost, Add<Label>(card, "Cost"));
            card.Set(PowerupCardUI.PropertyName._buff, Add<Label>(card, "Buff"));
            card.Set(PowerupCardUI.PropertyName._debuff, Add<Label>(card, "Debuff"));
            cards.Add(card);
        }
        shopUI.Set(ShopUI.PropertyName._shop, shop);
        shopUI.Set(ShopUI.PropertyName._background, Add<Panel>(shopUI, "Background"));
        shopUI.Set(ShopUI.PropertyName._ponies, cards);
        shopUI.Set(ShopUI.PropertyName._poniesImgs, new Array<Texture2D> { new PlaceholderTexture2D(), new PlaceholderTexture2D(), new PlaceholderTexture2D() });
        shopUI.Set(ShopUI.PropertyName._normalShopElements, normalShop);
        shopUI.Set(ShopUI.PropertyName._chaosShopElements, chaosShop);

        // GameManager is created before the shop's exports are filled, since the shop is given it
        // at once. Its own exports wait until the pause menu and error label exist.
        var gameManager = Add<GameManager>(this, "GameManager");
        shop.Set(PowerupShop.PropertyName.powerupHandler, powerupHandler);
        shop.Set(PowerupShop.PropertyName._gameManager, gameManager);
        shop.Set(PowerupShop.PropertyName._musicManager, musicManager);
        shop.Set(PowerupShop.PropertyName._musicPlayer, Add<AudioStreamPlayer2D>(shop, "ShopMusic"));
        shop.Set(PowerupShop.PropertyName._sfxPlayer, Add<AudioStreamPlayer2D>(shop, "ShopSfx"));
        shop.Set(PowerupShop.PropertyName._discordSounds, new Array<AudioStream> { Silence(0.5), Silence(0.5) });
        shop.Set(PowerupShop.PropertyName._ponySounds, new Array<AudioStream> { Silence(0.5), Silence(0.5) });
        shop.Set(PowerupShop.PropertyName._normlpMusic, Silence(8));
        shop.Set(PowerupShop.PropertyName._chaosMusic, Silence(8));
        shop.Set(PowerupShop.PropertyName._buySound, Silence(0.5));
        shop.Set(PowerupShop.PropertyName._choasIntroSound, Silence(1));
        shop.Set(PowerupShop.PropertyName._lyra, Add<Sprite2D>(shop, "Shopkeeper"));

        // The menus.
        var pauseLayer = Add<CanvasLayer>(this, "PauseLayer");
        // The pause menu sits on its own CanvasLayer and is also given that layer.
        var pauseMenu = Add<PauseMenu>(pauseLayer, "PauseMenu");
        Add<Label>(pauseMenu, "Title").Text = "Paused";
        pauseMenu.Set(PauseMenu.PropertyName._musicManager, musicManager);
        pauseMenu.Set(PauseMenu.PropertyName._canvasLayer, pauseLayer);

        var gameEndMenu = Add<GameEndMenu>(this, "GameEndMenu");
        gameEndMenu.Set(GameEndMenu.PropertyName._musicManager, musicManager);
        // GameEndMenu gets the same path that Program.Start registers the packed Main under.
        gameEndMenu.Set(GameEndMenu.PropertyName._mainWorldScene, ScenePath);
        gameEndMenu.Set(GameEndMenu.PropertyName._stampAudio, Player(gameEndMenu, "StampAudio", Silence(0.5)));
        // Lose and Win differ only in node names, title text and which five exports they fill.
        AddEndScreen(gameEndMenu, "Lose", "You lost all your bits", GameEndMenu.PropertyName._loseLayer, GameEndMenu.PropertyName._loserPanel,
            GameEndMenu.PropertyName._loserBat, GameEndMenu.PropertyName._loserStamp, GameEndMenu.PropertyName._loseAudio);
        AddEndScreen(gameEndMenu, "Win", "You won the mare", GameEndMenu.PropertyName._winLayer, GameEndMenu.PropertyName._winnerPanel,
            GameEndMenu.PropertyName._winnerBat, GameEndMenu.PropertyName._winnerStamp, GameEndMenu.PropertyName._winAudio);

        gameManager.Set(GameManager.PropertyName._powerupHandler, powerupHandler);
        gameManager.Set(GameManager.PropertyName._shop, shop);
        gameManager.Set(GameManager.PropertyName._slotMachine, slotMachine);
        gameManager.Set(GameManager.PropertyName._pauseMenu, pauseMenu);
        gameManager.Set(GameManager.PropertyName._errorMessage, errorMessage);

        // The signals between the nodes.
        Join(slotMachine, SlotMachine.SignalName.Spin, (shop, PowerupShop.MethodName.ReceiveSpin),
            (powerupHandler, PowerupHandler.MethodName.UpdateTempPowerups), (spinCost, SpinCostContainer.MethodName._updateStats),
            (quickStats, QuickStats.MethodName._updateStats), (button, ButtonSquish.MethodName._squish), (hoofa, Hoofa.MethodName._squish));
        // Each Join connects a signal to methods called by name on their targets; SlotMachine's
        // Spin above fans out to six handlers.
        Join(slotMachine, SlotMachine.SignalName.Smacked, (hoofa, Hoofa.MethodName._smack));
        Join(slotMachine, SlotMachine.SignalName.Win, (winParticle, WinParticle.MethodName._win));
        Join(gameManager, GameManager.SignalName.GameFocus, (flimAndFlam, FlimAndFlam.MethodName.AllowedToPlay));
        Join(gameManager, GameManager.SignalName.WinGame, (gameEndMenu, GameEndMenu.MethodName.ShowWinUI));
        Join(gameManager, GameManager.SignalName.LoseGame, (gameEndMenu, GameEndMenu.MethodName.ShowLoseUI));
        Join(shop, PowerupShop.SignalName.ShopOpen, (shopUI, ShopUI.MethodName.ShowUI), (shopLayer, ShopLayer.MethodName._visible));
        // Closing the shop hides its UI and layer and also calls GameManager.FocusGame, the same
        // method the pause menu's Hide signal reaches.
        Join(shop, PowerupShop.SignalName.ShopClose, (shopUI, ShopUI.MethodName.HideUI), (shopLayer, ShopLayer.MethodName._invisible),
            (gameManager, GameManager.MethodName.FocusGame));
        Join(shop, PowerupShop.SignalName.Selection, (shopUI, ShopUI.MethodName.SetCardActive));
        Join(shop, PowerupShop.SignalName.ShopRefresh, (shopUI, ShopUI.MethodName.RefreshShop));
        Join(pauseMenu, PauseMenu.SignalName.Hide, (gameManager, GameManager.MethodName.FocusGame));
    }

    /// <summary>
    /// The name is set in the initializer, before AddChild, so the node joins its parent already
    /// named. Names repeat only under different parents here, such as the Title labels and the
    /// AnimationPlayer children.
    /// </summary>
    private static T Add<T>(Node parent, string name) where T : Node, new()
    {
        var node = new T { Name = name };
        parent.AddChild(node);
        return node;
    }

    /// <summary>
    /// Each pair becomes its own connection, through a Callable that calls the method by name on
    /// the target when the signal is emitted.
    /// </summary>
    private static void Join(GodotObject source, StringName signal, params (GodotObject Target, StringName Method)[] handlers)
    {
        foreach (var (target, method) in handlers)
        {
            source.Connect(signal, new Callable(target, method));
        }
    }

    /// <summary>
    /// Gives the player its animations, each with three keys on a track at the given path, if any.
    /// </summary>
    private static AnimationPlayer AddAnimations(AnimationPlayer player, params (string Name, float Length, bool Loop, string Track)[] animations)
    {
        // All animations go into one library registered under the default name "", so they are
        // played by bare names such as squish rather than library/name.
        var library = new AnimationLibrary();
        foreach (var (name, length, loop, track) in animations)
        {
            // A looping animation uses Linear loop mode; the others stop at their length.
            var animation = new Animation { Length = length, LoopMode = loop ? Animation.LoopModeEnum.Linear : Animation.LoopModeEnum.None };
            if (track != null)
            {
                // One value track with three keys, at 0, at a third of the length and at the end,
                // all holding 0f. For example, smack at 0.3 seconds gets keys at 0, 0.1 and 0.3,
                // so the track exists but keeps the value at 0.
                int index = animation.AddTrack(Animation.TrackType.Value);
                animation.TrackSetPath(index, track);
                animation.TrackInsertKey(index, 0, 0f);
                animation.TrackInsertKey(index, length / 3, 0f);
                animation.TrackInsertKey(index, length, 0f);
            }
            library.AddAnimation(name, animation);
        }
        player.AddAnimationLibrary("", library);
        return player;
    }

    /// <summary>
    /// One end screen: its layer, a panel with its title, the bat and the stamp, and its sound.
    /// </summary>
    private static void AddEndScreen(GameEndMenu menu, string end, string title, params StringName[] exports)
    {
        // exports must hold at least five names, read in order as layer, panel, bat, stamp and
        // sound. The panel sits on the layer and holds the title, bat and stamp.
        var layer = Add<CanvasLayer>(menu, end + "Layer");
        var panel = Add<Control>(layer, end + "Panel");
        Add<Label>(panel, "Title").Text = title;
        menu.Set(exports[0], layer);
        menu.Set(exports[1], panel);
        menu.Set(exports[2], Add<Control>(panel, "Bat"));
        menu.Set(exports[3], Add<Control>(panel, "Stamp"));
        menu.Set(exports[4], Player(menu, end + "Audio", Silence(2)));
    }

    private static AudioStreamPlayer2D Player(Node parent, string name, AudioStream stream)
    {
        var player = Add<AudioStreamPlayer2D>(parent, name);
        player.Stream = stream;
        return player;
    }

    /// <summary>
    /// A blank sound: the given seconds of silence.
    /// </summary>
    private static AudioStreamWav Silence(double seconds)
    {
        // The default Format is 8-bit, one byte per sample, so seconds times 8000 bytes lasts that
        // many seconds. Silence(0.3) makes 2400 bytes, 0.3 seconds at 8000 Hz, and the cast drops
        // any fraction of a byte.
        return new AudioStreamWav { MixRate = 8000, Data = new byte[(int)(seconds * 8000)] };
    }

    private static PackedScene Prefab(Node node)
    {
        // The node is packed while outside any tree; each instance of the returned scene is a new
        // copy of it.
        var scene = new PackedScene();
        scene.Pack(node);
        return scene;
    }
}
