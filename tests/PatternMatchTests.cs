/*
 * Tests the static pattern matcher on 3×5 grids built from the patterns themselves, checking
 * patterns found, cells summed and matched symbol. It also pins how consistency treats zero cells
 * and sizes, and how a pattern is turned.
 */
using System.Linq;
using Godot.Collections;
using Xunit;

public class PatternMatchTests
{
    // A 3x5 grid of symbols, "x" everywhere the pattern has a 1 and a distinct symbol elsewhere.
    static Array<Array> Grid(int patternIndex, string symbol = "pear")
    {
        // The turned pattern is indexed column first, and 2 - row reads each column from its last
        // cell, so grid row 0 takes cell 2.
        var pattern = PatternMatch.TransposePattern(patternIndex);
        var grid = new Array<Array>();
        for (int row = 0; row < 3; row++)
        {
            var cells = new Array();
            for (int col = 0; col < 5; col++)
                cells.Add((int)pattern[col][2 - row] == 1 ? symbol : $"other{row}{col}");
            grid.Add(cells);
        }
        return grid;
    }

    [Fact]
    public void EachPatternIsFoundWithItsSymbolAndCells()
    {
        // The two V shapes hold a full row, so the row's pattern is found too.
        (int Total, int Cells)[] expected = { (0, 0), (1, 9), (1, 8), (2, 13), (2, 13), (1, 5), (1, 5), (1, 5) };
        for (int i = 1; i < expected.Length; i++)
        {
            var (total, symbolsSum, symbol) = PatternMatch.MatchesPattern(Grid(i), "category");
            Assert.Equal(expected[i], (total, symbolsSum));
            Assert.Equal("pear", symbol);
        }
    }

    [Fact]
    public void AFullGridMatchesEveryPattern()
    {
        var (total, symbolsSum, symbol) = PatternMatch.MatchesPattern(Grid(0, "mare"), "category");
        Assert.Equal(new PatternMatch()._getPatternsCount(), total);
        // 63 cells: the 15 of the full grid, one pattern of 9, three of 8 and three rows of 5.
        Assert.Equal(15 + 9 + 8 * 3 + 5 * 3, symbolsSum);
        Assert.Equal("mare", symbol);
    }

    [Fact]
    public void ABrokenPatternIsNotFound()
    {
        var grid = Grid(6);
        // One cell of pattern 6 changed is enough to lose the only match.
        grid[1][2] = "rock";
        var (total, symbolsSum, symbol) = PatternMatch.MatchesPattern(grid, "category");
        Assert.Equal(0, total);
        Assert.Equal(0, symbolsSum);
        Assert.Null(symbol);
    }

    [Fact]
    public void ConsistencyIgnoresZeroCellsAndNeedsTheSameSize()
    {
        // Pattern cells are longs, as Godot integers are, and the 0 cell is not compared.
        var pattern = new Array { 1L, 0L, 1L };
        Assert.True(PatternMatch.CheckConsistency(pattern, new Array { "a", "b", "a" }, out var symbol));
        Assert.Equal("a", symbol);
        Assert.False(PatternMatch.CheckConsistency(pattern, new Array { "a", "a", "b" }, out _));
        // A pattern and a line of different lengths never match.
        Assert.False(PatternMatch.CheckConsistency(pattern, new Array { "a", "b" }, out _));
    }

    [Fact]
    public void TransposeTurnsAPatternAQuarterClockwise()
    {
        var turned = PatternMatch.TransposePattern(3);
        Assert.Equal(5, turned.Count);
        Assert.Equal(new[] { 0, 0, 1 }, turned[0].Select(cell => (int)cell));
        Assert.Equal(new[] { 0, 1, 1 }, turned[1].Select(cell => (int)cell));
        Assert.Equal(new[] { 1, 0, 1 }, turned[2].Select(cell => (int)cell));
        // An index with no pattern gives an empty array.
        Assert.Empty(PatternMatch.TransposePattern(99));
    }
}
