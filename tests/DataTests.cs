/*
 * Checks that starting a game loads the symbol table, spinner and bit data and shows it in labels,
 * music and reels, and that a changed symbol chance is saved and loaded again. Each test reruns
 * itself in a fresh load context and starts with an empty user folder.
 */
using System.Linq;
using Quavelia.Gambling.Powerups;
using Xunit;

public class DataTests
{
    [Fact]
    public void StartLoadsTheDataAndShowsIt()
    {
        // In the outer run, Isolate returns true only after the body has already run in a fresh
        // context, so the outer call stops here.
        if (Game.Isolate(this)) return;
        Game.Start();
        var data = DataManager.Instance;
        // The keys are compared as an array, so the symbol order is pinned as well as the set.
        Assert.Equal(new[] { "rock", "apple", "pear", "crystal", "bit", "mango", "mare" }, data.GetSymbolsAndValues().Keys.ToArray());
        Assert.Equal(20f, data.GetValueBySymbol("mare"));
        Assert.Equal(10, data.SpinnerDataInstance.SpinCost);
        Assert.Equal(100, data.BitContainerInstance.CurrentBits);
        // The labels are read only after 1.5 seconds of frames have run.
        Game.Do("wait 1.5");
        Assert.Equal("100", Game.Text("Bits/BitsLabel"));
        Assert.Equal("10", Game.Text("SpinCost/SpinCostLabel"));
        Assert.Equal("20.0", Game.Text("QuickStats/mare"));
        Assert.True(Game.Node<Godot.AudioStreamPlayer2D>("MusicManager/MusicPlayer").Playing);
        // No slot on any reel may be left with an empty symbol at start.
        Assert.All(Game.Tree.Root.GetNode("Main/SlotMachine/Scrolls").GetChildren().SelectMany(scroll => ((SlotMachineScroll)scroll).Slots),
            slot => Assert.NotEqual("", ((Slot)slot).SelectedSymbol));
    }

    [Fact]
    public void AChangedChanceIsSavedAndLoadedAgain()
    {
        if (Game.Isolate(this)) return;
        Game.Start();
        var data = DataManager.Instance;
        data.SetChanceBySymbol("mango", 42);
        Assert.True(Godot.FileAccess.FileExists("user://slot_data.tres"));
        float Chance(string symbol) => (float)data.GetSlotItems().Values.First(item => (string)item["symbol"] == symbol)["chance"];
        // mare is the most valuable symbol (20 above), so its chance goes from the default 1
        // checked after the reset to 3.
        data.BoostMostValuableSlotChance(2);
        Assert.Equal(3f, Chance("mare"));
        data.ResetSlotItems();
        Assert.Equal((4f, 1f), (Chance("mango"), Chance("mare")));
        // An unknown symbol gives the value 0.
        Assert.Equal(0f, data.GetValueBySymbol("unicorn"));
        // Reloading brings back the 42 saved before the boost and the reset.
        data.InitGameData();
        Assert.Equal(42f, Chance("mango"));
    }
}
