using Godot;

public partial class WinParticle : GpuParticles2D
{
	/// <summary>
	/// Setting Emitting starts one burst on each call; the node is one-shot, so the burst stops itself.
	/// </summary>
	private void _win()
	{
		Emitting = true;
	}
}
