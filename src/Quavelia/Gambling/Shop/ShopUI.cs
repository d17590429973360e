/*
 * Runs the powerup shop overlay's open and close animations. Opening spins and fades in the chaos
 * elements and fades in the background, then drops each pony card from 300 px above its StartPos
 * in staggered tweens; closing reverses this and then hides the control. _doneAnimating gates
 * focus: until the last card lands, SetCardActive only records the index, and the final callback
 * focuses it. RefreshShop pairs each card with the powerup at the same index in _shop.Powerups and
 * cycles through _poniesImgs.
 */
using Godot;
using System;

namespace Quavelia.Gambling.Shop;

public partial class ShopUI : Control
{
    [Export]
    PowerupShop _shop;
    [Export]
    Control _background;
    [Export]
    Godot.Collections.Array<PowerupCardUI> _ponies;
    [Export]
    Godot.Collections.Array<Texture2D> _poniesImgs;
    [Export]
    Control _normalShopElements;
    [Export]
    Control _chaosShopElements;


    int _curPonyImgIndex;
    int _selectedIndex;
    bool _doneAnimating;


    public override void _Ready()
    {
        // Plays the close animation at startup, and its final callback also sets Visible to false.
        HideUI();
        Visible = false;
    }

    void ShowUI()
    {
        Visible = true;
        AnimateShopOpen();
    }

    void HideUI()
    {
        AnimateShopClose();
    }

    void SetCardActive(int index)
    {
        // While the cards are still moving, only the index is stored; the end of ShowPoniesAnim
        // focuses it.
        if(!_doneAnimating)
        {
            _selectedIndex = index;
        }
        else
        {
            _ponies[_selectedIndex].Unfocus();
            _selectedIndex = index;
            _ponies[_selectedIndex].Focus();
        }
    }

    void RefreshShop(bool chaos)
    {
        _chaosShopElements.Visible = chaos;
        _normalShopElements.Visible = !chaos;

        for(int i = 0; i < _ponies.Count; i++)
        {
            // Indexes _shop.Powerups by card position, so it needs at least as many entries as
            // _ponies.
            _ponies[i].DisplayPowerup(_shop.Powerups[i], chaos);
            _ponies[i].SetPony(_poniesImgs[_curPonyImgIndex]);
            // Wraps around: with 3 images the index runs 0, 1, 2, 0. It is kept between refreshes,
            // so each refresh continues where the last one stopped.
            _curPonyImgIndex = ++_curPonyImgIndex % _poniesImgs.Count;
        }
    }

    void AnimateShopOpen()
    {
        _doneAnimating = false;

        _chaosShopElements.Scale = new Vector2(2, 2);
        _chaosShopElements.Rotation = 0;
        _chaosShopElements.Modulate = new Color(0);
        // Parallel tween: rotation, scale and modulate all animate at the same time.
        var chaosShopTween = CreateTween()
                                .SetParallel(true);

        chaosShopTween
                .TweenProperty(_chaosShopElements, "rotation", Mathf.DegToRad(360f), 1);

        chaosShopTween
                .TweenProperty(_chaosShopElements, "scale", new Vector2(1, 1), 1);

        chaosShopTween
            .TweenProperty(_chaosShopElements, "modulate", new Color(1, 1, 1, 1), .8f);

        _background.Modulate = new Color(1, 1, 1, 0);
        var bgShopTween = CreateTween()
                            .SetEase(Tween.EaseType.Out)
                            .SetTrans(Tween.TransitionType.Cubic);

        bgShopTween
            .TweenProperty(_background, "modulate", Colors.White, 0.3f);

        // Chain starts the cards only after the 0.3 s fade-in ends; the background then waits 1 s
        // and dims to 0.2 grey.
        bgShopTween
            .Chain().TweenCallback(Callable.From(() =>
            {
                ShowPoniesAnim();
            }));

        bgShopTween.TweenInterval(1);
        bgShopTween
            .TweenProperty(_background, "modulate", new Color(0.2f, 0.2f, 0.2f, 1), 1);
    }

    void ShowPoniesAnim()
    {
        for(int i = 0; i < _ponies.Count; i++)
        {
            //Set initial values
            _ponies[i].Modulate = new Color(0, 0, 1, 0);
            // Cards start 300 px above StartPos; the tween then returns them to it.
            _ponies[i].Position = _ponies[i].StartPos - new Vector2(0, 300);

            var tween = CreateTween().SetParallel(true);

            // Staggers the cards: card i waits 0.5·i s, so with 3 cards the last one starts at 1.0
            // s.
            tween.TweenInterval(0.5f * i);

            tween
                .Chain().TweenProperty(_ponies[i], "modulate", Colors.White, 0.5f);

            tween
                .TweenProperty(_ponies[i], "position", _ponies[i].StartPos, 0.5f);

            // Only the last card's tween ends the animation, because it starts latest.
            if(i == _ponies.Count - 1)
            {
                tween.Chain().TweenInterval(0.5f);
                tween.Chain().TweenCallback(Callable.From(() =>
                {
                    _doneAnimating = true;
                    SetCardActive(_selectedIndex);
                }));
            }
        }
    }

    void AnimateShopClose()
    {
        _doneAnimating = false;
        // Uses the stored index, which must be valid for _ponies.
        _ponies[_selectedIndex].Unfocus();
        var chaosShopTween = CreateTween()
            .SetParallel(true);

        chaosShopTween
            .TweenProperty(_chaosShopElements, "rotation", Mathf.DegToRad(0), 1);

        chaosShopTween
                .TweenProperty(_chaosShopElements, "scale", new Vector2(2, 2), 1);

        chaosShopTween
            .TweenProperty(_chaosShopElements, "modulate", new Color(0), .25f);

        var bgShopTween = CreateTween()
            .SetEase(Tween.EaseType.Out)
            .SetTrans(Tween.TransitionType.Cubic);

        bgShopTween
            .TweenProperty(_background, "modulate", new Color(0), 0.3f);

        for (int i = 0; i < _ponies.Count; i++)
        {
            //Set initial values
            _ponies[i].Modulate = Colors.White;

            var targetPos = _ponies[i].StartPos - new Vector2(0, 300);

            var tween = CreateTween().SetParallel(true);
            // Uses a shorter stagger of 0.1 s per card than the opening does.
            tween.TweenInterval(0.1f * i);

            tween
                .Chain().TweenProperty(_ponies[i], "modulate", new Color(0, 0, 1, 0), 0.3f);

            tween
                .TweenProperty(_ponies[i], "position", targetPos, 0.3f);

            if (i == _ponies.Count - 1)
            {
                // Hides the control only after the last card has finished fading.
                tween.Chain().TweenCallback(Callable.From(() =>
                {
                    Visible = false;
                }));
            }
        }
    }
}
