/*
 * Rewrites the first three keys of every track whose path's first name contains "Scroll", in every
 * animation except RESET, so the reel motion scales with the given value.
 */
using Godot;
using System;
using System.Linq;

/// <summary>
/// change animations keys based on slot height
/// </summary>
public partial class SlotMachineAnimator : AnimationPlayer
{
    public void ModifyKeys(float value)
    {
        foreach (var animationName in GetAnimationList())
        {
            if (animationName == "RESET")
                continue;
            var animation = GetAnimation(animationName);
            if (animation is null)
                continue;
            int tracks = animation.GetTrackCount();

            for (int t = 0; t < tracks; t++)
            {
                var trackPath = animation.TrackGetPath(t);
                // Only the first name of the path is checked, so any node whose name contains
                // "Scroll" matches.
                if (trackPath.GetName(0).Contains("Scroll"))
                {
                    animation.TrackSetKeyValue(t, 0, 0);
                    // For value 30, "smack" keys become 0, -10, -30; every other animation gets 0,
                    // 90, 30.
                    if (animationName == "smack")
                    {
                        animation.TrackSetKeyValue(t, 1, -value / 3);
                        animation.TrackSetKeyValue(t, 2, -value);
                    }
                    else
                    {
                        animation.TrackSetKeyValue(t, 1, value * 3);
                        animation.TrackSetKeyValue(t, 2, value);
                    }
                }
            }
        }
    }
}
