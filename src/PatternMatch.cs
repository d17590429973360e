/*
 * Scores a slot grid against a fixed list of 3x5 masks. MatchesPattern flattens each mask and the
 * grid, then asks CheckConsistency whether every cell under a 1 holds the same symbol text. Each
 * hit adds one match plus that mask's count of 1s, and is logged by PrintPatternMatch.
 * TransposePattern returns a rotated copy of a stored mask, and _patterns is static state shared
 * by all of them.
 */
using Godot;
using Godot.Collections;

public partial class PatternMatch : Node
{
    /// <summary>
    /// Masks are tried independently, so one grid can score several of them. A grid of a single
    /// symbol hits all eight, giving total 8 and symbolsSum 15+9+8+8+8+5+5+5 = 63. patternSymbol
    /// comes from the last mask that matched, or is null if none did.
    /// </summary>
    public static(int total, int symbolsSum, string patternSymbol) MatchesPattern(Array<Array>matrix, string key)
    {
        int totalMatches = 0;
        int totalMatchedSymbols = 0;
        string foundSymbol = null;

        for (int patternIndex = 0; patternIndex < _patterns.Count; patternIndex++)
        {
            Array<Array> pattern = _patterns[patternIndex];

            // Flatten pattern
            var flatPattern = new Array();
            // The grid is flattened again for each mask, and it must flatten to the mask's size
            // (15 here) or CheckConsistency rejects it.
            var flatMatrix = new Array();

            for (int row = 0; row < pattern.Count; row++)
                foreach (var val in pattern[row])
                    flatPattern.Add(val);

            for (int row = 0; row < matrix.Count; row++)
                foreach (var val in matrix[row])
                    flatMatrix.Add(val);

            // Check consistency
            if (CheckConsistency(flatPattern, flatMatrix, out string symbol))
            {
                foundSymbol = symbol;
                totalMatches++;

                // Count matched symbols (1s in pattern)
                int matchedCells = 0;
                // Cells holding 1 are counted, for example 9 for the first zigzag mask (4 + 1 +
                // 4).
                for (int row = 0; row < pattern.Count; row++)
                    foreach (var val in pattern[row])
                        if ((int)val == 1)
                            matchedCells++;
                totalMatchedSymbols += matchedCells;

                
                PrintPatternMatch(pattern, totalMatches, patternIndex);
            }
        }
        GD.Print($"Total {key} matches: {totalMatches}");
        GD.Print($"Total symbols from matched patterns: {totalMatchedSymbols}");
        GD.Print("-------------------------");
        return (totalMatches, totalMatchedSymbols, foundSymbol);
    }

    /// <summary>
    /// Row c of the result is column c of the stored mask read bottom to top, which is a clockwise
    /// rotation: a 3x5 mask becomes 5x3. An out-of-range index yields an empty array.
    /// </summary>
    public static Array<Array> TransposePattern(int patternIndex)
    {
        if (patternIndex < 0 || patternIndex >= _patterns.Count)
        {
            GD.PrintErr($"TransposeAndInvertPattern: invalid pattern index {patternIndex}");
            return new Array<Array>();
        }
        Array<Array> matrix = _patterns[patternIndex];
        int rows = matrix.Count;
        int cols = matrix[0].Count;
        Array<Array> result = new Array<Array>();


        for (int col = 0; col < cols; col++)
        {
            Array newRow = new Array();
            for (int row = rows - 1; row >= 0; row--)
            {
                newRow.Add(matrix[row][col]);
            }
            result.Add(newRow);
        }

        return result;
    }

    /// <summary>
    /// Zeros in the mask are ignored. The first 1 fixes the expected symbol from the grid's text
    /// form, and any later 1 over different text fails. A size mismatch fails and leaves
    /// patternSymbol null.
    /// </summary>
    public static bool CheckConsistency(Array pattern, Array matrix, out string patternSymbol)
    {
        patternSymbol = null;

        // Ensure same size
        if (pattern.Count != matrix.Count)
            return false;

        string expectedSymbol = null;

        // Compare elementwise
        for (int i = 0; i < pattern.Count; i++)
        {
            // Mask entries are integer Variants, so they are read as long before narrowing to int.
            int patternValue = (int)(long)pattern[i];
            string matrixValue = matrix[i].ToString(); // handles enums, strings, numbers

            if (patternValue == 1)
            {
                if (expectedSymbol == null)
                {
                    expectedSymbol = matrixValue; // set expected symbol
                }
                else if (expectedSymbol != matrixValue)
                {
                    return false; // mismatch
                }
            }
        }
        patternSymbol = expectedSymbol;
        return true; // pattern matches matrix
    }

    private static void PrintPatternMatch(Array<Array> pattern, int matchNumber, int patternIndex)
    {
        GD.Print($"Pattern match №{matchNumber} at index {patternIndex}");
        for (int row = 0; row < pattern.Count; row++)
        {
            GD.Print(pattern[row]);
        }
        GD.Print("-------------------------");
    }

    public int _getPatternsCount()
    {
        return _patterns.Count;
    }

    /// <summary>
    /// 1 marks a cell that must share the symbol: full grid, two zigzags, a V and its inverse, then
    /// the top, middle and bottom rows.
    /// </summary>
    private static Array<Array<Array>> _patterns = new Array<Array<Array>>
    {
new() {
    new() { 1, 1, 1, 1, 1 },
    new() { 1, 1, 1, 1, 1 },
    new() { 1, 1, 1, 1, 1 }
},

// --- Zigzag patterns ---
new() {
    new() { 1, 1, 0, 1, 1 },
    new() { 0, 0, 1, 0, 0 },
    new() { 1, 1, 0, 1, 1 }
},
new() {
    new() { 1, 0, 1, 0, 1 },
    new() { 0, 1, 0, 1, 0 },
    new() { 1, 0, 1, 0, 1 }
},

new() {
    new() { 1, 1, 1, 1, 1 },
    new() { 0, 1, 0, 1, 0 },
    new() { 0, 0, 1, 0, 0 }
},
new() {
    new() { 0, 0, 1, 0, 0 },
    new() { 0, 1, 0, 1, 0 },
    new() { 1, 1, 1, 1, 1 }
},

new() {
    new() { 1, 1, 1, 1, 1 },
    new() { 0, 0, 0, 0, 0 },
    new() { 0, 0, 0, 0, 0 }
},
new() {
    new() { 0, 0, 0, 0, 0 },
    new() { 1, 1, 1, 1, 1 },
    new() { 0, 0, 0, 0, 0 }
},
new() {
    new() { 0, 0, 0, 0, 0 },
    new() { 0, 0, 0, 0, 0 },
    new() { 1, 1, 1, 1, 1 }
}
    };
}
