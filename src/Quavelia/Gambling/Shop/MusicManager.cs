/*
 * Starts at a random song, then plays the playlist in order and wraps around. Volume fades between
 * normal, ducked and muted levels, and playback stops once a mute fade ends, then resumes from the
 * saved position.
 */
using Godot;
using System;

namespace Quavelia.Gambling.Shop;

public partial class MusicManager : Node
{
	[Export] AudioStreamPlayer2D _player;

    [Export] Godot.Collections.Array<AudioStream> _playlist;

    /// <summary>
    /// Starts at the mute level so that the first fade in _Ready rises from silence.
    /// </summary>
    float _currentVolume = -80f;
    const float DUCKING_VOLUME = -20f;
    const float MUTE_VOLUME = -80f;
    const float NORMAL_VOLUME = 0f;

    int _currentSong;
	float _playPosition;

    bool muted;
    bool ducking;

    Tween _fadeTween;

    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
	{
		_player.Finished += _player_Finished;
		_player.VolumeDb = _currentVolume;

        _currentSong = Random.Shared.Next(0, _playlist.Count);
        _player.Stream = _playlist[_currentSong];
        StartPlayback();

        GoTowardsVolume();
    }

	void _player_Finished()
	{
		PlayNextSong();
	}

	void StartPlayback()
	{
		_player.Play(_playPosition);
	}
	void StopPlayback()
	{
		_playPosition = _player.GetPlaybackPosition();
		_player.Stop();
	}

	public void MuteAudio(bool mute)
	{
        muted = mute;
		GoTowardsVolume();
    }

	public void DuckAudio(bool duck)
	{
		ducking = duck;
		GoTowardsVolume();
    }

	void PlayNextSong()
	{
        // Wraps to the first song after the last one; for example, index 2 of 3 songs goes to 0.
        _currentSong = ++_currentSong % _playlist.Count;
        _player.Stream = _playlist[_currentSong];
        _playPosition = 0;
        StartPlayback();
    }

	void GoTowardsVolume()
	{
		//set current volume
		if(ducking)
		{
            // Ducking takes priority over muting when both are set.
            _currentVolume = DUCKING_VOLUME;
        }
		else if(muted)
		{
            _currentVolume = MUTE_VOLUME;
		}
		else
		{
            _currentVolume = NORMAL_VOLUME;
		}

		//stop running tween
		_fadeTween?.Kill();

		// Restarts a stopped player before fading in, resuming at the position that StopPlayback
		// saved.
		if (!_player.Playing && !muted)
		{
			StartPlayback();
		}

		//apply tween
		_fadeTween = CreateTween().SetIgnoreTimeScale(true);
		_fadeTween.TweenProperty(_player, "volume_db", _currentVolume, 1);
		// When muting, the player stops only after the one-second fade finishes, and its position
		// is kept.
		if(muted)
			_fadeTween.TweenCallback(Callable.From(StopPlayback));

	}
}
