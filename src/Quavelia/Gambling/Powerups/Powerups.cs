/*
 * Defines shop powerups and the effects they push into the shared DataManager data: spinner odds
 * and multipliers, spotting cost, shop prices and the camera. A caller changes how many copies an
 * effect holds with AddPowerup or RemovePowerup and then calls ApplyEffect. Incremental effects
 * apply only the copies counted since the last apply and then zero that count. Toggle effects
 * compare ownership with a stored flag and act only when it changes, so repeated calls do nothing
 * extra. Cost ranges grow geometrically with the number of copies owned.
 */
using Quavelia.Gambling.Shop;
using Godot;
using System;

namespace Quavelia.Gambling.Powerups;

/// <summary>
/// Pairs a buff effect with a debuff effect under one name, cost and lifetime.
/// </summary>
public class Powerup
{
    public string Name;
    public int Cost;
    public int TimeToLive;
    public PowerupEffect Buff;
    public PowerupEffect Debuff;
}

public abstract class PowerupEffect
{
    /// <summary>
    /// _powerupCount is the number of copies owned and drives the cost scaling. _countSinceApply is
    /// the number of copies not yet applied by the incremental effects.
    /// </summary>
    protected int _powerupCount;
    protected int _countSinceApply;

    /// <summary>
    /// The base returns 0 for both bounds, so effects that don't override them have no cost range.
    /// </summary>
    public virtual int MinCost { get { return 0; } }

    public virtual int MaxCost { get { return 0; } }

    public virtual string Description { get; }

    public void AddPowerup()
    {
        _powerupCount++;
        _countSinceApply++;
    }

    public void RemovePowerup()
    {
        _powerupCount--;
        // If a copy is removed right after an apply, the count becomes -1, so the next incremental
        // apply lowers the value by one step.
        _countSinceApply--;
    }

    public void ResetPowerup()
    {
        // This clears only the owned count and leaves _countSinceApply unchanged.
        _powerupCount = 0;
    }

    public virtual void ApplyEffect()
    {

    }
}

public class WinChanceIncreasePower : PowerupEffect
{
    private const int WIN_CHANCE = 5;

    private string description = $"Increase win chance with {WIN_CHANCE}%";

    /// <summary>
    /// The cost doubles with each copy owned: with 2 owned the range is 120 to 160.
    /// </summary>
    public override int MinCost { get { return 30 * (int)Math.Pow(2, _powerupCount); } }

    public override int MaxCost { get { return 40 * (int)Math.Pow(2, _powerupCount); } }

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        // With 2 new copies, 10 becomes 0.10 and is added to PatternChance, which stays within 0
        // to 1.
        var change = WIN_CHANCE * _countSinceApply;
        var percentage = (float)change / 100;
        var clampedPercent = Mathf.Clamp((DataManager.Instance.SpinnerDataInstance.PatternChance + percentage), 0, 1);
        DataManager.Instance.SpinnerDataInstance.PatternChance = clampedPercent;
        // Zeroing the counter means the next apply adds only copies bought after this one.
        _countSinceApply = 0;
    }
}

public class FreeSpinChancePower : PowerupEffect
{
    private const int CHANCE_INCREASE = 10;

    private string description = $"Increase free spin chance by {CHANCE_INCREASE}%";

    public override int MinCost { get { return 50 * (int)Math.Pow(3, _powerupCount); } }

    public override int MaxCost { get { return 100 * (int)Math.Pow(3, _powerupCount); } }

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        var change = CHANCE_INCREASE * _countSinceApply;
        var percentage = (float)change / 100;
        // This chance is capped at one half, so 0.45 plus 0.10 gives 0.5.
        var clampedPercent = Mathf.Clamp((DataManager.Instance.SpinnerDataInstance.FreeSpinChance + percentage), 0, 1f/2f);
        DataManager.Instance.SpinnerDataInstance.FreeSpinChance = clampedPercent;
        _countSinceApply = 0;
    }
}

public class MultiplyPrizePower : PowerupEffect
{
    private const float MULTIPLIER = 2;

    private string description = $"Increase prize multiplier by {MULTIPLIER}";

    /// <summary>
    /// With 3 copies owned, the factor is 27 and the range is 810 to 2700.
    /// </summary>
    public override int MinCost { get { return 30 * (int)Math.Pow(3, _powerupCount); } }

    public override int MaxCost { get { return 100 * (int)Math.Pow(3, _powerupCount); } }

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        // Multiplies by 2 per new copy, so 3 copies since the last apply give a factor of 8, kept
        // between 0.1 and 100000. With no new copy the multiplier is left as it is.
        if (_countSinceApply == 0)
        {
            return;
        }
        var multiplier = Mathf.Pow(MULTIPLIER, _countSinceApply);
        var clampedMulti = Mathf.Clamp(DataManager.Instance.SpinnerDataInstance.PatternMultiplier * multiplier, 0.1f, 100_000);
        DataManager.Instance.SpinnerDataInstance.PatternMultiplier = clampedMulti;
        _countSinceApply = 0;
    }
}

public class RareSymbolChancePower : PowerupEffect
{
    private const float CHANCE_INCREASE = 10;

    private string description = $"Increase the chance on rare symbols with {CHANCE_INCREASE}%";

    public override int MinCost { get { return 30 * (int)Math.Pow(3, _powerupCount); } }

    public override int MaxCost { get { return 45 * (int)Math.Pow(3, _powerupCount);  } }

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        var change = CHANCE_INCREASE * _countSinceApply;
        // CHANCE_INCREASE is a float, so this division keeps the fraction: one new copy adds 0.1.
        var percentage = change / 100;
        var clampedPercent = Mathf.Clamp(DataManager.Instance.SpinnerDataInstance.SymbolWeight + percentage, 0, 1);
        DataManager.Instance.SpinnerDataInstance.SymbolWeight = clampedPercent;
        _countSinceApply = 0;
    }
}

public class SpottingCostDecreasePower : PowerupEffect
{
    private const float COST_DECREASE = 3;

    private string description = $"Decrease the cost of being spotted by {COST_DECREASE}%";

    public override int MinCost { get { return 100 * (int)Math.Pow(3, _powerupCount); } }

    public override int MaxCost { get { return 150 * (int)Math.Pow(3, _powerupCount); } }

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        var change = COST_DECREASE * _countSinceApply;
        var percentage = change / 100;
        // This effect subtracts: 2 new copies take 0.06 off CaughtCostPercent, which cannot go
        // below 0.
        var clampedPercent = Mathf.Clamp(DataManager.Instance.FlimFlamDataInstance.CaughtCostPercent - percentage, 0, 1);
        DataManager.Instance.FlimFlamDataInstance.CaughtCostPercent = clampedPercent;
        _countSinceApply = 0;
    }
}

public class PatternChancePower : PowerupEffect
{
    private const float CHANCE_INCREASE = 10;

    private string description = $"Increase favourable pattern chance with {CHANCE_INCREASE}%";

    public override int MinCost { get { return 100 * (int)Math.Pow(3, _powerupCount); } }

    public override int MaxCost { get { return 150 * (int)Math.Pow(3, _powerupCount); } }

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        var change = CHANCE_INCREASE * _countSinceApply;
        var percentage = change / 100;
        var clampedPercent = Mathf.Clamp(DataManager.Instance.SpinnerDataInstance.PatternWeight + percentage, 0, 1);
        DataManager.Instance.SpinnerDataInstance.PatternWeight = clampedPercent;
        _countSinceApply = 0;
    }
}

public class HarderSmacksPower : PowerupEffect
{
    private const float SMACK_INCREASE = 30;

    private string description = $"Strength increase with {SMACK_INCREASE}%";

    public override int MinCost { get { return 30 * (int)Math.Pow(2, _powerupCount); } }

    public override int MaxCost { get { return 50 * (int)Math.Pow(2, _powerupCount); } }

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        var change = SMACK_INCREASE * _countSinceApply;
        // Each new copy adds 0.3 to ValueBoost, up to 1000.
        var percentage = change / 100;
        var clampedPercent = Mathf.Clamp(DataManager.Instance.SpinnerDataInstance.ValueBoost + percentage, 0, 1000);
        DataManager.Instance.SpinnerDataInstance.ValueBoost = clampedPercent;
        _countSinceApply = 0;
    }
}

public class DecreaseShopCostPower : PowerupEffect
{
    private const int COST_REDUCTION = 10;

    private string description = $"Decrease shop cost by {COST_REDUCTION}%";

    public override int MinCost { get { return 20 * (int)Math.Pow(3, _powerupCount); } }

    public override int MaxCost { get { return 40 * (int)Math.Pow(3, _powerupCount); } }

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        var defaultMultiplier = DataManager.Instance.ShopDataInstance.ShopCostMultiplierDefault;
        var minCost = DataManager.Instance.ShopDataInstance.ShopCostMultiplierMin;
        // This value is recomputed from the default using all copies owned, not accumulated, so
        // repeated applies give the same result. With a default of 1.0 and a minimum of 0.5, 3
        // copies give 0.7 and 6 copies stop at 0.5.
        DataManager.Instance.ShopDataInstance.ShopCostMultiplier = Math.Clamp(defaultMultiplier - ((float)COST_REDUCTION / 100) * _powerupCount, minCost, defaultMultiplier);
    }
}

public class MarePower : PowerupEffect
{
    public delegate void MareAchievedEvent();

    public static event MareAchievedEvent MareEvent;

    private string description = "Mare";

    /// <summary>
    /// The cost is fixed at one million no matter how many copies are owned.
    /// </summary>
    public override int MinCost { get { return 1_000_000; } }

    public override int MaxCost { get { return MinCost; } }

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        if(_powerupCount != 0)
        {
            // The static event is shared by every instance and fires on each apply while a copy is
            // owned.
            MareEvent?.Invoke();
        }
    }
}

public class NoSpottingChancePower : PowerupEffect
{
    private string description = "No chance of being spotted";

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        // The flag tracks ownership directly, so an apply after the last copy is removed turns it
        // off again.
        DataManager.Instance.FlimFlamDataInstance.FlimFlamGettingMilkFromTheStore = _powerupCount != 0;
    }
}

public class FreeSpinsPower : PowerupEffect
{
    private string description = "Free spins";

    public override string Description { get { return description; } }
    public override void ApplyEffect()
    {
        DataManager.Instance.SpinnerDataInstance.SpinsFree = _powerupCount != 0;
    }
}

public class RandomMultiPower : PowerupEffect
{
    private string description = "Random Multiplier";

    private const int MIN_MULTI = 1;
    private const int MAX_MULTI = 100;

    private float _prevMulti;

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        bool hasPower = _powerupCount != 0;

        if (_prevMulti == 0 && hasPower)
        {
            // The upper bound of Next is exclusive, so the multiplier is between 1 and 99.
            var multiplier = Random.Shared.Next(MIN_MULTI, MAX_MULTI);
            // The old multiplier is saved so it can be restored when the power is lost. A
            // _prevMulti of 0 means nothing is saved.
            _prevMulti = DataManager.Instance.SpinnerDataInstance.PatternMultiplier;
            DataManager.Instance.SpinnerDataInstance.PatternMultiplier = multiplier;
        }
        else if(_prevMulti != 0 && !hasPower)
        {
            DataManager.Instance.SpinnerDataInstance.PatternMultiplier = _prevMulti;
            _prevMulti = 0;
        }
    }
}

public class ExtremeSmackPowerPower : PowerupEffect
{
    private string description = "Violent smacks";

    private const int SMACK_POWER = 10;

    private bool _applied;

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        bool hasPower = _powerupCount != 0;

        // _applied makes sure the 10 is added once when the power is gained and removed once when
        // it is lost.
        if (!_applied && hasPower)
        {
            _applied = true;
            DataManager.Instance.SpinnerDataInstance.ValueBoost += SMACK_POWER;
        }
        else if (_applied && !hasPower)
        {
            _applied = false;
            DataManager.Instance.SpinnerDataInstance.ValueBoost -= SMACK_POWER;
        }
    }
}

public class SpinGivesMoneyPower : PowerupEffect
{
    private string description = "Spin Gives Money";

    private bool _applied;

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        bool hasPower = _powerupCount != 0;
        if(hasPower != _applied)
        {
            _applied = hasPower;
            // Negating the spin cost on each change turns a cost of 5 into -5 when gained and back
            // into 5 when lost.
            DataManager.Instance.SpinnerDataInstance.SpinCost *= -1;
            DataManager.Instance.SpinnerDataInstance.SpinsGiveMoney = _applied;
        }
    }
}

public class FlipCameraPower : PowerupEffect
{
    private string description = "Gravity";

    private bool _flipped;

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        bool hasPower = _powerupCount != 0;
        if (hasPower != _flipped)
        {
            _flipped = hasPower;
            var screenSize = DisplayServer.ScreenGetSize();
            var camera = DataManager.Instance.GetViewport().GetCamera2D();
            // A y zoom of -1 mirrors the view vertically. The offset by the screen height moves
            // the flipped image back into view.
            camera.Zoom = new Vector2(1, _flipped? -1 : 1);
            camera.Offset = new Vector2(0, _flipped? screenSize.Y : 0);
        }
    }
}

public class NextShopDiscordPower : PowerupEffect
{
    private string description = "Your next shop";

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        if(_powerupCount > 0)
        {
            DataManager.Instance.ShopDataInstance.ForceChaosShop = true;
        }

        // Zeroing the count uses up the power after one apply, so only one shop is forced per
        // purchase.
        _powerupCount = 0;
    }
}

public class WinningIsLosingPower : PowerupEffect
{
    private string description = "Your bits";

    private bool _applied;

    public override string Description { get { return description; } }

    public override void ApplyEffect()
    {
        bool hasPower = _powerupCount != 0;

        if(_applied != hasPower)
        {
            _applied = hasPower;
            // The sign flips on each change, so gaining the power and then losing it restores the
            // original multiplier.
            DataManager.Instance.SpinnerDataInstance.PatternMultiplier *= -1;
        }
    }
}
