/*
 * Maps how long "main_button" is held to registered actions. Callers subscribe a callback at a
 * hold time in seconds, and _Process tracks press and release each frame. On release, the action
 * with the largest threshold not above the held time runs. All state is static, so every instance
 * shares one action list and one hold timer.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quavelia.Gambling.Input;

public partial class InputHandler : Node
{
    public class HoldAction
    {
        public string Name;
        public float TimeToHold;
        public Action Callback;
    }

    /// <summary>
    /// Kept sorted by ascending TimeToHold, because GetSelectedAction stops at the first threshold
    /// it has not reached.
    /// </summary>
    static List<HoldAction> _holdActions = new();

    public delegate void InputAction();
    public static event InputAction PressStartEvent;
    public static event InputAction PressEndEvent;

    static ulong _holdStart;
    static bool _holding = false;
    public static bool Holding => _holding;

    public static void SubscribeInput(float holdDuration, string name, Action callback)
    {
        // Uses exact float equality, so 1 and 1.0001 count as different hold times.
        if((_holdActions.Find(x => x.TimeToHold == holdDuration)) is not null)
        {
            throw new Exception("Overlapping actions found on the same input hold time!");
        }
        _holdActions.Add(
            new()
            {
                Name = name, 
                TimeToHold = holdDuration,
                Callback = callback
            });

        // Re-sorts after each add.
        _holdActions = _holdActions.OrderBy(x => x.TimeToHold).ToList();
    }

    public static void UnsubscribeInput(float holdDuration)
    {
        var found = _holdActions.Find(x=>x.TimeToHold==holdDuration);
        if(found is null)
        {
            return;
        }
        _holdActions.Remove(found);
    }

    public override void _Process(double delta)
    {
        if (Godot.Input.IsActionJustPressed("main_button"))
        {
            _holding = true;
            _holdStart = Time.GetTicksMsec();
            PressStartEvent?.Invoke();
        }
        else if(Godot.Input.IsActionJustReleased("main_button"))
        {
            // Runs before _holding is cleared, because GetSelectedAction returns null once nothing
            // is held.
            GetSelectedAction()?.Callback();
            PressEndEvent?.Invoke();
            _holding = false;
        }
    }

    public static HoldAction GetSelectedAction()
    {
        if(!_holding)
        {
            return null;
        }

        var heldTime = GetTimeHeld();

        HoldAction selectedAction = null;
        // Example: with thresholds 0.5 and 1.5 and a hold of 1.0 s, the 0.5 action is chosen and
        // the loop breaks at 1.5; a hold of 0.3 s returns null.
        for (int i = 0; i < _holdActions.Count; i++)
        {
            if(heldTime < _holdActions[i].TimeToHold)
            {
                break;
            }

            selectedAction = _holdActions[i];
        }

        return selectedAction;
    }

    public static HoldAction GetNextAction(HoldAction action)
    {
        // A null or unlisted action makes IndexOf return -1, so the first action is returned.
        int index = _holdActions.IndexOf(action);
        index += 1;

        if(index >= _holdActions.Count)
        {
            return null;
        }

        return _holdActions[index];
    }


    public static float GetTimeHeld()
    {
        if (!Holding)
        {
            return -1;
        }

        // Converts milliseconds since the press to seconds, e.g. 1500 becomes 1.5.
        var heldTime = Time.GetTicksMsec() - _holdStart;
        return (heldTime / 1000f);
    }

}
