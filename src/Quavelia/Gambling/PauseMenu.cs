/*
 * Pauses the game behind an overlay that offers continue and quit. ShowUI emits Show, ducks music,
 * sets Engine.TimeScale to 0 and registers three input entries. HideUI reverses each step, emits
 * Hide, and is the callback for both continue entries.
 */
using Quavelia.Gambling.Input;
using Quavelia.Gambling.Shop;
using Godot;

namespace Quavelia.Gambling;

public partial class PauseMenu : Control
{
	[Export] MusicManager _musicManager;
	[Export] private CanvasLayer _canvasLayer;
	const float CONTINUE_TIME = 0f;
	const float QUIT_TIME = 1f;
	/// <summary>
	/// Two continue entries with different keys both call HideUI, and HideUI unsubscribes all three
	/// keys.
	/// </summary>
	const float CONTINUE_TIME_2 = 2f;

    [Signal] public delegate void ShowEventHandler();
    [Signal] public delegate void HideEventHandler();

	public override void _Ready()
	{
		_canvasLayer.Visible = false;
		Visible = false;
        EmitSignal(SignalName.Hide);
	}

	public void ShowUI()
	{
		EmitSignal(SignalName.Show);
        _canvasLayer.Visible = true;
        Visible = true;
        _musicManager.DuckAudio(true);
        Engine.TimeScale = 0f;
		InputHandler.SubscribeInput(CONTINUE_TIME, "Continue", HideUI);
		InputHandler.SubscribeInput(QUIT_TIME, "QUIT", Quit);
		InputHandler.SubscribeInput(CONTINUE_TIME_2, "Continue", HideUI);
    }

	public void HideUI()
	{
        _musicManager.DuckAudio(false);
        InputHandler.UnsubscribeInput(CONTINUE_TIME);
		InputHandler.UnsubscribeInput(QUIT_TIME);
		InputHandler.UnsubscribeInput(CONTINUE_TIME_2);
        Engine.TimeScale = 1f;
        _canvasLayer.Visible = false;
        Visible = false;
        EmitSignal(SignalName.Hide);
    }

	private void Quit()
	{
		GetTree().Quit();
	}
}
