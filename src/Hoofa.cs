/*
 * Plays the squish or smack animation on the assigned AnimationPlayer.
 */
using Godot;

public partial class Hoofa : Sprite2D
{
	[Export] private AnimationPlayer _anim;

	void _squish()
	{
		_anim.Play("squish");
	}

	void _smack()
	{
		_anim.Play("smack");
	}


}
