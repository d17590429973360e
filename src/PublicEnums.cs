/*
 * Names the kinds of slot data: index, category, symbol and chance.
 */
using Godot;

public partial class PublicEnums : Node
{
    public enum SlotType{
        index,
        category,
        symbol,
        chance
    }
}
