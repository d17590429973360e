/*
 * Displays the player's bit balance and animates it on every bit exchange: the label counts to the
 * new value over one second, and a coloured, floating change label appears. _current holds the
 * last value shown, so an interrupted count hands on the value it reached.
 */
using Godot;

namespace Quavelia.Gambling.Shop
{
    public partial class ShopBitUI : Control
    {
        [Export] private PackedScene _moneyFluctuationPrefab;
        [Export] private Label _moneyDisplay;

        private int _current = 0;
        private Tween _moneyTween;

        public override void _Ready()
        {
            DataManager.Instance.BitContainerInstance.BitExchangeEvent += BitContainerInstance_BitExchangeEvent;
            // Treating the current balance as a change from zero makes the label count up from 0
            // at startup and shows a "+balance" popup. A zero balance shows nothing.
            BitContainerInstance_BitExchangeEvent(0, DataManager.Instance.BitContainerInstance.CurrentBits);
        }

        private void BitContainerInstance_BitExchangeEvent(int old, int @new)
        {
            int fluctuation = @new - old;
            if (fluctuation == 0) return;

            SpawnFluctuationText(fluctuation);

            // Killing the running tween stops two tweens from writing the label at once. For
            // example, at 40 while counting from 0 to 100, a new balance of 150 counts from 40 to
            // 150.
            if (_moneyTween != null)
                _moneyTween.Kill();
            _moneyTween = CreateTween();
            _moneyTween.TweenMethod(Callable.From<int>(UpdateText), _current, @new, 1f);
        }

        private void UpdateText(int value)
        {
            _current = value;
            _moneyDisplay.Text = _current + "";
        }

        private void SpawnFluctuationText(float fluctuation)
        {
            Label text = _moneyFluctuationPrefab.Instantiate<Label>();
            AddChild(text);
            text.Modulate = fluctuation > 0 ? Colors.Green : Colors.Red;
            text.Text = (fluctuation > 0 ? "+" : "") + fluctuation;
            Vector2 startPosition = new Vector2(200f, 20f);

            // In parallel mode the rise and the fade run together, so over two seconds the label
            // moves from (200, 20) to (200, -200) while turning transparent, then frees itself.
            Tween textTween = CreateTween().SetParallel().SetEase(Tween.EaseType.In).SetTrans(Tween.TransitionType.Quad);
            textTween.TweenProperty(text, "position", new Vector2(200f, -200f), 2.0f)
                .From(startPosition);
            textTween.TweenProperty(text, "modulate", new Color(1, 1, 1, 0), 2.0f);
            textTween.Connect("finished", Callable.From(text.QueueFree));
        }
    }
}
