/*
 * Godot resource holding spinner tuning values, each exported field paired with a read-only
 * default; the defaults are fixed at construction and nothing shown copies them into the fields.
 */
using Godot;
using System;

[GlobalClass]
public partial class SpinnerData : Resource
{
	[Export] public float PatternChance;
	/// <summary>
	/// Clamping the constant keeps the default within 0 to 1, so 0.40 passes unchanged.
	/// </summary>
	public float PatternChanceDefaults { get; private set; } = Math.Clamp(0.40f, 0, 1);
	[Export] public float PatternWeight;
	public float PatternWeightDefaults { get; private set; } = Math.Clamp(0.10f, 0, 1);
	[Export] public float PatternMultiplier;
	public float PatternMultiplierDefaults { get; private set; } = 1.00f;
	[Export] public float RollerBlockChance;
	public float RollerBlockChanceDefaults { get; private set; } = Math.Clamp(0.25f, 0, 1);
	[Export] public float SymbolWeight;
	public float SymbolWeightDefaults { get; private set; } = Math.Clamp(0.10f, 0, 1);
	[Export] public float ValueBoost;
	public float ValueBoostDefaults { get; private set; } = 1.10f;
	[Export] public int SpinCost;
	public int SpinCostDefaults { get; private set; } = Math.Clamp(10, 1, 100);
	[Export] public float FreeSpinChance;
	/// <summary>
	/// The free-spin default is capped at 0.50, so 0.00 stays 0.
	/// </summary>
	public float FreeSpinChanceDefaults { get; private set; } = Math.Clamp(0.00f, 0, 0.50f);
	[Export] public int TotalSpins;
	/// <summary>
	/// With no initializer, both counter defaults start at 0.
	/// </summary>
	public int TotalSpinsDefaults { get; private set; }
	[Export] public int TotalSmacks;
	public int TotalSmacksDefaults { get; private set; }

	[Export] public bool SpinsFree;
	[Export] public bool SpinsGiveMoney;
	[Export] public bool NoSmacking;
}
