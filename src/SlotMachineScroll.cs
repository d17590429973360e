/*
 * Drives one slot-machine reel. While spinning, each frame scrolls the container by ScrollSpeed.
 * When the scroll nears the top, the last slot panel moves to the front and the scroll resets, so
 * the panels loop. After enough loops the reel either stops and emits SpinWasted with every slot's
 * category, symbol and chance, or, after SpinGarant, continues with a pass that writes a chosen
 * symbol into pattern rows. The reel's position among its siblings indexes the lock and
 * pattern-row arrays.
 */
using Godot;
using Godot.Collections;

public partial class SlotMachineScroll : ScrollContainer
{
    public bool isSpinning { get; private set; }

	public bool shouldSpinOnce { get; private set; }

	[Export] public float ScrollSpeed { get; private set; } = 24;

	[Export] public Array<Panel> Slots { get; set; }
	[Export] private VBoxContainer _wheel;

	private int _spinCount;
	private int _maxSpins;

	private int _maxScroll = 258;

	private Array<string> _slotsCategories = new();
	private Array<string> _slotsSymbols = new();
	private Array<float> _slotsChances = new();

	// pattern for automated spinning
	private Array<Array> _pattern = new();
	private Array<int> _patternRowIndexes = new() {0, 0, 0, 0, 0};

	// 0 - can spin, 1 - cant
	private Array<int> _lockedScrolls = new() {0, 0, 0, 0, 0};

	[Signal]
	public delegate void SpinWastedEventHandler(Godot.Collections.Dictionary<string, Array<Variant>> ctx);

	private string _key = "";
	private bool _isSpinGarant = false;

	private bool _shouldSpinGarant = false;

    public override void _Ready()
	{
		// The integer cast binds before the division, so the default 24 gives 6, and a normal spin
		// lasts 6 × Slots.Count loops.
		_maxSpins = (int)ScrollSpeed/4;
		// 258 - 128 = 130 is the start position that every loop returns to.
		CallDeferred("set", "scroll_vertical", _maxScroll - 128);
	}

	public override void _Process(double delta)
	{
		// A locked reel stops on the next frame and does not scroll.
		if (_lockedScrolls[GetIndex()] == 1)
		{
			isSpinning = false;
			return;
		}

		if (isSpinning)
		{
			_Spin();
		}
	}

	private void _Spin()
	{
		if (_isSpinGarant)
		{
			_SpinGarant();
			return;
		}

		CallDeferred("set", "scroll_vertical", ScrollVertical - ScrollSpeed);

		// skip resetting when going negative
		if (ScrollSpeed < 0)
		{
			// With a negative speed no panel ever loops, so the spin never ends here.
			_spinCount += 1;
			return;
		}

		// A panel loops once less than one step of scrolling remains.
		if (ScrollVertical < (int) ScrollSpeed)
		{
			Panel item = Slots[Slots.Count - 1];
			_wheel.MoveChild(item, 0);
			var slot = item as Slot;
			slot?.OnScrollLoop();

			// Slots is reordered the same way as the wheel's children, so results read in
			// on-screen order.
			Slots.RemoveAt(Slots.Count - 1);
			Slots.Insert(0, item);

			CallDeferred("set", "scroll_vertical", _maxScroll - 128);
			_spinCount += 1;

			if (_spinCount >= _maxSpins * Slots.Count)
			{
				_spinCount = 0;

				// SpinGarant sets this flag, so the guaranteed pass runs only after a full normal
				// spin.
				if (_shouldSpinGarant)
				{
					_isSpinGarant = true;
					_shouldSpinGarant = false;
				}
				else
				{
					isSpinning = false;
					_GetResult();
				}
			}
		}
	}

	private void _SpinGarant()
	{
		CallDeferred("set", "scroll_vertical", ScrollVertical - ScrollSpeed);

		if (ScrollVertical < (int) ScrollSpeed)
		{
			Panel item = Slots[Slots.Count - 1];
			_wheel.MoveChild(item, 0);

			int index = GetIndex();
			int row = _patternRowIndexes[index];

			// Only the first three rows are overwritten. A 1 in the transposed pattern places _key
			// there, and any other value regenerates the slot as usual.
			if (_patternRowIndexes[index] < _pattern.Count && _patternRowIndexes[index] < 3)
			{
				var dropSymbol = (int)_pattern[index][row] == 1 ? _key : "";
				if (dropSymbol == "")
				{
					var slot = item as Slot;
					slot?.OnScrollLoop();
				}
				else
				{
					var slot = item as Slot;
					slot?.GenerateDataBySymbol(dropSymbol);
					var slotLight = slot?.SlotLight as SlotLight;
					slotLight?.DoShizo();
				}
			}

			Slots.RemoveAt(Slots.Count - 1);
			Slots.Insert(0, item);

			_spinCount += 1;
			_patternRowIndexes[index] += 1;

			CallDeferred("set", "scroll_vertical", _maxScroll - 128);

			// _spinCount was reset before this pass, so it ends after Slots.Count - 1 loops.
			if (_spinCount >= Slots.Count - 1)
			{
				_isSpinGarant = false;
				_shouldSpinGarant = false;
				isSpinning = false;
				_spinCount = 0;
				_patternRowIndexes = new();
				_GetResult();
			}
		}
	}

	private void _GetResult()
	{
		// GetIndex(true) includes internal children, unlike the plain GetIndex used for locks and
		// pattern rows.
		Godot.Collections.Dictionary<string, Array<Variant>> ctx = new () {{"category",  new Array<Variant>()},
																	   {"index",  new Array<Variant>() {GetIndex(true)}},
																	   {"symbol",  new Array<Variant>()},
																	   {"chance",  new Array<Variant>()}};

		// get result
		_slotsCategories.Clear();
		_slotsSymbols.Clear();
		_slotsChances.Clear();
		foreach (Panel i in Slots)
		{
			// A panel that is not a Slot adds null entries and chance 0, so the three lists stay
			// aligned by slot.
			var item = (i as Slot);
			_slotsCategories.Add(item?.SelectedCategory);
			_slotsSymbols.Add(item?.SelectedSymbol);
			_slotsChances.Add(item?.SelectedChance ?? 0);
		}

		foreach (var item in _slotsCategories)
		{
			ctx["category"].Add(item);
		}
		foreach (var item in _slotsSymbols)
		{
			ctx["symbol"].Add(item);
		}
		foreach (var item in _slotsChances)
		{
			ctx["chance"].Add(item);
		}

		EmitSignal(SignalName.SpinWasted, (Variant)ctx);
	}

	// Setters
	public void SetSpinning(bool value)
	{
		isSpinning = value;
	}

	// spin with specific result
	public void SpinGarant(string key, int patternId)
	{
		_patternRowIndexes = new() {0, 0, 0, 0, 0};
		_pattern.Clear();
		_key = key;
		_pattern = PatternMatch.TransposePattern(patternId);
		isSpinning = true;
		_shouldSpinGarant = true;
	}

	public void SpinOnce()
	{
		shouldSpinOnce = true;
	}

	public void SetScrollsLock(Array<int> locks)
	{
		if (locks.Count != _lockedScrolls.Count)
		{
			GD.PrintErr($"setScrollsLock: wrong array size: {locks.Count}, must be: {_lockedScrolls.Count}");
			return;
		}
		// The caller's array is stored by reference, so later changes to it change the locks.
		_lockedScrolls = locks;
	}

	public Array<int> GetScrollLock()
	{
		return _lockedScrolls;
	}
}
