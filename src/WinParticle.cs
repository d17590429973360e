using Godot;

public partial class WinParticle : GpuParticles2D
{
	/// <summary>
	/// Setting Emitting starts one burst on each call. Nothing here stops it again.
	/// </summary>
	private void _win()
	{
		Emitting = true;
	}
}
