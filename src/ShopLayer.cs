/*
 * Shows or hides the whole shop canvas layer.
 */
using Godot;

public partial class ShopLayer : CanvasLayer
{
	private void _visible()
	{
		Visible = true;
	}

	private void _invisible()
	{
		Visible = false;
	}
}
