/*
 * Drives a sprite that alternates between random idle waits and short wander bursts on two
 * one-shot timers, and that reacts to the slot machine's Smacked event. A smack during a wander
 * punishes the player through Spinner and puts the sprite into a timed caught state, while any
 * other smack rewards. AllowedToPlay pauses and mutes the cycle, and _Process hides the sprite
 * while the shared data flag marks it gone.
 */
using Godot;

using System; 

public partial class FlimAndFlam : AnimatedSprite2D
{
	[Export] private AudioStreamPlayer2D _wanderAudioStream;
	[Export] AudioStreamPlayer2D _caughtAudioStream;
	[Export] private AnimationPlayer _anim;
	[Export] private Control _slotMachine;
	[Export] float _minInterval = 10;
	[Export] float _maxInterval = 30;
	[Export] float _minWanderTime = 0.5f;
	[Export] float _maxWanderTime = 2;
	/// <summary>
	/// Jitter in [-_deviation, _deviation) is added to every random draw, so a time can fall
	/// slightly outside its min..max range.
	/// </summary>
	[Export] float _deviation = 0.7f;

	Timer _intervalTimer;
	Timer _wanderTimer;
	bool _caught = false;
	bool _gone = false;
	/// <summary>
	/// Set only by AllowedToPlay(false), and checked by Caught so that it does not restart a paused
	/// cycle.
	/// </summary>
	bool _paused = false;

	Random _rng = new Random();
	public override void _Ready()
	{
		((SlotMachine)_slotMachine).Smacked += OnSmacked;
	
		// Falls back to a child named AnimationPlayer when no player was assigned in the editor.
		if (_anim == null)
			_anim = GetNodeOrNull<AnimationPlayer>("AnimationPlayer");

		_intervalTimer = new Timer();
		_wanderTimer = new Timer();
		_intervalTimer.OneShot = true;
		_wanderTimer.OneShot = true;
		AddChild(_intervalTimer);
		AddChild(_wanderTimer);

		_intervalTimer.Timeout += OnIntervalTimeout;
		_wanderTimer.Timeout += OnWanderTimeout;

		StartIntervalTimer();
	}

	void StartIntervalTimer()
	{
		if (_caught)
			return;
		_anim.Play("idle");
		var randInterval = RandRangeWithDeviation(_minInterval, _maxInterval);
		_intervalTimer.WaitTime = randInterval;
		_intervalTimer.Start();
		_wanderAudioStream.Stop();
	}

	void OnIntervalTimeout()
	{
		// While gone, the interval ends without a wander, and nothing here restarts the timer.
		if (_caught || _gone)
			return;
		_anim.Play("wander");
		var randTime = RandRangeWithDeviation(_minWanderTime, _maxWanderTime);
		_wanderTimer.WaitTime = randTime;
		_wanderTimer.Start();
		_wanderAudioStream.Play();
	}

	void OnWanderTimeout()
	{
		if (_caught)
			return;
		_anim.Stop();
		StartIntervalTimer();
	}

	float RandRangeWithDeviation(float min, float max)
	{
		// With min 10, max 30 and deviation 0.7, a base of 10.2 and a jitter of -0.6 give 9.6.
		var val = (float)(_rng.NextDouble() * (max - min) + min);
		var dev = (float)(_rng.NextDouble() * 2 * _deviation - _deviation);
		// Clamps at 0, because small ranges plus negative jitter can go below zero.
		return Math.Max(0, val + dev);
	}

	public void SetIntervalRange(float min, float max)
	{
		_minInterval = min;
		_maxInterval = max;
	}

	public void SetWanderRange(float min, float max)
	{
		_minWanderTime = min;
		_maxWanderTime = max;
	}

	/// <summary>
	/// async void: the sprite stays caught and the slot machine flagged for duration seconds, then
	/// the idle cycle restarts unless playing was stopped meanwhile.
	/// </summary>
	public async void Caught(float duration = 3)
	{
		var slotMachine = (SlotMachine)_slotMachine;
		slotMachine.SetCaught(true);
		_caught = true;
		_intervalTimer.Stop();
		_wanderTimer.Stop();
		_anim.Play("caught");
		_caughtAudioStream.Play();
		_wanderAudioStream.Stop();
		// Uses a SceneTree timer, which is separate from the two child timers stopped above.
		await ToSignal(GetTree().CreateTimer(duration), SceneTreeTimer.SignalName.Timeout);
		_caught = false;
		slotMachine.SetCaught(false);
		// A sprite stopped meanwhile restarts its cycle when AllowedToPlay lets it play again.
		if (!_paused)
			StartIntervalTimer();
	}

	void OnSmacked()
	{
		// A smack while already caught or outside a wander is rewarded, and this check runs before
		// _gone.
		if (_caught || !_anim.GetCurrentAnimation().Equals("wander"))
		{
			Spinner.Instance.SmackReward();
			return;
		}
		if (_gone)
			return; 
		Spinner.Instance.SmackPanish();
		Caught();
	}

	public override void _ExitTree()
	{
		((SlotMachine)_slotMachine).Smacked -= OnSmacked;
	}

	public void Play()
	{
		AllowedToPlay(true);
	}

	public void StopPlaying()
	{ 
		AllowedToPlay(false);
	}

	public void AllowedToPlay(bool unmuted)
	{
		// -80 dB silences only the wander sound, not the caught sound.
		_wanderAudioStream.VolumeDb = unmuted ? 0 : -80;
		if (unmuted)
		{
			if (_paused)
			{
				_paused = false;
				if (!_intervalTimer.IsStopped() || !_wanderTimer.IsStopped())
				{
					_intervalTimer.Start();
					_wanderTimer.Start();
				}
				else
				{
					StartIntervalTimer();
				}

				if (_anim.GetCurrentAnimation() == "wander")
				{
					_wanderAudioStream.Play();
				}
			}
		}else
		{
			_paused = true;
			_intervalTimer.Stop();
			_wanderTimer.Stop();
			_wanderAudioStream.Stop();
			_anim.Stop();
		}
	
	}
	public override void _Process(double delta)
	{
		// Visibility is touched only when the flag changes, not on every frame.
		if (DataManager.Instance.FlimFlamDataInstance.FlimFlamGettingMilkFromTheStore != _gone)
		{
			_gone = DataManager.Instance.FlimFlamDataInstance.FlimFlamGettingMilkFromTheStore;
			Visible = !_gone;
		}
	}
}
