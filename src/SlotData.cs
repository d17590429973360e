/*
 * Resource that holds two exported slot item tables, each keyed by texture.
 */
using Godot;
using Godot.Collections;

[GlobalClass]
public partial class SlotData : Resource
{
    [Export]
    public Dictionary<Texture2D, Dictionary<string, Variant>> SlotItems;

    [Export]
    public Dictionary<Texture2D, Dictionary<string, Variant>> SlotItemsDefaults { get; private set; }
}
