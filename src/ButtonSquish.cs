using Godot;

public partial class ButtonSquish : Sprite2D
{
	/// <summary>
	/// Set in the editor; if unset, _squish throws on null.
	/// </summary>
	[Export] private AnimationPlayer _anim;

	/// <summary>
	/// Function for playing squish animation.
	/// </summary>
	private void _squish()
	{
		// The player needs an animation named "squish".
		_anim.Play("squish");
	}
}
