/*
 * Pulses its own scale on entering the tree: a sequential sine tween, set to loop with SetLoops,
 * shrinks it to _scaleStrength over 0.5 s and then restores it to 1.
 */
using Godot;

namespace Quavelia.Gambling.Shop;

public partial class TradeOfferAnim : Control
{
    [Export]
    public float _scaleStrength = 0.4f;
    public override void _EnterTree()
    {
        var tween = CreateTween()
            .SetLoops(-1)
            .SetEase(Tween.EaseType.InOut)
            .SetTrans(Tween.TransitionType.Sine);

        tween
            .TweenProperty(this, "scale", new Vector2(_scaleStrength, _scaleStrength), 0.5f);

        tween
            .TweenProperty(this, "scale", new Vector2(1,1), 0.50f);
    }
}
