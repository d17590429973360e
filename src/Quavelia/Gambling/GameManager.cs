/*
 * Runs one slot-machine game: while focused it binds spin, shop and pause actions through
 * InputHandler and charges spins to the shared bit container. It ends the game with WinGame two
 * seconds after a mare event, or with LoseGame when a spin can't be paid and the machine is idle.
 * _focused keeps subscriptions from doubling, and _gameEnded lets only one end signal fire.
 */
using System;
using Quavelia.Gambling.Input;
using Quavelia.Gambling.Powerups;
using Quavelia.Gambling.Shop;
using Godot;

namespace Quavelia.Gambling;

public partial class GameManager : Node
{
	[Signal]
	public delegate void GameFocusEventHandler(bool focus);
	[Signal]
	public delegate void WinGameEventHandler();
	[Signal]
	public delegate void LoseGameEventHandler();

	[Export]
	private PowerupHandler _powerupHandler;
	[Export]
	private PowerupShop _shop;
	[Export]
	private SlotMachine _slotMachine;
	[Export]
	private PauseMenu _pauseMenu;
	[Export]
	private Label _errorMessage;

	/// <summary>
	/// These values are the keys given to SubscribeInput, and UnfocusGame removes the bindings by
	/// the same keys.
	/// </summary>
	private const float SPIN_TIME = 0.0f;
	private const float SHOP_TIME = 1.0f;
	private const float PAUSE_TIME = 2.0f;


	private bool _focused;
	private bool _gameEnded;


	public override void _Ready()
	{
		MarePower.MareEvent += MarePower_MareEvent;
		FocusGame();
		
		_errorMessage.Visible = false;
	}

	public override void _ExitTree()
	{
		MarePower.MareEvent -= MarePower_MareEvent;
	}

	private void MarePower_MareEvent()
	{
		if (_gameEnded) return;
		_gameEnded = true;
		// _gameEnded is set before the two-second delay, so repeated mare events or a later loss
		// during the wait do nothing.
		Tween endTween = CreateTween();
		endTween.TweenInterval(2.0f);
		endTween.Finished += () =>
		{
			UnfocusGame();
			EmitSignal(SignalName.WinGame);
		};
	}
	

	private void FocusGame()
	{
		if (_focused)
			return;
		_focused = true;
		bool focusing = true;
		EmitSignal(SignalName.GameFocus, focusing);
		
		InputHandler.SubscribeInput(SPIN_TIME, "Spin", TrySpin);
		InputHandler.SubscribeInput(SHOP_TIME, "Enter Shop", OpenShop);
		InputHandler.SubscribeInput(PAUSE_TIME, "Pause Game", OpenPauseMenu);
	}
	private void UnfocusGame()
	{
		if (!_focused)
			return;
		_focused = false;
		
		InputHandler.UnsubscribeInput(SPIN_TIME);
		InputHandler.UnsubscribeInput(SHOP_TIME);
		InputHandler.UnsubscribeInput(PAUSE_TIME);
		
		bool focusing = false;
		EmitSignal(SignalName.GameFocus, focusing);
	}


	private void TrySpin()
	{
		int spinCost = DataManager.Instance.SpinnerDataInstance.SpinCost;
		bool free = DataManager.Instance.SpinnerDataInstance.SpinsFree;
		float freeChance = DataManager.Instance.SpinnerDataInstance.FreeSpinChance;
		if (!free)
		{
			// A spin that isn't already free gets a random roll, for example 0.2 against a
			// freeChance of 0.25, which makes it free so nothing is withdrawn.
			free = Random.Shared.NextSingle() <= freeChance;
		}
		if (DataManager.Instance.BitContainerInstance.CanWithdraw(spinCost) || free)
		{
			bool success = _slotMachine.TrySpin();
			// The cost is withdrawn only after the machine accepts the spin, so a refused spin
			// costs nothing.
			if (success && !free)
				DataManager.Instance.BitContainerInstance.Withdraw(spinCost);
		}
		else if (_slotMachine.ReadyToSpin)
		{
			// The loss is only declared while the machine is idle, so running short of funds
			// mid-spin doesn't end the game.
			if (_gameEnded) return;
			_gameEnded = true;
			UnfocusGame();
			EmitSignal(SignalName.LoseGame);
		}
	}


	private void OpenPauseMenu()
	{
		UnfocusGame();
		_pauseMenu.ShowUI();
	}
	private void OpenShop()
	{
		if (!_slotMachine.ReadyToSpin)
		{
			SetErrorMessage("Still spinning");
			return;
		}
		
		if (_shop.ShopAvailable)
		{
			UnfocusGame();
			_shop.OpenShop();
		}
		else
			SetErrorMessage("No ponies around to ask for help");
	}


	public void SetErrorMessage(string error)
	{
		_errorMessage.Visible = true;
		_errorMessage.Text = error;
		_errorMessage.Scale = Vector2.Zero;
		// The label pops from zero scale with an elastic ease over 0.4 s, stays for 2 s, then
		// hides; it ignores time scale.
		var tween = CreateTween()
			.SetEase(Tween.EaseType.Out)
			.SetTrans(Tween.TransitionType.Elastic)
			.SetIgnoreTimeScale();
		tween.TweenProperty(_errorMessage, "scale", Vector2.One, 0.4f);
		tween.TweenInterval(2.0f);
		tween.Finished += () => _errorMessage.Visible = false;
	}
}
