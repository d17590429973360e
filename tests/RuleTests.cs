/*
 * Checks the rules under the jobs: hold times for input, bit withdrawals, powerup prices and
 * bounds, smack reward and punishment, and the spin cost. Most call game code directly instead of
 * through the main button; the bit test needs no game and builds its own container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Quavelia.Gambling;
using Quavelia.Gambling.Input;
using Quavelia.Gambling.Powerups;
using Xunit;

// The rules that the jobs rest on.
public class RuleTests
{
    static SpinnerData Data => DataManager.Instance.SpinnerDataInstance;

    [Fact]
    public void InputActionsNeedTheirOwnHoldTimeAndAShortHoldPicksNone()
    {
        if (Game.Isolate(this)) return;
        Game.Start();
        // A second action at a hold time already in use throws; GetTimeHeld is -1 while the button
        // is up.
        Assert.Throws<Exception>(() => InputHandler.SubscribeInput(1f, "Again", () => { }));
        Assert.Equal(-1, InputHandler.GetTimeHeld());

        // With the 0-second action removed, a half-second hold picks nothing and releasing it
        // neither spins nor opens the shop.
        InputHandler.UnsubscribeInput(0f);
        Input.ActionPress("main_button");
        Game.Do("wait 0.5");
        Assert.Null(InputHandler.GetSelectedAction());
        Assert.Equal("Enter Shop", InputHandler.GetNextAction(null).Name);
        Input.ActionRelease("main_button");
        Game.Do("wait 0.1");
        Assert.Equal(0, Data.TotalSpins);
        Assert.False(Game.Node<CanvasItem>("ShopLayer/ShopUI").IsVisibleInTree());
    }

    [Fact]
    public void BitsAreWithdrawnOnlyWhenThereAreEnough()
    {
        var bits = new BitContainer();
        var exchanges = new List<(int, int)>();
        // The event gets old and new counts; Init fills to 100, the failed 101 raises none, so
        // only the three real changes are listed.
        bits.BitExchangeEvent += (old, @new) => exchanges.Add((old, @new));
        bits.Init();
        Assert.False(bits.Withdraw(101));
        Assert.False(bits.CanWithdraw(101));
        Assert.True(bits.Withdraw(100));
        bits.Deposit(7);
        Assert.Equal(7, bits.CurrentBits);
        Assert.Equal(new[] { (0, 100), (100, 0), (0, 7) }, exchanges);
    }

    [Fact]
    public void PowerupPricesGrowWithCopiesAndEffectsStayInTheirBounds()
    {
        if (Game.Isolate(this)) return;
        Game.Start();
        var handler = Game.Node<PowerupHandler>("PowerupHandler");
        var winChance = handler.GetPowerEffect<WinChanceIncreasePower>();
        Assert.Equal((30, 40), (winChance.MinCost, winChance.MaxCost));
        for (int i = 0; i < 6; i++)
        {
            handler.ActivatePowerup(new Powerup { Buff = winChance });
            handler.ActivatePowerup(new Powerup { Buff = handler.GetPowerEffect<FreeSpinChancePower>() });
            handler.ActivatePowerup(new Powerup { Buff = handler.GetPowerEffect<DecreaseShopCostPower>() });
        }
        // Each copy doubles the price range: 2^6 = 64, so 30 to 40 becomes 1920 to 2560.
        Assert.Equal((30 * 64, 40 * 64), (winChance.MinCost, winChance.MaxCost));
        Assert.Equal(0.7f, Data.PatternChance, 5);
        // Six copies of 0.1 would reach 0.6, but FreeSpinChance stops at 0.5.
        Assert.Equal(0.5f, Data.FreeSpinChance);
        Assert.Equal(0.4f, DataManager.Instance.ShopDataInstance.ShopCostMultiplier, 5);

        for (int i = 0; i < 4; i++)
            handler.ActivatePowerup(new Powerup { Buff = handler.GetPowerEffect<DecreaseShopCostPower>() });
        // Ten cuts of 0.1 would bring the multiplier to 0, but it stops at 0.05.
        Assert.Equal(0.05f, DataManager.Instance.ShopDataInstance.ShopCostMultiplier);
        var powerup = handler.GeneratePowerup(false);
        // The cost lies in the buff's range scaled by the multiplier and rounded.
        Assert.InRange(powerup.Cost, Mathf.RoundToInt(powerup.Buff.MinCost * 0.05f), Mathf.RoundToInt(powerup.Buff.MaxCost * 0.05f));
        Assert.Null(powerup.Debuff);
        var chaos = handler.GeneratePowerup(true);
        Assert.NotNull(chaos.Debuff);
        // Chaos powerups carry a debuff and a time to live of 4 to 9.
        Assert.InRange(chaos.TimeToLive, 4, 9);
    }

    [Fact]
    public void ASmackRewardRaisesOneOddAndOneValueAndACatchCostsBits()
    {
        if (Game.Isolate(this)) return;
        Game.Start();
        // RollerBlockChance is negated so that for every entry a reward raises it and a punishment
        // lowers it.
        float[] Odds() => new[] { Data.PatternChance, Data.PatternWeight, Data.PatternMultiplier, Data.SymbolWeight, Data.ValueBoost, -Data.RollerBlockChance };
        float[] steps = { 0.01f, 0.005f, 0.02f, 0.008f, 0.015f, 0.01f };
        var odds = Odds();
        float valueSum = DataManager.Instance.GetSymbolsAndValues().Values.Sum();

        global::Spinner.Instance.SmackReward();
        var changed = Odds().Select((odd, i) => odd - odds[i]).ToArray();
        // Exactly one odd changes, by its own step.
        int index = Array.FindIndex(changed, change => change != 0);
        Assert.Equal(steps[index], changed[index], 4);
        Assert.Single(changed, change => change != 0);
        Assert.True(DataManager.Instance.GetSymbolsAndValues().Values.Sum() > valueSum);

        odds = Odds();
        global::Spinner.Instance.SmackPanish();
        // Punishment worsens every odd and leaves 80 of the 100 bits.
        Assert.All(Odds().Zip(odds), pair => Assert.True(pair.First < pair.Second));
        Assert.Equal(80, DataManager.Instance.BitContainerInstance.CurrentBits);
    }

    [Fact]
    public void AGuaranteedSpinCountsTowardsTheCostWhichSpinsThatGiveMoneyTurnAround()
    {
        if (Game.Isolate(this)) return;
        Game.Start();
        Data.PatternChance = 1;
        // The spin that makes TotalSpins 20 raises the cost to 12, like the tenth spin's 11 in
        // JobTests, and SpinsGiveMoney turns it to -12.
        Data.TotalSpins = 19;
        var scrolls = new Godot.Collections.Array<SlotMachineScroll>(Game.Tree.Root.GetNode("Main/SlotMachine/Scrolls").GetChildren().Cast<SlotMachineScroll>());
        Data.SpinsGiveMoney = true;
        global::Spinner.Instance.Spin(scrolls);
        Assert.Equal(-12, Data.SpinCost);
        Assert.All(scrolls, scroll => Assert.True(scroll.isSpinning));
    }
}
