/*
 * Drives whole games through the host commands of Game (taps and holds of the main button, waits,
 * clicks and look), then checks bits, spinner counters, visibility, label texts, animations and
 * printed output. The constants are lines of a saved spinner_data.tres that set the spinner's odds
 * before the game starts. The static properties look up the DataManager singleton and the Main
 * scene again on every read, which matters once a retry swaps the scene.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Quavelia.Gambling;
using Quavelia.Gambling.Powerups;
using Quavelia.Gambling.Shop;
using Xunit;

// One test a job: each starts the game as play/ does and drives it with the main button.
public class JobTests
{
    /// <summary>
    /// Makes reel blocking nearly impossible without setting it to zero.
    /// </summary>
    const string NoBlocks = "RollerBlockChance = 0.0001\n";
    /// <summary>
    /// Forces a pattern on every spin, so the whole grid lands on one symbol.
    /// </summary>
    const string Jackpots = "PatternChance = 1.0\nPatternWeight = 1.0\n" + NoBlocks;

    static BitContainer Bits => DataManager.Instance.BitContainerInstance;
    static SpinnerData Spinner => DataManager.Instance.SpinnerDataInstance;
    static SlotMachine Machine => Game.Node<SlotMachine>("SlotMachine");
    /// <summary>
    /// Reels come in child order, so a reel's GetIndex matches its position in lists built from
    /// this sequence.
    /// </summary>
    static IEnumerable<SlotMachineScroll> Scrolls => Game.Tree.Root.GetNode("Main/SlotMachine/Scrolls").GetChildren().Cast<SlotMachineScroll>();
    /// <summary>
    /// IsVisibleInTree is false when any parent is hidden, not only the node itself.
    /// </summary>
    static bool Visible(string path) => Game.Node<CanvasItem>(path).IsVisibleInTree();

    [Fact]
    public void ATapSpinsTheReelsAndPaysWhatMatched()
    {
        if (Game.Isolate(this)) return;
        Game.Start(NoBlocks);
        // A tap takes the spin cost of 10 from the 100 starting bits, and one second later every
        // reel is still spinning.
        Game.Do("0", "wait 1");
        Assert.All(Scrolls, scroll => Assert.True(scroll.isSpinning));
        Assert.Equal(90, Bits.CurrentBits);
        // Captures what the game prints while the reels stop, beginning with the landed grid.
        string output = Game.Output("wait 4");
        Assert.All(Scrolls, scroll => Assert.False(scroll.isSpinning));
        var grid = Machine.GetSavedSymbols2D();
        // The first three printed lines are the grid rows, each symbol padded to 8 characters.
        Assert.Equal(grid.Select(row => string.Concat(row.Select(symbol => symbol.ToString().PadRight(8)))), output.Split('\n').Take(3));
        Assert.Contains("Total category matches: ", output);
        // A spin that wins nothing prints no "Earned: " part, so it counts as 0; "Earned: 12, ..."
        // gives 12.
        int earned = output.Contains("Earned: ") ? int.Parse(output.Split("Earned: ")[1].Split(',')[0]) : 0;
        Assert.Equal(90 + earned, Bits.CurrentBits);
        Assert.Equal(1, Spinner.TotalSpins);
    }

    [Fact]
    public void AGuaranteedPatternLandsTheChosenSymbol()
    {
        if (Game.Isolate(this)) return;
        Game.Start(Jackpots);
        string output = Game.Output("0", "wait 5");
        var symbols = Machine.GetSavedSymbols2D().SelectMany(row => row.Select(symbol => symbol.ToString())).Distinct().ToArray();
        // One symbol over the whole grid matches all 8 pattern categories.
        Assert.Single(symbols);
        Assert.Contains("Total category matches: 8", output);
        // Pins the payout as value × 1.1 × 63 × 2, rounded, where 63 is the cells summed over all
        // patterns on a full grid (see PatternMatchTests); a value of 20 pays round(20 × 1.1 × 63
        // × 2) = 2772.
        int earned = Mathf.RoundToInt(DataManager.Instance.GetValueBySymbol(symbols[0]) * 1.1f * 63 * 2f);
        Assert.Equal(90 + earned, Bits.CurrentBits);
    }

    [Fact]
    public void BlockedReelsStayPutUntilASmackFreesThem()
    {
        if (Game.Isolate(this)) return;
        // Every reel may block, and GD.Seed fixes Godot's global random draws so the lock layout
        // below repeats from run to run.
        Game.Start("RollerBlockChance = 1.0\n");
        GD.Seed(3);
        string output = Game.Output("0", "wait 5");
        Assert.Equal(1, Scrolls.First().GetScrollLock()[0]);
        Assert.Contains("Total category matches: ", output);
        // The stops are kept so that locked reels can be shown not to move during the next spin.
        var stops = Scrolls.Select(scroll => scroll.ScrollVertical).ToList();
        Game.Do("0", "wait 1");
        // GetScrollLock gives a flag for each reel by position, read here at each reel's own
        // index.
        var locked = Scrolls.Where(scroll => scroll.GetScrollLock()[scroll.GetIndex()] == 1).ToList();
        Assert.NotEmpty(locked);
        Assert.All(locked, scroll => Assert.Equal(stops[scroll.GetIndex()], scroll.ScrollVertical));
        // Exactly the reels that are not locked spin.
        Assert.All(Scrolls, scroll => Assert.Equal(!locked.Contains(scroll), scroll.isSpinning));
        float[] Odds() => new[] { Spinner.PatternChance, Spinner.PatternWeight, Spinner.PatternMultiplier, Spinner.SymbolWeight, Spinner.ValueBoost, Spinner.RollerBlockChance };
        var before = Odds();

        // A tap while reels are locked is a smack: every reel spins again and exactly one of the
        // odds changes.
        Game.Do("0");
        Assert.All(Scrolls, scroll => Assert.True(scroll.isSpinning));
        Assert.Single(Odds().Where((odd, i) => odd != before[i]));
        Assert.Equal("smack", Game.Node<AnimationPlayer>("Hoofa/AnimationPlayer").GetCurrentAnimation());
        // After the smack and a second tap, TotalSmacks is still 1 and the machine's animator is
        // past 1.3 seconds.
        Game.Do("wait 0.2", "0", "wait 0.5");
        Assert.Equal(1, Spinner.TotalSmacks);
        Assert.True(Game.Node<AnimationPlayer>("SlotMachine/Animator").GetCurrentAnimationPosition() > 1.3);
        // With NoSmacking set, a later tap adds no smack.
        Spinner.NoSmacking = true;
        Game.Do("wait 1", "0", "wait 0.5");
        Assert.Equal(1, Spinner.TotalSmacks);
    }

    [Fact]
    public void ASmackWhileTheyWanderGetsTheMachineCaught()
    {
        if (Game.Isolate(this)) return;
        Game.Start(NoBlocks);
        // The loop waits at most 80 half-second steps, 40 seconds, for the wander animation to
        // begin.
        Game.Node<FlimAndFlam>("FlimAndFlam").SetWanderRange(5, 5);
        var anim = Game.Node<AnimationPlayer>("FlimAndFlam/AnimationPlayer");
        for (int i = 0; i < 80 && anim.GetCurrentAnimation() != "wander"; i++)
            Game.Do("wait 0.5");
        Game.Do("0", "wait 0.5", "0");
        // The catch takes 18, a fifth of the 90 held after the spin cost, as SmackPanish takes 20
        // of 100 in RuleTests.
        Assert.Equal(90 - 18, Bits.CurrentBits);
        Assert.Equal("caught", anim.GetCurrentAnimation());
        // While caught, a tap after 2.6 seconds starts no spin; a tap one second later does.
        Game.Do("wait 2.6", "0");
        Assert.Equal(1, Spinner.TotalSpins);
        Game.Do("wait 1", "0");
        Assert.Equal(2, Spinner.TotalSpins);
    }

    [Fact]
    public void TheHoldTimePicksTheActionAndThePanelNamesIt()
    {
        if (Game.Isolate(this)) return;
        Game.Start(NoBlocks);
        // The first tap spins; the 2-second hold opens the pause menu.
        Game.Do("0", "2");
        Assert.True(Visible("PauseLayer/PauseMenu"));
        Game.Do("0", "wait 5");
        // Pressing by hand lets the panel be read while the button is still held.
        Input.ActionPress("main_button");
        Game.Do("wait 1.2");
        Assert.Equal("Enter Shop", Game.Text("InputUI/Progress/CurrentAction"));
        Assert.Equal("Pause Game", Game.Text("InputUI/Progress/NextAction"));
        Input.ActionRelease("main_button");
        // Release at 1.2 seconds enters the shop; the count stays at the one spin from the first
        // tap.
        Game.Do("wait 0.1");
        Assert.True(Visible("ShopLayer/ShopUI"));
        Assert.Equal(1, Spinner.TotalSpins);
    }

    [Fact]
    public void TheShopSellsOneItemARestock()
    {
        if (Game.Isolate(this)) return;
        Game.Start(NoBlocks);
        Game.Do("0", "1.2");
        // Holding for the shop while the reels still spin only shows an error.
        Assert.Equal("Still spinning", Game.Text("ErrorMessage"));
        Game.Do("wait 4");
        // Empties the bits and restocks until no MarePower card is offered, since buying one ends
        // the game in a win.
        Bits.Withdraw(Bits.CurrentBits);
        var shop = Game.Node<PowerupShop>("PowerupShop");
        while (shop.Powerups.Any(powerup => powerup.Buff is MarePower))
            shop.RefreshShop(true);
        Game.Do("1.2", "wait 3");
        Assert.All(new[] { 1, 2, 3 }, card => Assert.True(Visible($"ShopLayer/ShopUI/Card{card}/Cost")));
        Assert.True(Visible("ShopLayer/ShopUI/Card1/Selected"));
        // A tap moves the selection from card 1 to card 2.
        Game.Do("0", "wait 1");
        Assert.True(Visible("ShopLayer/ShopUI/Card2/Selected"));
        // A 1.6-second hold buys the selected card, which fails with no bits.
        Game.Do("1.6");
        Assert.Equal("Too poor!", Game.Text("ErrorMessage"));
        // A 3.2-second hold leaves the shop.
        Game.Do("3.2", "wait 1");
        Assert.False(Visible("ShopLayer/ShopUI"));

        Bits.Deposit(10_000);
        Game.Do("1.2", "wait 3", "1.6");
        // The card bought is the selected second one, Powerups[1], and buying closes the shop.
        Assert.Equal(10_000 - shop.Powerups[1].Cost, Bits.CurrentBits);
        Assert.False(Visible("ShopLayer/ShopUI"));
        Game.Do("1.2");
        // After one sale the shop hold gives this message until a restock.
        Assert.Equal("No ponies around to ask for help", Game.Text("ErrorMessage"));

        // Nine more spins make ten in all, after which the shop is stocked again.
        for (int spin = 2; spin <= 10; spin++)
            Game.Do("0", "wait 3.5");
        Assert.True(shop.ShopAvailable);
    }

    [Fact]
    public void AChaosShopPairsABuffWithADebuffAndHasNoWayOut()
    {
        if (Game.Isolate(this)) return;
        Game.Start(NoBlocks);
        Bits.Deposit(10_000);
        // Forces the next stock to be a chaos one; ten spins then open it.
        DataManager.Instance.ShopDataInstance.ForceChaosShop = true;
        for (int spin = 1; spin <= 10; spin++)
            Game.Do("0", "wait 3.5");
        Game.Do("1.2", "wait 3");
        // Every card shows a debuff starting with "- " and no cost.
        Assert.All(new[] { 1, 2, 3 }, card => Assert.StartsWith("- ", Game.Text($"ShopLayer/ShopUI/Card{card}/Debuff")));
        Assert.All(new[] { 1, 2, 3 }, card => Assert.False(Visible($"ShopLayer/ShopUI/Card{card}/Cost")));
        // The 3.2-second hold does not leave a chaos shop; only buying with 1.6 seconds does.
        Game.Do("3.2", "wait 1");
        Assert.True(Visible("ShopLayer/ShopUI"));
        Game.Do("1.6", "wait 1");
        Assert.False(Visible("ShopLayer/ShopUI"));
    }

    [Fact]
    public void EveryPowerupChangesWhatItNamesAndTimedOnesEnd()
    {
        if (Game.Isolate(this)) return;
        Game.Start(NoBlocks);
        var handler = Game.Node<PowerupHandler>("PowerupHandler");
        // Wraps a buff in a Powerup with no debuff and no time to live.
        void Activate<T>() => handler.ActivatePowerup(new Powerup { Buff = handler.GetPowerEffect<T>() });
        var shopData = DataManager.Instance.ShopDataInstance;
        var flimFlam = DataManager.Instance.FlimFlamDataInstance;

        // Each expected value builds on the ones before: ValueBoost goes to 1.4 with
        // HarderSmacksPower and then 11.4, 10 more, with ExtremeSmackPowerPower.
        Activate<WinChanceIncreasePower>();
        Assert.Equal(0.45f, Spinner.PatternChance, 5);
        Activate<FreeSpinChancePower>();
        Assert.Equal(0.1f, Spinner.FreeSpinChance, 5);
        Activate<MultiplyPrizePower>();
        Assert.Equal(2f, Spinner.PatternMultiplier);
        Activate<RareSymbolChancePower>();
        Assert.Equal(0.2f, Spinner.SymbolWeight, 5);
        Activate<PatternChancePower>();
        Assert.Equal(0.2f, Spinner.PatternWeight, 5);
        Activate<HarderSmacksPower>();
        Assert.Equal(1.4f, Spinner.ValueBoost, 5);
        Activate<DecreaseShopCostPower>();
        Assert.Equal(0.9f, shopData.ShopCostMultiplier, 5);
        Activate<SpottingCostDecreasePower>();
        Assert.Equal(0.17f, flimFlam.CaughtCostPercent, 5);
        Activate<NoSpottingChancePower>();
        Assert.True(flimFlam.FlimFlamGettingMilkFromTheStore);
        Activate<RandomMultiPower>();
        // RandomMultiPower replaces the multiplier, so only its range is checked.
        Assert.InRange(Spinner.PatternMultiplier, 1, 99);
        Activate<ExtremeSmackPowerPower>();
        Assert.Equal(11.4f, Spinner.ValueBoost, 5);
        Activate<SpinGivesMoneyPower>();
        // The spin cost of 10 turns into -10.
        Assert.Equal(-10, Spinner.SpinCost);
        Activate<NextShopDiscordPower>();
        Assert.True(shopData.ForceChaosShop);
        Activate<NoSmackingPower>();
        Assert.True(Spinner.NoSmacking);

        float multiplier = Spinner.PatternMultiplier;
        // A timed powerup applies its debuff too, here negating the multiplier; with TimeToLive 2
        // it lasts through one spin and ends after the second, undoing both effects.
        handler.ActivatePowerup(new Powerup { Buff = handler.GetPowerEffect<FreeSpinsPower>(), Debuff = handler.GetPowerEffect<WinningIsLosingPower>(), TimeToLive = 2 });
        Assert.True(Spinner.SpinsFree);
        Assert.Equal(-multiplier, Spinner.PatternMultiplier);
        Game.Do("0", "wait 3.5");
        Assert.True(Spinner.SpinsFree);
        Game.Do("0", "wait 3.5");
        Assert.False(Spinner.SpinsFree);
        Assert.Equal(multiplier, Spinner.PatternMultiplier);
    }

    [Fact]
    public void PauseStopsTimeUntilContinued()
    {
        if (Game.Isolate(this)) return;
        Game.Start(NoBlocks);
        var music = Game.Node<AudioStreamPlayer2D>("MusicManager/MusicPlayer");
        var wander = Game.Node<AudioStreamPlayer2D>("FlimAndFlam/WanderAudio");
        // A 2.2-second hold pauses: time scale 0, the wander sound at -80 dB and the music ducked
        // to -20 dB.
        Game.Do("2.2", "wait 1.5");
        Assert.Equal(-80f, wander.VolumeDb);
        Assert.Equal(0, Engine.TimeScale);
        Assert.True(Visible("PauseLayer/PauseMenu"));
        Assert.Equal(-20f, music.VolumeDb);
        // A tap continues and restores time and both volumes.
        Game.Do("0", "wait 1.5");
        Assert.Equal(1, Engine.TimeScale);
        Assert.False(Visible("PauseLayer/PauseMenu"));
        Assert.Equal(0f, music.VolumeDb);
        Assert.Equal(0f, wander.VolumeDb);
        Game.Do("0");
        Assert.Equal(1, Spinner.TotalSpins);
        // Once the spin ends, a 1.2-second hold in the pause menu makes the next frame run return
        // false.
        Game.Do("wait 4", "2.2", "1.2");
        Assert.False(Game.Tree.RunFrame(Play.Program.FrameTime));
    }

    [Fact]
    public void NoBitsForASpinLosesAndRetryStartsAgain()
    {
        if (Game.Isolate(this)) return;
        Game.Start(NoBlocks);
        var main = Game.Tree.CurrentScene;
        // 5 bits cannot pay a spin of 10, so the game is lost and time stops.
        Bits.Withdraw(95);
        Game.Do("0", "wait 4");
        Assert.True(Visible("GameEndMenu/LoseLayer/LosePanel/Title"));
        Assert.Equal(0, Engine.TimeScale);
        Assert.Contains("Title: You lost all your bits", Game.Output("0", "look"));
        // A 2.2-second hold retries on a new scene with time running and the 100 starting bits.
        Game.Do("2.2", "wait 0.1");
        Assert.NotSame(main, Game.Tree.CurrentScene);
        Assert.Equal(1, Engine.TimeScale);
        Assert.Equal(100, Bits.CurrentBits);
        Assert.False(Visible("GameEndMenu/LoseLayer/LosePanel/Title"));
        Game.Do("0", "wait 1");
        Assert.Equal(90, Bits.CurrentBits);
        // Debug clicks still work on the new scene.
        Game.Do("click FreeSpinsPower");
        Assert.True(Spinner.SpinsFree);
    }

    [Fact]
    public void TheMarePowerupWinsTheGame()
    {
        if (Game.Isolate(this)) return;
        Game.Start();
        // MarePower shows the win panel between 1.5 and 2.5 seconds later; time stops and a tap
        // starts no spin.
        Game.Do("click MarePower", "wait 1.5");
        Assert.False(Visible("GameEndMenu/WinLayer/WinPanel/Title"));
        Game.Do("wait 1");
        Assert.True(Visible("GameEndMenu/WinLayer/WinPanel/Title"));
        Assert.Equal(0, Engine.TimeScale);
        Game.Do("0");
        Assert.Equal(0, Spinner.TotalSpins);
    }

    [Fact]
    public void TheDisplaysFollowTheirValuesWithFloatingChanges()
    {
        if (Game.Isolate(this)) return;
        // The spin that makes TotalSpins 10 raises the cost from 10 to 11, with a floating "+1" by
        // the cost and "-10" by the bits.
        Game.Start("PatternChance = 1.0\nTotalSpins = 9\n" + NoBlocks);
        Spinner.PatternMultiplier = 3;
        Game.Do("wait 1.5", "0");
        Assert.Equal("3.0", Game.Text("QuickStats/pattern"));
        Assert.Equal("11", Game.Text("SpinCost/SpinCostLabel"));
        Assert.Contains(Game.Node<Node>("SpinCost").GetChildren(), node => node is Label { Text: "+1" });
        Assert.Contains(Game.Node<Node>("Bits").GetChildren(), node => node is Label { Text: "-10" });
        // Five seconds later the bits label has caught up and the floating "+1" is gone.
        Game.Do("wait 5");
        Assert.Equal(Bits.CurrentBits.ToString(), Game.Text("Bits/BitsLabel"));
        Assert.DoesNotContain(Game.Node<Node>("SpinCost").GetChildren(), node => node is Label { Text: "+1" });
        Assert.Equal(DataManager.Instance.GetValueBySymbol("bit").ToString("0.0"), Game.Text("QuickStats/bit"));
    }

    [Fact]
    public void TheMusicPlaysOnAndMutesOrDucks()
    {
        if (Game.Isolate(this)) return;
        Game.Start();
        var player = Game.Node<AudioStreamPlayer2D>("MusicManager/MusicPlayer");
        // The playlist holds three tracks; after 7 seconds the next one plays, wrapping from the
        // last to the first.
        var playlist = Game.Node<MusicManager>("MusicManager").Get(MusicManager.PropertyName._playlist).AsGodotArray<AudioStream>();
        int first = playlist.IndexOf(player.Stream);
        Assert.InRange(first, 0, 2);
        Game.Do("wait 7");
        Assert.Equal(playlist[(first + 1) % 3], player.Stream);

        // The shop stops the music, and leaving it resumes the track past where it stopped.
        Game.Do("1.2", "wait 1.5");
        Assert.False(player.Playing);
        float position = player.GetPlaybackPosition();
        Game.Do("3.2", "wait 0.5");
        Assert.True(player.Playing);
        Assert.True(player.GetPlaybackPosition() > position);
        var track = player.Stream;
        // When the track changes, the new one starts from its beginning.
        while (player.Stream == track)
            Game.Tree.RunFrame(Play.Program.FrameTime);
        Assert.True(player.GetPlaybackPosition() < 0.1f);
    }

    [Fact]
    public void TheDebugPanelActivatesPowerupsAndShowsTheSpinnerData()
    {
        if (Game.Isolate(this)) return;
        Game.Start();
        Game.Do("wait 0.1");
        Assert.Contains("SpinsFree: False", Game.Text("DebugPanel/SpinnerData"));
        Game.Do("click FreeSpinsPower");
        Assert.True(Spinner.SpinsFree);
        Assert.Contains("SpinsFree: True", Game.Text("DebugPanel/SpinnerData"));
    }

    [Fact]
    public void TheMachineAnimatesAndThePowerupsTurnTheView()
    {
        if (Game.Isolate(this)) return;
        Game.Start(Jackpots);
        // A tap plays "squish" on Hoofa and the button and "spin_start" on the machine.
        Game.Do("0");
        Assert.Equal("squish", Game.Node<AnimationPlayer>("Hoofa/AnimationPlayer").GetCurrentAnimation());
        Assert.Equal("squish", Game.Node<AnimationPlayer>("Button/AnimationPlayer").GetCurrentAnimation());
        Assert.Equal("spin_start", Game.Node<AnimationPlayer>("SlotMachine/Animator").GetCurrentAnimation());
        var particles = Game.Node<GpuParticles2D>("WinParticle");
        // The forced win starts the particles, which stop a second later.
        Game.Do("wait 4.2");
        Assert.True(particles.Emitting);
        Game.Do("wait 1");
        Assert.False(particles.Emitting);

        var camera = Game.Node<Camera2D>("Camera");
        // The flip mirrors the view vertically with zoom (1, -1) and an offset of 1080; the other
        // two show their overlays and add two effects to bus 0, the master bus.
        Game.Do("click FlipCameraPower", "click NoColorPower", "click TrippingPower");
        Assert.Equal(new Vector2(1, -1), camera.Zoom);
        Assert.Equal(new Vector2(0, 1080), camera.Offset);
        Assert.True(Game.Node<Control>("Camera/NoColorRender").Visible);
        Assert.True(Game.Node<Control>("Camera/WarpedRender").Visible);
        Assert.Equal(2, AudioServer.GetBusEffectCount(0));
    }
}
