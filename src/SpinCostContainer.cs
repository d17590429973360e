/*
 * Shows the spinner's current spin cost in a label and, when the cost differs from the last value
 * seen, spawns a coloured label showing the change that rises and fades over two seconds.
 * _previosStat holds that last value and moves forward after each popup.
 */
using Godot;

public partial class SpinCostContainer : MarginContainer
{
    [Export] Label label;
    [Export] PackedScene _moneyFluctuationPrefab;
    int _previosStat;

    public override void _Ready()
    {
        // Seeding the previous value first makes the update below see a difference of zero, so no
        // popup appears at start.
        _previosStat = DataManager.Instance.SpinnerDataInstance.SpinCost;
        _updateStats();
    }

    void _updateStats() 
    {
        label.Text = DataManager.Instance.SpinnerDataInstance.SpinCost.ToString("0");
        SpawnFluctuationText(DataManager.Instance.SpinnerDataInstance.SpinCost - _previosStat);
    }

    void SpawnFluctuationText(float fluctuation)
    {
        if (_previosStat == DataManager.Instance.SpinnerDataInstance.SpinCost)
            return;

        Label textInstance = _moneyFluctuationPrefab.Instantiate<Label>();
        AddChild(textInstance);

        // Negative changes are red and already carry their minus sign from ToString, so only
        // positive ones get a "+" prefix.
        textInstance.Modulate = fluctuation > 0 ? Colors.Green : Colors.Red;
        textInstance.Text = (fluctuation > 0 ? "+" : "") + fluctuation.ToString();

        Vector2 startPos = new Vector2(200, 20);

        Tween tween = CreateTween();
        tween.SetParallel();
        tween.SetEase(Tween.EaseType.In);
        tween.SetTrans(Tween.TransitionType.Quad);

        tween.TweenProperty(textInstance, "position", new Vector2(200, -200), 2.0f).From(startPos);
        tween.TweenProperty(textInstance, "modulate", new Color(1, 1, 1, 0), 2.0f);

        // Both tracks run in parallel for two seconds, so the popup is freed once they finish.
        tween.Connect("finished", Callable.From(textInstance.QueueFree));

        _previosStat = DataManager.Instance.SpinnerDataInstance.SpinCost;
    }
}
