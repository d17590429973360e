/*
 * Drives each slot-machine spin and the two smack outcomes from odds stored in SpinnerData. Spin
 * refreshes the cached odds, randomly locks positions on each scroll, then either forces a rolled
 * symbol at a rolled pattern index on every scroll or lets all scrolls spin freely. SmackReward
 * raises one odds parameter and one symbol's value, while SmackPanish lowers every parameter and
 * withdraws bits; both scale by the smack count.
 */
using Godot;
using Godot.Collections;
using System;
using System.Linq;

public partial class Spinner : Node
{
    /// <summary>
    /// Singleton reference; the first Spinner to become ready keeps it and any later one frees
    /// itself.
    /// </summary>
    public static Spinner Instance { get; private set; }
    /// <summary>
    /// Cached copies of SpinnerData values, rewritten by _updateData so each roll reads the latest
    /// stored odds.
    /// </summary>
    int _patternsCount ;
    float _patternChance ;
    float _patternWeight ;
    float _patternMultiplier ;
    float _rollerBlockChance ;
    float _symbolWeight ;
    float _valueBoost ;
    int _patternIndex;
    int _totalSpins;
    int _totalSmacks;
    Random _rng = new Random();

    public override void _Ready()
    {
        if(Instance is not null)
        {
            QueueFree();
            return;
        }

        Instance = this;
        _updateData();
    }

    void _updateData()
    {
        PatternMatch patternMatch = new PatternMatch();
        SpinnerData spinnerData = DataManager.Instance.SpinnerDataInstance;

        _patternsCount = patternMatch._getPatternsCount();
        _patternChance = spinnerData.PatternChance;
        _patternWeight = spinnerData.PatternWeight;
        _patternMultiplier = spinnerData.PatternMultiplier;
        _rollerBlockChance = spinnerData.RollerBlockChance;
        _symbolWeight = spinnerData.SymbolWeight;
        _valueBoost = spinnerData.ValueBoost;
        _totalSpins = spinnerData.TotalSpins;
        _totalSmacks = spinnerData.TotalSmacks;
    }

    public void Spin(Array<SlotMachineScroll> scrolls)
    {
        _updateData();
        _rollBlock(scrolls);
        var pattern = _rollPattern();
        // With no pattern the method returns here, so the spin counter and spin cost change only
        // on spins that rolled a pattern.
        if (pattern is null)
        {
            foreach (var scroll in scrolls)
            {
                scroll.SetSpinning(true);
            }
            return;
        }
        foreach (var scroll in scrolls)
        {
            foreach (var symbolWithIndex in pattern)
            {
                var symbol = symbolWithIndex.Key;
                var index = symbolWithIndex.Value;
                scroll.SpinGarant(symbol, index);
            }
        }

        _totalSpins++;


        // Integer division raises the price by one every 10 spins. Example: default 5 and
        // 23 spins gives 5 + 2 = 7.
        DataManager.Instance.SpinnerDataInstance.SpinCost = DataManager.Instance.SpinnerDataInstance.SpinCostDefaults + _totalSpins / 10;
        // Flips the cost's sign, so 7 is stored as -7.
        if(DataManager.Instance.SpinnerDataInstance.SpinsGiveMoney)
            DataManager.Instance.SpinnerDataInstance.SpinCost *= -1;
    }
    Dictionary<string, int> _rollPattern()
    {
        // GD.Randf returns 0 to 1, so a pattern appears with probability about _patternChance; the
        // result maps one symbol to its pattern index.
        if (GD.Randf() > _patternChance)
            return null;

        Dictionary<string, int> output = new();


        int pattern = GetPatternIndex();
        string symbol = GetSymbol();

        output[symbol] = pattern;

        return output;

    }

    void _rollBlock(Array<SlotMachineScroll> scrolls)
    {
        foreach (var scroll in scrolls)
        {
            // Each scroll independently gets locks with chance _rollerBlockChance: each of its
            // five positions is then 0 or 1 at random, since RandRange is inclusive, otherwise all
            // five stay 0.
            if (GD.Randf() > _rollerBlockChance)
            {
                scroll.SetScrollsLock(new Array<int> { 0, 0, 0, 0, 0 });
            }
            else
            {
                scroll.SetScrollsLock(new Array<int> {GD.RandRange(0, 1),GD.RandRange(0, 1),
                                                        GD.RandRange(0, 1),GD.RandRange(0, 1),GD.RandRange(0, 1) });
            }
        }
    }

    public void SmackReward()
    {
        _updateData();
        SpinnerData data = DataManager.Instance.SpinnerDataInstance;

        // adaptiveFactor falls from 1 to 0.5 as smacks reach 100; 40 smacks gives 0.4 and a factor
        // of 0.8, so case 0 adds 0.008.
        float growthRateReward = MathF.Min(_totalSmacks / 100.0f, 1.0f);
        int parameterIndex = _rng.Next(6);
        float adaptiveFactor = 1.0f - (growthRateReward * 0.5f);

        switch (parameterIndex)
        {
            case 0: 
                data.PatternChance += 0.01f * adaptiveFactor;
                break;

            case 1: 
                data.PatternWeight += 0.005f * adaptiveFactor;
                break;

            case 2: 
                data.PatternMultiplier += 0.02f * adaptiveFactor;
                break;

            case 3:
                data.SymbolWeight += 0.008f * adaptiveFactor;
                break;

            case 4:
                data.ValueBoost += 0.015f * adaptiveFactor;
                break;

            case 5:
                data.RollerBlockChance -= 0.01f * adaptiveFactor;
                break;
        }

        var symbolAndValues = DataManager.Instance.GetSymbolsAndValues(); 
        var slotItems = DataManager.Instance.GetSlotItems();

        var slotItemKeys = slotItems.Keys.ToList();
        if (slotItemKeys.Count > 0)
        {
            var randomKey = slotItemKeys[Random.Shared.Next(slotItemKeys.Count)];
            var itemData = slotItems[randomKey];

            if (itemData.ContainsKey("symbol") && itemData.ContainsKey("value"))
            {
                string symbol = itemData["symbol"].ToString();
                if (symbolAndValues.ContainsKey(symbol))
                {
                    // Factor 0.8 turns a value of 10 into 10.08; the item's own value is replaced
                    // only when stored as a float or a parsable string.
                    float factor = 1.0f + (0.01f * adaptiveFactor); 
                    float oldValue = symbolAndValues[symbol];
                    float newValue = oldValue * factor;
                    symbolAndValues[symbol] = newValue;

                    var currentValue = itemData["value"];
                    if (currentValue.VariantType == Variant.Type.Float)
                    {
                        itemData["value"] = newValue;
                    }
                    else if (currentValue.VariantType == Variant.Type.String)
                    {
                        if (float.TryParse(currentValue.AsString(), out float parsedValue))
                        {
                            itemData["value"] = newValue;
                        }
                    }
                }
            }

            slotItems[randomKey] = itemData;
        }

        DataManager.Instance.SlotDataInstance.SlotItems = slotItems;

        _totalSmacks++;
        _updateData();
    }

    public void SmackPanish()
    {
        _updateData();
        SpinnerData data = DataManager.Instance.SpinnerDataInstance;

        float growthRate = MathF.Min(_totalSmacks / 100.0f, 1.0f);
        // The factor runs from 0.5 at zero smacks to 1.5 at 100 or more; 40 smacks gives 0.9,
        // cutting PatternChance by 0.0063.
        float adaptiveFactor = 0.5f + growthRate;

        data.PatternChance -= 0.007f * adaptiveFactor;
        data.PatternWeight -= 0.004f * adaptiveFactor;
        data.PatternMultiplier -= 0.015f * adaptiveFactor;
        data.SymbolWeight -= 0.006f * adaptiveFactor;
        data.ValueBoost -= 0.01f * adaptiveFactor;
        data.RollerBlockChance += 0.012f * adaptiveFactor;

        _totalSmacks++;

        var bits = DataManager.Instance.BitContainerInstance;
        // The fine is a share of current bits truncated to an integer: 250 bits at 0.1 withdraws
        // 25.
        float finalWithdraw = bits.CurrentBits * DataManager.Instance.FlimFlamDataInstance.CaughtCostPercent;
        bits.Withdraw((int)finalWithdraw);

        _updateData();
    }


    int GetPatternIndex()
    {
        if (_patternsCount <= 0) return 0;

        float clampedWeight = Math.Clamp(_patternWeight, 0.0f, 1.0f);

        // Higher weight narrows the range toward index 0: with 5 patterns, weight 0 allows 0 to 4,
        // weight 0.5 gives round(2)+1 = 3 and so 0 to 2, weight 1 allows only 0.
        int maxIndex = (int)Math.Round((_patternsCount - 1) * (1.0f - clampedWeight)) + 1;

        return GD.RandRange(0, maxIndex - 1);
    }
    string GetSymbol()
    {
        Dictionary<string, float> items = DataManager.Instance.GetSymbolsAndValues();
        if (items == null || items.Count == 0)
            return null;

        float minValue = float.MaxValue;
        float maxValue = float.MinValue;

        foreach (var value in items.Values)
        {
            if (value < minValue)
                minValue = value;
            if (value > maxValue)
                maxValue = value;
        }

        // The floor avoids dividing by zero when all values are equal; every symbol then gets
        // chance 1.
        float range = Math.Max(maxValue - minValue, 1e-5f);
        var newChances = new Dictionary<string, float>();

        foreach (var item in items)
        {
            float normalized = (item.Value - minValue) / range;
            // Lower values weigh more; the exponent slides from 10 at weight 0 to 0.01 at weight
            // 1, evening chances out as weight grows. Values 1, 5, 9 at weight 0.5 give exponent
            // about 5 and weights 1, about 0.03 and the 0.0001 floor.
            float baseChance = Mathf.Pow(1 - normalized,
                                        Mathf.Lerp(10.0f, 0.01f, _symbolWeight));
            baseChance = Mathf.Max(baseChance, 0.0001f);

            newChances[item.Key] = baseChance;
        }


        float totalWeight = 0;
        foreach (var chance in newChances.Values)
            totalWeight += chance;

        // Roulette selection: the roll is walked down the weights until it reaches zero or below.
        float roll = (float)GD.RandRange(0, totalWeight);
        foreach (var item in newChances)
        {
            roll -= item.Value;
            if (roll <= 0)
                return item.Key;
        }

        // Covers float rounding leaving a remainder after the last weight.
        return newChances.Keys.FirstOrDefault();
    }

}
