/*
 * Shows one powerup offer on a shop card: its name, buff text, an optional debuff, and a cost
 * tinted by whether the bit balance covers it. Selection lives only in the offer panel's
 * visibility: DisplayPowerup hides it, Focus shows it with an animation, and Unfocus hides it
 * again.
 */
using Quavelia.Gambling.Powerups;
using Godot;

namespace Quavelia.Gambling.Shop;

public partial class PowerupCardUI : Control
{
    private const string BIT_STR_CONST = " Bits";
    private const string BUFF_STR_CONST = "+ ";
    private const string DEBUFF_STR_CONST = "- ";

    [Export] private TextureRect _pony;
    [Export] private TextureRect _icon;
    [Export] private Control _offerPanel;
    [Export] private Label _name;
    [Export] private Label _cost;
    [Export] private Label _buff;
    [Export] private Label _debuff;

    /// <summary>
    /// Read straight from the offer panel's visibility, so Focus and Unfocus are what change it.
    /// </summary>
    public bool Selected => _offerPanel.Visible;
    public Vector2 StartPos { get; set; }

    public override void _EnterTree()
    {
        StartPos = Position;
    }

    public void DisplayPowerup(Powerup powerup, bool chaos)
    {
        _name.Text = powerup.Name;
        _buff.Text = BUFF_STR_CONST + powerup.Buff.Description;
        bool containsDebuff = powerup.Debuff != null;
        if (containsDebuff)
        {
            _debuff.Text = DEBUFF_STR_CONST + powerup.Debuff.Description;
        }

        // A card shows either the debuff line or the cost line, never both.
        _debuff.Visible = containsDebuff;
        _cost.Visible = !containsDebuff;
        _cost.Text = powerup.Cost + BIT_STR_CONST;
        bool hasEnoughBits = DataManager.Instance.BitContainerInstance.CanWithdraw(powerup.Cost);
        _cost.Modulate = hasEnoughBits ? Colors.Green : Colors.Red;
        _offerPanel.Visible = false;
        // In chaos mode the pony picture is hidden.
        _pony.Visible = !chaos;
    }

    public void SetPony(Texture2D tex)
    {
        _pony.Texture = tex;
    }

    public void Focus()
    {
        _offerPanel.Visible = true;
        FocusAnim();
    }

    public void Unfocus()
    {
        _offerPanel.Visible = false;
    }

    private void FocusAnim()
    {
        // Resetting to transparent and zero scale first makes every Focus replay the animation
        // from nothing.
        _offerPanel.Modulate = new Color(1, 1, 1, 0);
        _offerPanel.Scale = Vector2.Zero;

        Tween tween = CreateTween().SetEase(Tween.EaseType.Out).SetTrans(Tween.TransitionType.Cubic);
        // Both steps go on one tween, so they run in sequence: a 0.1 s fade-in, then a 0.1 s
        // growth to full size.
        tween.TweenProperty(_offerPanel, "modulate", Colors.White, 0.1f);
        tween.TweenProperty(_offerPanel, "scale", Vector2.One, 0.1f);
    }
}
