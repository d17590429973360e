/*
 * Godot resource holding an exported caught-cost fraction and a boolean flag, with Init resetting
 * both to their defaults.
 */
using Godot;
using System;

namespace Quavelia.Gambling;

[GlobalClass]
public partial class FlimFlamData : Resource
{
    /// <summary>
    /// Defaults to 0.2
    /// </summary>
    public float CaughtCostPercentDefaults { get; private set; } = Math.Clamp(.2f, 0, 1);

    [Export]
    public float CaughtCostPercent;

    [Export]
    public bool FlimFlamGettingMilkFromTheStore;

    public void Init()
    {
        // Init overwrites any inspector-set value with 0.2, which the clamp keeps within 0 to 1.
        CaughtCostPercent = CaughtCostPercentDefaults;

        FlimFlamGettingMilkFromTheStore = false;
    }
}
