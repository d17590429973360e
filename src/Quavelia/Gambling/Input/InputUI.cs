/*
 * Shows a hold-to-select overlay driven by InputHandler's static press events. A press start sets
 * _hodl and schedules the progress panel to fade in. While _hodl is set, each frame reads the
 * selected and next actions and the time held, then updates the labels and a progress bar between
 * the two actions' hold times. A press end clears _hodl, plays a select sound and pop animation if
 * the hold was long enough, and hides the panel.
 */
using Godot;

namespace Quavelia.Gambling.Input;

public partial class InputUI : Control
{
    [Export] private AudioStreamPlayer2D _audioStream;
    [Export] private AudioStream _clickSound;
    [Export] private AudioStream _selectSound;
    [Export] private Control _progressPanel;
    
    [Export] private Label _currentActionName;
    [Export] private Label _nextActionName;
    [Export] private ProgressBar _actionProgress;
    [Export] private Label _selectedActionName;
    
    private bool _hodl;
    private Tween _fadeTween, _selectionTween;
    
    private InputHandler.HoldAction _prevAction;
    private AudioStreamPlaybackPolyphonic _playbackStream;

    public override void _Ready()
    {
        // A polyphony of 2 lets a click and a select sound overlap. Play must run before
        // GetStreamPlayback returns the playback that PlayStream uses.
        _audioStream.Stream = new AudioStreamPolyphonic { Polyphony = 2 };
        _audioStream.Play();
        _playbackStream = _audioStream.GetStreamPlayback() as AudioStreamPlaybackPolyphonic;
    }

    public override void _EnterTree()
    {
        InputHandler.PressStartEvent += InputHandler_PressStartEvent;
        InputHandler.PressEndEvent += InputHandler_PressEndEvent;
    
        // Zero alpha keeps the panel invisible until FadeIn tweens it to white.
        _progressPanel.Modulate = new Color(0);
        _selectedActionName.Visible = false;
    }

    public override void _ExitTree()
    {
        InputHandler.PressStartEvent -= InputHandler_PressStartEvent;
        InputHandler.PressEndEvent -= InputHandler_PressEndEvent;
    }

    public override void _Process(double delta)
    {
        if (_hodl)
        {
            var selectedAction = InputHandler.GetSelectedAction();
            var nextAction = InputHandler.GetNextAction(selectedAction);
            
            _currentActionName.Text = selectedAction?.Name;
            _nextActionName.Text = nextAction?.Name;

            var timeHeld = InputHandler.GetTimeHeld();
            
            // The bar spans from the selected action's hold time to the next one's; for example,
            // with 0.5 and 1.5 and 1.0 held, it is half full. With no next action the bar is
            // hidden below.
            _actionProgress.MinValue = selectedAction?.TimeToHold ?? 0f;
            _actionProgress.MaxValue = nextAction?.TimeToHold ?? 0f;
            _actionProgress.Value = timeHeld;
            
            _actionProgress.Visible = nextAction != null;
            _nextActionName.Visible = nextAction != null;
            _currentActionName.HorizontalAlignment = nextAction != null
                ? HorizontalAlignment.Left
                : HorizontalAlignment.Center;
            
            // The 0.1 second threshold keeps a selection change at the very start of a hold from
            // clicking.
            if (!ReferenceEquals(_prevAction, selectedAction) && timeHeld > 0.1f)
            {
                _playbackStream.PlayStream(_clickSound);
            }

            _prevAction = selectedAction;
        }
    }

    private void InputHandler_PressStartEvent()
    {
        _hodl = true;
        
        _selectionTween?.Kill();
        _selectedActionName.Scale = new Vector2(1, 1);
        _selectedActionName.Visible = false;
        
        FadeIn();
    }
    
    private void InputHandler_PressEndEvent()
    {
        _hodl = false;
        
        // This is copied before FadeOut, so the pop label shows the last action _Process
        // displayed.
        _selectedActionName.Text = _currentActionName.Text;

        const float startHoldTime = 0.2f;
        var timeHeld = InputHandler.GetTimeHeld();
        
        // Taps of 0.2 seconds or less just hide the panel.
        if (timeHeld > startHoldTime)
        {
            _playbackStream.PlayStream(_selectSound);
            PlaySelectedAnim();
        }

        FadeOut();
    }

    private void PlaySelectedAnim()
    {
        _selectionTween?.Kill();
        _selectedActionName.Visible = true;
        
        _selectionTween = CreateTween()
            .SetIgnoreTimeScale(true);

        _selectionTween
            .TweenProperty(_selectedActionName, "scale", new Vector2(2, 2), 0.2f)
            .SetEase(Tween.EaseType.Out)
            .SetTrans(Tween.TransitionType.Elastic);
        
        // Holds the enlarged label for 0.25 seconds, then resets it so the next press starts
        // unscaled and hidden.
        _selectionTween.TweenInterval(0.25f);
        
        _selectionTween.TweenCallback(Callable.From(() =>
        {
            _selectedActionName.Scale = new Vector2(1, 1);
            _selectedActionName.Visible = false;
        }));
    }

    private void FadeIn()
    {
        _fadeTween?.Kill();
        
        _fadeTween = CreateTween()
            .SetIgnoreTimeScale(true);

        // Because FadeOut kills this tween, a release within 0.25 seconds never shows the panel.
        _fadeTween
            .TweenInterval(0.25f);
        
        _fadeTween
            .TweenProperty(_progressPanel, "modulate", Colors.White, 0.1f);
    }

    private void FadeOut()
    {
        _fadeTween?.Kill();
        _progressPanel.Modulate = new Color(0);
    }
}
