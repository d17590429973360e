/*
 * Runs a row of reel scrolls taken from a container: it starts spins, stores each scroll's result
 * when that scroll stops, and pays out once no scroll is still spinning. Each scroll's SpinWasted
 * event carries its index plus category, symbol and chance columns. OnSpinWasted trims each column
 * and stores it in arrays sized in _Ready. Then _earn reads the stored symbols as rows through
 * _To2D, scores them with PatternMatch and deposits bits. A smack during a running animation
 * releases locked scrolls, plays the smack animation, then returns to the interrupted one.
 */
using Godot;
using System.Linq;
using Godot.Collections;

public partial class SlotMachine : Control
{
    [Export]
    private HBoxContainer _scrollsContainer;
    [Export] private AnimationPlayer _animate;
    [Export] private Quavelia.Gambling.Machine.SlotMachineAudio _machineAudio;

    private Array _scrolls = new();
    [Signal] public delegate void SmackedEventHandler();
    [Signal] public delegate void SpinEventHandler();
    [Signal] public delegate void WinEventHandler();

    /// <summary>
    /// Seconds; TrySmack converts it to milliseconds.
    /// </summary>
    private float _smackCooldown = 0.75f; // 0.75s
    /// <summary>
    /// True when no collected scroll is spinning, which also holds when there are no scrolls.
    /// </summary>
    public bool ReadyToSpin => _scrolls.All((scroll) => !((SlotMachineScroll)scroll).isSpinning);

    /// <summary>
    /// Indexed by scroll position with one column per scroll; each entry stays null until that
    /// scroll first reports.
    /// </summary>
    private Array[] _matrix, _savedRollCategories, _savedRollSymbols, _savedRollChances;
    

    /// <summary>
    /// While true, TrySpin refuses to start a spin or smack.
    /// </summary>
    private bool _caught;
    /// <summary>
    /// Time in engine milliseconds before which a new smack is ignored; it starts at zero, so the
    /// first smack is allowed.
    /// </summary>
    private float _nextSmackTime;

    public override void _Ready()
    {
        // Only the speed of the last scroll visited reaches ModifyKeys.
        int currentScrollSpeed = 0;
        foreach(SlotMachineScroll scroll in _scrollsContainer.GetChildren())
        {
            _scrolls.Add(scroll);
            scroll.SpinWasted += OnSpinWasted;
            currentScrollSpeed = (int) scroll.ScrollSpeed;
        }
        
        // Runs after the loop because the array length must equal the number of scrolls collected.
        InitArrays(_scrolls.Count);
        (_animate as SlotMachineAnimator).ModifyKeys(currentScrollSpeed);
    }
    private void PrintSlotMachine(Array[] slice) {
        // Prints nothing until every scroll has reported; the row count comes from the first
        // column.
        if (slice.Contains(null)) return;
        int rows = slice[0].Count;
        for(int r = 0; r < rows; r++) {
            string line = "";
            for (int c = 0; c < slice.Length; c++) {
                line += slice[c][r].ToString().PadRight(8);
            }
            GD.Print(line);
        }
        GD.Print("-------------------------");
    }

    private void OnSpinWasted(Dictionary<string, Array<Variant>> ctx) {
        string keyIndex = "index", 
                keyCategory = "category", keySymbol = "symbol", keyChance = "chance";
        int index = (int)ctx[keyIndex].ToArray()[0];
        // Slice(start, length) drops the first and last entries, so a 5-entry column keeps entries
        // 1 to 3. The symbol count sets the length for all four columns.
        _matrix[index] = new Array(ctx[keySymbol].Slice(1, (ctx[keySymbol].Count-2)));
        _savedRollCategories[index] = new Array(ctx[keyCategory].Slice(1, (ctx[keySymbol].Count-2)));
        _savedRollSymbols[index] = new Array(ctx[keySymbol].Slice(1, (ctx[keySymbol].Count-2)));
        _savedRollChances[index] = new Array(ctx[keyChance].Slice(1, (ctx[keySymbol].Count-2)));
        // Only the stop of the last spinning scroll triggers scoring.
        if (ReadyToSpin) {
            PrintSlotMachine(_savedRollSymbols);
            _earn(keyCategory);
        }
        // Runs on every stop so the rolling sound follows the number of scrolls still moving.
        UpdateRollingScrollsAudio();
        _machineAudio.PlayRollerDoneAudio(index);
    }

    /// <summary>
    /// Turns per-scroll columns into rows, so columns [A,B,C] and [D,E,F] give [A,D], [B,E], [C,F].
    /// A missing cell becomes a default Variant.
    /// </summary>
    private Array<Array> _To2D(Array[] source)
    {
        if (source == null || source.Length == 0)
            return new Array<Array>();

        int cols = source.Length;
        int rows = source.FirstOrDefault(column => column != null)?.Count ?? 0;

        Array<Array> result = new Array<Array>();
        for (int r = 0; r < rows; r++)
        {
            Array row = new Array();
            for (int c = 0; c < cols; c++)
            {
                Array colSource = source[c];
                if (colSource == null || r >= colSource.Count)
                {
                    row.Add(default(Variant));
                    continue;
                }

                row.Add(colSource[r]);
            }
            result.Add(row);
        }

        return result;
    }


    public override void _Input(InputEvent @event) {
    }

    public bool TrySpin() {
        if (_caught) return false;

        // Reads the scrolls fresh from the container instead of using _scrolls.
        Array<SlotMachineScroll> scrolls = new ( 
            _scrollsContainer.GetChildren().OfType<SlotMachineScroll>()
        );
        
        bool isValidSpin = scrolls.All((scroll) => !scroll.isSpinning);
        // Pressing spin while any scroll moves becomes a smack attempt.
        if (!isValidSpin) { 
            TrySmack();
            return false;
        }
        
        // Stopping first makes spin_start play from its beginning even when it is already the
        // current animation.
        _animate.Stop();
        Spinner.Instance.Spin(scrolls);
        _animate.Play("spin_start");
        EmitSignal(SignalName.Spin);
        _machineAudio.PlaySpinAudio();
        UpdateRollingScrollsAudio();
        DataManager.Instance.SpinnerDataInstance.TotalSpins += 1;
        return true;
    }

    public async void TrySmack() {
        if (DataManager.Instance.SpinnerDataInstance.NoSmacking) return;
        
        ulong CurrentTime = Time.GetTicksMsec();
        ulong TimeCooldown = (ulong)(_smackCooldown * 1000.0f);

        // For example, a smack accepted at 10000 ms blocks others until 10750 ms; a blocked smack
        // is not counted.
        if (CurrentTime < _nextSmackTime) return;

        // When nothing is playing, or smack is already playing, the code skips this block but
        // still counts the smack below.
        if (_animate.IsPlaying() && !_animate.GetCurrentAnimation().Equals("smack")) {
            // RELEASE LOCKED SCROLLS AND SET THEM TO SPINNING.
            foreach(SlotMachineScroll scroll in _scrollsContainer.GetChildren().OfType<SlotMachineScroll>()) {
                Array<int> scrollLocks = scroll.GetScrollLock();
                int index = scroll.GetIndex();
                // The scroll's own child index picks its flag, and 1 marks it locked.
                if (scrollLocks[index] == 1) { 
                    scrollLocks[index] = 0;
                    scroll.SetScrollsLock(scrollLocks);
                    scroll.SetSpinning(true);
                }
            }
            UpdateRollingScrollsAudio();

            _nextSmackTime = CurrentTime + TimeCooldown;
            // Saved so the interrupted animation can resume afterwards.
            string prevAnim = _animate.GetCurrentAnimation();
            var prevTiming = _animate.GetCurrentAnimationPosition();
            _animate.Play("smack");
            EmitSignal(SignalName.Smacked);

            // Because the method is async void, the caller returns before this wait finishes.
            await ToSignal(
                GetTree().CreateTimer(_animate.GetCurrentAnimationLength()), "timeout"
            );
            _animate.Play(prevAnim);
            _animate.SetSection(prevTiming);
            _machineAudio.PlaySmackAudio();
        }

        DataManager.Instance.SpinnerDataInstance.TotalSmacks += 1;
    }

    public override void _ExitTree() {
        // Unsubscribes each scroll so its event no longer calls this node after it leaves the
        // tree.
        foreach(Node scroll in _scrollsContainer.GetChildren()) {
            ((SlotMachineScroll)scroll).SpinWasted -= OnSpinWasted;
        }
    }

    public Array<Array> GetSavedCategories2D() { return _To2D(_savedRollCategories); }
    public Array<Array> GetSavedSymbols2D() { return _To2D(_savedRollSymbols); }
    public Array<Array> GetSavedChances2D() { return _To2D(_savedRollChances); }

    /// <summary>
    /// Called from _Ready with the scroll count.
    /// </summary>
    private void InitArrays(int size) {
        _matrix = new Array[size];
        _savedRollCategories = new Array[size];
        _savedRollSymbols = new Array[size];
        _savedRollChances = new Array[size];
    }

    public void SetCaught(bool caught) { _caught = caught; }

    private void _earn(string category) {
        (int matches, 
        int matchLength, 
        string symbolName) result = PatternMatch.MatchesPattern(GetSavedSymbols2D(), category);
        // A result with no match or no symbol pays nothing and plays no sound.
        if (result.matches == 0 || string.IsNullOrEmpty(result.symbolName)) return;
        // Uses integer division, so 9 matches give 2 and 3 matches give 1 through Max.
        int patternsMatched = Mathf.Max(1, result.matches / 4);
        int matchLength = result.matchLength;
        float baseValue = DataManager.Instance.GetValueBySymbol(result.symbolName);
        float valueBoost = DataManager.Instance.SpinnerDataInstance.ValueBoost;
        float patternMultiplier = DataManager.Instance.SpinnerDataInstance.PatternMultiplier;
        
        float symbolValue = baseValue * valueBoost;
        float bits = symbolValue * matchLength;
        float totalMultiplier = patternMultiplier * patternsMatched;
        // For example, base 10, boost 1.5, length 3 and multiplier 2 with 2 patterns give 15 × 3 ×
        // 4 = 180.
        int earned = Mathf.RoundToInt(bits * totalMultiplier);

        DataManager.Instance.BitContainerInstance.Deposit(earned);

        if (result.matches != 0) {
            // There was a match.
            _machineAudio.PlayWinAudio();
        }

        // A jackpot means every known pattern matched.
        if (result.matches == new PatternMatch()._getPatternsCount()) {
            // This was a JACKPOT!
            _machineAudio.PlayJackpotAudio();
            EmitSignalWin();
        }

        GD.Print($"Earned: {earned}, TotalMultiplier: {totalMultiplier}, " +
        $"Bits: {bits}, Matches: {patternsMatched}, SymbolValue: {symbolValue}, " +
        $"ValueBoost: {valueBoost}, BaseValue: {baseValue}, Symbol: {result.symbolName}");
    }

    private void UpdateRollingScrollsAudio() {
        int rollingRollers = _scrolls.Count((scroll) => ((SlotMachineScroll)scroll).isSpinning);
        _machineAudio.RollingRollerSound(rollingRollers);
    }

}
