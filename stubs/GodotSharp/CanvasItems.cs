// Stand-in for the Godot engine: 2D and UI nodes. Nothing is drawn; their properties are kept,
// and the ones that tweens and Set reach by name answer under their engine names.
namespace Godot;

public enum HorizontalAlignment { Left = 0, Center = 1, Right = 2, Fill = 3 }

public partial class CanvasItem : Node
{
    public bool Visible { get; set; } = true;
    public Color Modulate { get; set; } = Colors.White;

    /// <summary>Visible, and so is every canvas item and canvas layer above it.</summary>
    public bool IsVisibleInTree()
    {
        for (Node node = this; node != null; node = node.GetParent())
        {
            if (node is CanvasItem { Visible: false } or CanvasLayer { Visible: false })
                return false;
        }
        return IsInsideTree();
    }
}

public partial class Node2D : CanvasItem { }

public partial class Control : CanvasItem
{
    public Vector2 Position { get; set; }
    public Vector2 Scale { get; set; } = Vector2.One;
    public float Rotation { get; set; }
}

public partial class CanvasLayer : Node
{
    public bool Visible { get; set; } = true;
}

public partial class Label : Control
{
    private string _text = "";

    /// <summary>As in Godot, null is kept as "".</summary>
    public string Text { get => _text; set => _text = value ?? ""; }
    public HorizontalAlignment HorizontalAlignment { get; set; }
}

public partial class BaseButton : Control
{
    public new class SignalName : Control.SignalName
    {
        public static readonly StringName ButtonUp = "button_up";
    }

    public event Action ButtonUp
    {
        add => Connect(SignalName.ButtonUp, Callable.From(value));
        remove => Disconnect(SignalName.ButtonUp, Callable.From(value));
    }
}

public partial class Button : BaseButton
{
    private string _text = "";

    /// <summary>As in Godot, null is kept as "".</summary>
    public string Text { get => _text; set => _text = value ?? ""; }
}

public partial class Range : Control
{
    public double MinValue { get; set; }
    public double MaxValue { get; set; } = 100;
    public double Value { get; set; }
}

public partial class ProgressBar : Range { }

public partial class TextureRect : Control
{
    public Texture2D Texture { get; set; }
}

public partial class Panel : Control { }
public partial class Container : Control { }
public partial class BoxContainer : Container { }
public partial class HBoxContainer : BoxContainer { }
public partial class VBoxContainer : BoxContainer { }
public partial class MarginContainer : Container { }

public partial class ScrollContainer : Container
{
    public int ScrollVertical { get; set; }
}

public partial class Sprite2D : Node2D { }

public partial class AnimatedSprite2D : Node2D { }

public partial class Camera2D : Node2D
{
    public bool Enabled { get; set; } = true;
    public Vector2 Zoom { get; set; } = Vector2.One;
    public Vector2 Offset { get; set; }
}

public partial class Light2D : Node2D
{
    public Color Color { get; set; } = Colors.White;
}

public partial class PointLight2D : Light2D { }

/// <summary>Nothing is drawn; a one-shot burst stops emitting once its lifetime has passed.</summary>
public partial class GpuParticles2D : Node2D
{
    private bool _emitting = true;
    private double _emitted;

    public bool OneShot { get; set; }
    public double Lifetime { get; set; } = 1;

    public bool Emitting
    {
        get => _emitting;
        set
        {
            if (value && !_emitting)
                _emitted = 0;
            _emitting = value;
        }
    }

    internal override void EngineProcess(double delta)
    {
        if (OneShot && _emitting && (_emitted += delta) >= Lifetime)
            _emitting = false;
    }
}
