/*
 * Plays slot machine sound effects through one polyphonic stream, so overlapping sounds each get
 * their own voice. _Ready must run first, because it installs the stream and stores the playback
 * object that every other method uses. Only the rolling-rollers sound is tracked by id, so it can
 * be adjusted or stopped later.
 */
using Godot;
using System;

namespace Quavelia.Gambling.Machine;

public partial class SlotMachineAudio : AudioStreamPlayer2D
{
    [Export]
    private Godot.Collections.Array<AudioStream> _smackSounds;
    [Export]
    private Godot.Collections.Array<AudioStream> _spinSounds;
    [Export]
    private AudioStream _jackpotSound;
    [Export]
    private AudioStream _winSound;
    [Export]
    private AudioStream _rollerDoneSound;
    [Export]
    private AudioStream _rollerStartSound;
    [Export]
    private AudioStream _rollerStuckSound;
    [Export]
    private AudioStream _rollingRollersSound;
    [Export]
    private AudioStream _patternSound;

    private AudioStreamPlaybackPolyphonic _streamPlayback;
    private long _streamIdRollingRollers;

    public override void _Ready()
    {
        Stream = new AudioStreamPolyphonic
        {
            Polyphony = 32,
        };
        // Play() runs before GetStreamPlayback because the playback object exists only while the
        // stream is playing.
        Play();

        _streamPlayback = GetStreamPlayback() as AudioStreamPlaybackPolyphonic;
    }

    public void PlaySmackAudio()
    {
        // Each smack gets a random pitch from 1.0 up to just under 1.4.
        _streamPlayback.PlayStream(_smackSounds.PickRandom(), pitchScale: 1 + Random.Shared.NextSingle() * 0.4f);
    }

    public void PlaySpinAudio()
    {
        _streamPlayback.PlayStream(_spinSounds.PickRandom(), pitchScale: 1 + Random.Shared.NextSingle() * 0.4f);
    }

    public void PlayWinAudio()
    {
        _streamPlayback.PlayStream(_winSound);
    }

    /// <summary>
    /// Later rollers stop at a higher pitch: index 0 plays at 1.0 and index 4 at 1.2.
    /// </summary>
    public void PlayRollerDoneAudio(float index)
        => _streamPlayback.PlayStream(_rollerDoneSound, pitchScale: 1 + index * 0.05f);

    public void PlayRollerStartAudio()
        => _streamPlayback.PlayStream(_rollerStartSound);

    public void PlayRollerStuckAudio()
        => _streamPlayback.PlayStream(_rollerStuckSound);

    public void RollingRollerSound(int rollingCount)
    {
        if (rollingCount != 0)
        {
            // An id of 0 means the sound is not playing, so it starts once and later calls only
            // change its volume.
            if (_streamIdRollingRollers == 0)
                _streamIdRollingRollers = _streamPlayback.PlayStream(_rollingRollersSound);

            // The volume in decibels rises with the number of moving rollers: 3 rollers give 9 dB.
            _streamPlayback.SetStreamVolume(_streamIdRollingRollers, rollingCount * 3);

            return;
        }

        _streamPlayback.StopStream(_streamIdRollingRollers);
        _streamIdRollingRollers = 0;
    }

    public void PlayPatternAudio()
    {
        _streamPlayback.PlayStream(_patternSound);
    }

    public void PlayJackpotAudio()
    {
        _streamPlayback.PlayStream(_jackpotSound);
    }
}
