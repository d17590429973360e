/*
 * Tints the light from the top-left pixel of the linked texture. After DoShizo, it sweeps that hue
 * around the color wheel for duration seconds, then stops and resets its timer.
 */
using Godot;

public partial class SlotLight : PointLight2D
{
	[Export]
	private TextureRect _textureRect { get; set; }
	[Export]
	private float cycles = 10f;
	[Export]
	private float duration = 2.5f; 
	
	private bool _shizo;
	
	
	private float _time;

	public override void _EnterTree()
	{
	}


	public override void _Process(double delta)
	{
		if (!_shizo) return;
		
		if (_textureRect?.Texture == null)
		{
			return;
		}
		_time += (float)delta;
		
		// The defaults of 10 cycles over 2.5 seconds give one full hue turn every 0.25 seconds.
		float hueOffset = Mathf.PosMod(_time / duration * cycles, 1f);
		
		Image image = _textureRect.Texture.GetImage();
		if (image == null)
		{
			return;
		}

		Color pixelColor = image.GetPixel(0, 0);
		float newH = Mathf.PosMod(pixelColor.H + hueOffset, 1f);
		
		
		float s = pixelColor.S;
		float v = pixelColor.V;
		  
		Color = Color.FromHsv(newH, s, v, 1f);
		
		  // The light keeps its last tint once the sweep ends.
		  if (_time >= duration)
		  {
		  	_shizo = false;
		   	_time = 0;
		  }
	}
	
	private void _light()
	{
		var image = _textureRect.Texture.GetImage();
		if (image == null)
		{
			return;
		}
		var col = image.GetPixel(0, 0);
		Color = col;
	}
	
	public void DoShizo()
	{
		_shizo = true;
	}
}
