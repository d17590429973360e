/*
 * Shows an animated win or lose screen at the end of a run, freezes gameplay and offers retry,
 * quit and cancel choices. ShowWinUI and ShowLoseUI each call EnableEndGameMenu, which mutes
 * music, sets Engine.TimeScale to 0 and registers three input entries. Each then plays a tween on
 * its own layer. ReloadScene undoes that shared state before it loads the main world scene.
 */
using Quavelia.Gambling.Shop;
using Quavelia.Gambling;
using Godot;
using Quavelia.Gambling.Input;

namespace Quavelia.Gambling;

public partial class GameEndMenu : Control
{
    [Export] MusicManager _musicManager;
    [Export(PropertyHint.File)] private string _mainWorldScene;
    [Export] private AudioStreamPlayer2D _stampAudio;

    // Lose
    [Export] private CanvasLayer _loseLayer;
    [Export] private Control _loserPanel;
    [Export] private Control _loserBat;
    [Export] private Control _loserStamp;
    [Export] private AudioStreamPlayer2D _loseAudio;

    // Win
    [Export] private CanvasLayer _winLayer;
    [Export] private Control _winnerPanel;
    [Export] private Control _winnerBat;
    [Export] private Control _winnerStamp;
    [Export] private AudioStreamPlayer2D _winAudio;

    /// <summary>
    /// These keys go to SubscribeInput and again to UnsubscribeInput in ReloadScene, so each pair
    /// must use the same constant.
    /// </summary>
    const float RETRY_TIME = 2f;
    const float QUIT_TIME = 3f;
    const float CANCEL_CLICK_TIME = 4f;

    public override void _Ready()
    {
        _winLayer.Visible = false;
        _loseLayer.Visible = false;
    }

    public void ShowWinUI()
    {
        EnableEndGameMenu();
        _winLayer.Visible = true;
        //Panel
        _winnerPanel.Modulate = new Color(1f, 1f, 1f, 0f);
        // Stamp and bat start transparent and at double size, so the tween shrinks them to 1 while
        // they fade in.
        _winnerStamp.Modulate = new Color(1f, 1f, 1f, 0f);
        _winnerStamp.Scale = Vector2.One * 2f;
        _winnerBat.Modulate = new Color(1f, 1f, 1f, 0f);
        _winnerBat.Scale = Vector2.One * 2f;

        // The tween ignores time scale because TimeScale is now 0. Each Chain waits for the
        // previous step: the panel fades from 0 to 1 s, then a pause runs to 2 s. The bat fades
        // and shrinks from 2 to 3 s, with its sound at 2 s. A pause runs to 5 s, then the stamp
        // lands from 5 to 5.2 s with its sound at 5 s.
        var tween = CreateTween().SetIgnoreTimeScale(true).SetParallel();
        tween.TweenProperty(_winnerPanel, "modulate", Colors.White, 1);
        tween.Chain().TweenInterval(1);

        tween.Chain().TweenProperty(_winnerBat, "modulate", Colors.White, 1);
        tween.TweenProperty(_winnerBat, "scale", Vector2.One, 1);
        tween.TweenCallback(Callable.From(() =>
        {
            _winAudio.Play();
        }));

        tween.Chain().TweenInterval(2);

        tween.Chain().TweenProperty(_winnerStamp, "modulate", Colors.White, 0.2f);
        tween.TweenProperty(_winnerStamp, "scale", Vector2.One, 0.2f);
        tween.TweenCallback(Callable.From(() =>
        {
            _stampAudio.Play();
        }));
    }

    public void ShowLoseUI()
    {
        // This runs the same sequence as ShowWinUI with the lose layer, nodes and sound.
        EnableEndGameMenu();
        _loseLayer.Visible = true;
        //Panel
        _loserPanel.Modulate = new Color(1f, 1f, 1f, 0f);
        _loserStamp.Modulate = new Color(1f, 1f, 1f, 0f);
        _loserStamp.Scale = Vector2.One * 2f;
        _loserBat.Modulate = new Color(1f, 1f, 1f, 0f);
        _loserBat.Scale = Vector2.One * 2f;

        var tween = CreateTween().SetIgnoreTimeScale(true).SetParallel();
        tween.TweenProperty(_loserPanel, "modulate", Colors.White, 1);
        tween.Chain().TweenInterval(1);

        tween.Chain().TweenProperty(_loserBat, "modulate", Colors.White, 1);
        tween.TweenProperty(_loserBat, "scale", Vector2.One, 1);
        tween.TweenCallback(Callable.From(() =>
        {
            _loseAudio.Play();
        }));

        tween.Chain().TweenInterval(2);

        tween.Chain().TweenProperty(_loserStamp, "modulate", Colors.White, 0.2f);
        tween.TweenProperty(_loserStamp, "scale", Vector2.One, 0.2f);
        tween.TweenCallback(Callable.From(() =>
        {
            _stampAudio.Play();
        }));
    }

    private void EnableEndGameMenu()
    {
        _musicManager.MuteAudio(true);
        Engine.TimeScale = 0;
        InputHandler.SubscribeInput(RETRY_TIME, "Retry", ReloadScene);
        InputHandler.SubscribeInput(QUIT_TIME, "QUIT", Quit);
        // Cancel has an empty callback, so it triggers nothing here.
        InputHandler.SubscribeInput(CANCEL_CLICK_TIME, "Cancel", () => { });
    }

    public void ReloadScene()
    {
        DataManager.Instance.InitGameData();
        _musicManager.MuteAudio(false);
        // TimeScale is global and outlives the scene change, so without this the reloaded world
        // would stay frozen.
        Engine.TimeScale = 1;
        InputHandler.UnsubscribeInput(RETRY_TIME);
        InputHandler.UnsubscribeInput(QUIT_TIME);
        InputHandler.UnsubscribeInput(CANCEL_CLICK_TIME);
        GetTree().ChangeSceneToFile(_mainWorldScene);
    }

    private void Quit()
    {
        GetTree().Quit();
    }
}
