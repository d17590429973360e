using Godot;
using System.Collections.Generic;
using Quavelia.Gambling;
using Quavelia.Gambling.Powerups;
using System.Linq;
using Quavelia.Gambling.Shop;

public partial class DataManager : Node
{
    /// <summary>
    /// Set by the first DataManager to reach _Ready. Any later copy frees itself, so this keeps
    /// pointing at the first one.
    /// </summary>
    public static DataManager Instance { get; private set; }
    public SlotData SlotDataInstance { get; private set; }
    public ShopData ShopDataInstance { get; private set; }
    public BitContainer BitContainerInstance { get; private set; }

    public SpinnerData SpinnerDataInstance { get; private set; }
    public FlimFlamData FlimFlamDataInstance { get; private set; }

    
    private string _userPath = "user://slot_data.tres";
    private string _resPath = "res://resources/slot_data.tres";
    private string _userBitContainerPath = "user://bit_container.tres";
    private string _resPathBitContainer = "res://resources/bit_container.tres";
    private string _userPathShop = "user://shop_data.tres";
    private string _resPathShop = "res://resources/shop_data.tres";
    private string _userPathSpinner = "user://spinner_data.tres";
    private string _resPathSpinner = "res://resources/spinner_data.tres";
    private string _userPathFlim = "user://flim_flam_data.tres";
    private string _resPathFlim = "res://resources/flim_flam_data.tres";

    public override void _Ready()
    {
        // A duplicate node queues itself for freeing and returns before it can overwrite Instance
        // or reload data.
        if (Instance != null)
        {
            QueueFree();
            return;
        }
        Instance = this;
        InitGameData();
    }

    /// <summary>
    /// Each call replaces every data instance with a freshly loaded resource, then resets powerups
    /// once all data is loaded.
    /// </summary>
    public void InitGameData()
    {
        // Initialize all data
        _initSlotData();
		_initSpinnerData();
        _initShopData();
        _initBitData();
        _initFlimFlamData();

        PowerupHandler.ResetAllPowerups();

        // For slots, ensure SlotItems dictionary is properly populated
        if (SlotDataInstance.SlotItems == null || SlotDataInstance.SlotItems.Count == 0)
        {
            // A new dictionary is built per item, so later writes to "chance" in SlotItems do not
            // reach the matching SlotItemsDefaults entry.
            SlotDataInstance.SlotItems = new Godot.Collections.Dictionary<Texture2D, Godot.Collections.Dictionary<string, Variant>>();
            foreach (var kv in SlotDataInstance.SlotItemsDefaults)
            {
                SlotDataInstance.SlotItems[kv.Key] = new Godot.Collections.Dictionary<string, Variant>(kv.Value);
            }
        }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy. Edits through it change SlotDataInstance directly
    /// and are persisted by the next SaveSlotItems.
    /// </summary>
    public Godot.Collections.Dictionary<Texture2D, Godot.Collections.Dictionary<string, Variant>> GetSlotItems()
    {
        return SlotDataInstance.SlotItems;
    }

    /// <summary>
    /// Clears and refills in place rather than assigning a new dictionary, so references already
    /// handed out by GetSlotItems stay valid. Nothing is saved here.
    /// </summary>
    public void ResetSlotItems()
    {
        Godot.Collections.Dictionary<Texture2D, Godot.Collections.Dictionary<string, Variant>> slotItems = SlotDataInstance.SlotItems;
        slotItems.Clear();
        foreach (var kvp in SlotDataInstance.SlotItemsDefaults)
        {
            slotItems[kvp.Key] = new Godot.Collections.Dictionary<string, Variant>(kvp.Value);
        }
    }

    /// <summary>
    /// Only the first item whose symbol matches is changed, because of the break. The save still
    /// runs when no item matches.
    /// </summary>
    public void SetChanceBySymbol(string symbol, double newChance)
    {
        foreach (var item in SlotDataInstance.SlotItems)
        {
            var itemDict = item.Value;

            if (itemDict.ContainsKey("symbol") && itemDict["symbol"].ToString() == symbol)
            {
                itemDict["chance"] = newChance;
                GD.Print($"Updated chance for '{symbol}' to {newChance}");
                break;
            }
        }

        SaveSlotItems();
    }

    /// <summary>
    /// Works in two passes: first find the largest "value", then add boostAmount to "chance" on
    /// every item whose value truncated to int equals the truncated maximum. For example, values
    /// 5.7 and 5.2 both truncate to 5, so both get boosted. The result is not saved.
    /// </summary>
    public void BoostMostValuableSlotChance(float boostAmount)
    {
        // Starting at float.MinValue lets any stored value replace it on the first comparison.
        double maxValue = float.MinValue;

        // Find the max "value"
        foreach (var item in SlotDataInstance.SlotItems)
        {
            var itemDict = item.Value;
            if (itemDict.ContainsKey("value"))
            {
                float value = (float)itemDict["value"];
                if (value > maxValue)
                    maxValue = value;
            }
        }

        // Boost the chance of all items with that max value
        foreach (var item in SlotDataInstance.SlotItems)
        {
            var itemDict = item.Value;
            if (itemDict.ContainsKey("value") && (int)itemDict["value"] == (int)maxValue)
            {
                itemDict["chance"] = (float)itemDict["chance"] + boostAmount;
                GD.Print($"Boosted chance for most valuable slot '{maxValue}' by {boostAmount}");
            }
        }
    }

    /// <summary>
    /// Items missing either key are skipped. If two items share a symbol, the later one overwrites
    /// the earlier one in the result.
    /// </summary>
    public Godot.Collections.Dictionary<string, float> GetSymbolsAndValues()
    {
        var result = new Godot.Collections.Dictionary<string, float>();

        foreach (var item in SlotDataInstance.SlotItems)
        {
            var itemDict = item.Value;

            if (itemDict.ContainsKey("symbol") && itemDict.ContainsKey("value"))
            {
                string symbol = itemDict["symbol"].ToString();
                float value = (float)itemDict["value"];

                result[symbol] = value;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the value of the first matching item. For an unknown symbol it logs an error and
    /// returns 0, which callers cannot tell apart from a stored 0.
    /// </summary>
    public float GetValueBySymbol(string symbol)
    {
        foreach (var item in SlotDataInstance.SlotItems)
        {
            var itemDict = item.Value;

            if (itemDict.ContainsKey("symbol") && itemDict.ContainsKey("value"))
            {
                if (itemDict["symbol"].ToString() == symbol)
                {
                    return (float)itemDict["value"];
                }
            }
        }

        GD.PrintErr("Symbol '" + symbol + "' not found in SlotItems.");
        return 0;
    }

    public void SaveSlotItems()
    {
        ResourceSaver.Save(SlotDataInstance, _userPath);
    }

    public void SaveSpinnerData()
    {
        ResourceSaver.Save(SpinnerDataInstance, _userPathSpinner);
    }

    private void _initSlotData()
    {
        // IgnoreDeep bypasses the resource cache for the resource and its subresources, so a
        // repeated InitGameData gets new objects rather than the ones already edited in memory.
        SlotDataInstance = ResourceLoader.Load<SlotData>(FileAccess.FileExists(_userPath) ? _userPath : _resPath, cacheMode: ResourceLoader.CacheMode.IgnoreDeep);
        if (SlotDataInstance.SlotItems == null || SlotDataInstance.SlotItems.Count == 0)
        {
            SlotDataInstance.SlotItems = new Godot.Collections.Dictionary<Texture2D, Godot.Collections.Dictionary<string, Variant>>();
            foreach (var kv in SlotDataInstance.SlotItemsDefaults)
            {
                // Deep copy each item dictionary from defaults
                SlotDataInstance.SlotItems[kv.Key] = new Godot.Collections.Dictionary<string, Variant>(kv.Value);
            }
        }
    }
    
    private void _initSpinnerData()
    {
        SpinnerDataInstance = ResourceLoader.Load<SpinnerData>(FileAccess.FileExists(_userPathSpinner) ? _userPathSpinner : _resPathSpinner, cacheMode: ResourceLoader.CacheMode.IgnoreDeep);
        // A non-positive value counts as unset and takes its default. Positive saved values are
        // kept.
        if (SpinnerDataInstance.PatternChance <= 0)
        {
            SpinnerDataInstance.PatternChance = SpinnerDataInstance.PatternChanceDefaults;
        }
        if (SpinnerDataInstance.PatternWeight <= 0)
        {
            SpinnerDataInstance.PatternWeight = SpinnerDataInstance.PatternWeightDefaults;
        }
        if (SpinnerDataInstance.PatternMultiplier <= 0)
        {
            SpinnerDataInstance.PatternMultiplier = SpinnerDataInstance.PatternMultiplierDefaults;
        }
        if (SpinnerDataInstance.RollerBlockChance <= 0)
        {
            SpinnerDataInstance.RollerBlockChance = SpinnerDataInstance.RollerBlockChanceDefaults;
        }
        if (SpinnerDataInstance.SymbolWeight <= 0)
        {
            SpinnerDataInstance.SymbolWeight = SpinnerDataInstance.SymbolWeightDefaults;
        }
        if (SpinnerDataInstance.ValueBoost <= 0)
        {
            SpinnerDataInstance.ValueBoost = SpinnerDataInstance.ValueBoostDefaults;
        }
        // Unlike the fields above, these are reset on every load whatever was saved, so spin cost,
        // free spin chance and the three flags never carry over from a save file.
        SpinnerDataInstance.SpinCost = SpinnerDataInstance.SpinCostDefaults;
        SpinnerDataInstance.FreeSpinChance = SpinnerDataInstance.FreeSpinChanceDefaults;
        SpinnerDataInstance.SpinsFree = false;
        SpinnerDataInstance.SpinsGiveMoney = false;
        SpinnerDataInstance.NoSmacking = false;
    }
    
    private void _initBitData()
    {
        // Init runs on the loaded object straight after loading, before InitGameData resets
        // powerups.
        BitContainerInstance = ResourceLoader.Load<BitContainer>(FileAccess.FileExists(_userBitContainerPath) ? _userBitContainerPath : _resPathBitContainer, cacheMode: ResourceLoader.CacheMode.IgnoreDeep);
        BitContainerInstance.Init();
    }
    
    private void _initShopData()
    {
        ShopDataInstance = ResourceLoader.Load<ShopData>(FileAccess.FileExists(_userPathShop) ? _userPathShop : _resPathShop, cacheMode: ResourceLoader.CacheMode.IgnoreDeep);
        ShopDataInstance.Init();
    }
    
    private void _initFlimFlamData()
    {
        FlimFlamDataInstance = ResourceLoader.Load<FlimFlamData>(FileAccess.FileExists(_userPathFlim) ? _userPathFlim : _resPathFlim, cacheMode: ResourceLoader.CacheMode.IgnoreDeep);
        FlimFlamDataInstance.Init();
    }
}
