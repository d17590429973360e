/*
 * Shows each symbol value and two spinner stats as one-decimal label text, and when a shown value
 * changes it spawns a floating delta label that drifts and fades. _updateStats reads fresh data
 * from DataManager, compares it with the snapshot from the last refresh, then overwrites that
 * snapshot. During the first refresh, deltas are suppressed.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class QuickStats : Control
{
	// Stats
	[Export]
	private Label _rock;
	[Export]
	private Label _apple;
	[Export]
	private Label _pear;
	[Export]
	private Label _crystal;
	[Export]
	private Label _bit;
	[Export]
	private Label _mango;
	[Export]
	private Label _mare;
	[Export]
	private Label _pattern;
	[Export]
	private Label _symbol;
	[Export]
	private PackedScene _moneyFluctuationPrefab;

	// Stat Values
	private Godot.Collections.Dictionary<string, float> _slotData = new();
	private SpinnerData _spinnerData = new();
	private Godot.Collections.Dictionary<string, float> _prevSlotData = new();
	private SpinnerData _prevSpinnerData = new();
	private float _previosStat = -1f;
	private bool firstInitIgnore = true;

	public override void _Ready()
	{
		_updateStats();
	}

	private void _updateStats()
	{
		_slotData = DataManager.Instance.GetSymbolsAndValues();
		_spinnerData = DataManager.Instance.SpinnerDataInstance;

		// Loop through stats from Godot Inspector
		foreach (var statChild in GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
		{
			// Any private Label field starting with an underscore counts as a stat, keyed by its
			// name without the underscore, so _apple looks up "apple".
			if (statChild.FieldType == typeof(Label) && statChild.Name.StartsWith("_"))
			{
				// Check key inside slot data
				string key = statChild.Name[1..]; // Remove first _
				if (_slotData.TryGetValue(key, out var value))
				{

					// Round previous data to 1 and then get fluctuation 
					// gets rid of floating inaccuracies that cause random fluctuations in economy

					Label child = (Label)statChild.GetValue(this);
					// A key missing from the previous snapshot falls back to the current value,
					// giving a zero delta.
					float prevValue = _prevSlotData.ContainsKey(key) ? _prevSlotData[key] : value;
					string newT = value.ToString("0.0");
					// Comparing formatted text means changes too small to show, such as 2.04 to
					// 2.01, spawn nothing.
					if (child.Text != newT)
					{
						prevValue = MathF.Round(prevValue, 1);
						float fluctuation = value - prevValue;

						SpawnFluctuationText(fluctuation, child);
						child.Text = newT;
					}

				}
			}
		}

		// Pattern multiplier
		float patternMultiplierPrev = MathF.Round(_prevSpinnerData.PatternMultiplier, 1);
		float patternMultiplierFluctuation = _spinnerData.PatternMultiplier - patternMultiplierPrev;
		if (_pattern.Text != _spinnerData.PatternMultiplier.ToString("0.0"))
		{
			SpawnFluctuationText(patternMultiplierFluctuation, _pattern);
		}
		_pattern.Text = _spinnerData.PatternMultiplier.ToString("0.0");

		// Value boost

		float valueBoostPrev = MathF.Round(_prevSpinnerData.ValueBoost, 1);
		float valueBoostFluctuation = _spinnerData.ValueBoost - valueBoostPrev;
		if (_symbol.Text != _spinnerData.ValueBoost.ToString("0.0"))
		{
			SpawnFluctuationText(valueBoostFluctuation, _symbol);
		}
		_symbol.Text = _spinnerData.ValueBoost.ToString("0.0");

		// The snapshot is updated only after both comparisons, so they still see the last
		// refresh's values.
		_prevSpinnerData.PatternMultiplier = _spinnerData.PatternMultiplier;
		_prevSpinnerData.ValueBoost = _spinnerData.ValueBoost;
		_prevSlotData = new Godot.Collections.Dictionary<string, float>(_slotData);

		firstInitIgnore = false;
	}

	private void SpawnFluctuationText(float fluctuation, Label child)
	{
		if (firstInitIgnore) return; // Ignore first init

		Label fluctuationText = _moneyFluctuationPrefab.Instantiate<Label>();

		child.AddChild(fluctuationText);

		// A zero delta counts as not positive, so it shows red with no sign; negative values get
		// their minus sign from the number format.
		fluctuationText.Modulate = fluctuation > 0f ? Colors.Green : Colors.Red;

		fluctuationText.Text = (fluctuation > 0f ? "+" : "") + (fluctuation.ToString("0.0"));

		// Animate text with Godot Tween
		Vector2 startPos = new Vector2 { X = 50, Y = 20 };

		var tween = CreateTween().SetParallel(true).SetEase(Tween.EaseType.In).SetTrans(Tween.TransitionType.Quad);

		// This reads the label's position before the tween moves it to startPos, so the end point
		// is 200 right and 200 up from where it was added.
		Vector2 endPos = new Vector2 { X = fluctuationText.Position.X + 200, Y = fluctuationText.Position.Y - 200 };

		tween.TweenProperty(fluctuationText, "position", endPos, 2).From(startPos);
		tween.TweenProperty(fluctuationText, "modulate", new Color(1f, 1f, 1f, 0f), 2);
		// Freeing the label when the tweens finish keeps deltas from piling up under the stat
		// label.
		tween.Connect("finished", Callable.From(fluctuationText.QueueFree));
	}

	/// <summary>
	/// Returns true when curr minus prev, rounded to two decimals, reaches threshold: 1.004 - 0.5
	/// rounds to 0.5, which meets a 0.5 threshold.
	/// </summary>
	private static bool _hasCrossedThreshold(float curr, float prev, float threshold)
	{
		float diff = (float)Math.Round(curr - prev, 2);
		if (diff >= threshold)
		{
			return true;
		}

		return false;
	}
}
