/*
 * Debug panel that adds one button per powerup effect from PowerupHandler.GetAll, each labelled
 * with the effect's runtime type name. Clicking a button activates a Powerup wrapping that effect,
 * with TimeToLive 0, through the exported handler. Every frame the label is rewritten with the
 * current spinner statistics from DataManager.
 */
using Godot;
using System.Collections.Generic;
using Quavelia.Gambling.Powerups;

public partial class powerupprinter : Control
{
    [Export]
    private PowerupHandler thingie;
    [Export]
    private Label text;
    [Export]
    private PackedScene butPrefab;

    public override void _Ready(){
        List<PowerupEffect> effect = PowerupHandler.GetAll();
        for(int i = 0; i < effect.Count; i++){
            Button myButton = (Button)butPrefab.Instantiate();
            AddChild(myButton);
            myButton.Text = effect[i].GetType().Name;

            // The for variable is shared across iterations, so each lambda captures its own copy.
            // Capturing i directly would make every button read effect[effect.Count].
            int index = i;
            myButton.ButtonUp += () => {
                thingie.ActivatePowerup(new Powerup(){ TimeToLive = 0, Buff = effect[index] });
            };
        }
        
    }

    public override void _Process(double delta)
    {
        SpinnerData d = DataManager.Instance.SpinnerDataInstance;
        text.Text = 
            $"RollerBlockChance: {d.RollerBlockChance}\n " +
            $"PatternChance: {d.PatternChance}\n " +
            $"PatternWeight: {d.PatternWeight}\n " +
            $"PatternMultiplier: {d.PatternMultiplier}\n " +
            $"RollerBlockChance: {d.RollerBlockChance}\n " +
            $"SymbolWeight: {d.SymbolWeight}\n " +
            $"ValueBoost: {d.ValueBoost}\n " +
            $"SpinCost: {d.SpinCost}\n " +
            $"FreeSpinChance: {d.FreeSpinChance}\n " +
            $"TotalSpins: {d.TotalSpins}\n " +
            $"TotalSmacks: {d.TotalSmacks}\n " +
            $"SpinsFree: {d.SpinsFree}\n " +
            $"SpinsGiveMoney: {d.SpinsGiveMoney}\n " +
            $"NoSmacking: {d.NoSmacking}\n ";
    }
}
