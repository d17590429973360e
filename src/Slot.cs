/*
 * Picks one slot item at random from the item table that DataManager supplies, weighted by each
 * entry's chance, and shows its texture in the child TextureRect. _Ready and OnScrollLoop re-roll
 * and redraw, while GenerateDataBySymbol forces the first entry whose symbol matches. The pick is
 * exposed through the Selected properties, which keep their previous values when nothing is
 * chosen.
 */
using Godot;
using Godot.Collections;
using System;
using System.Collections.Generic;

public partial class Slot : Panel
{
	public string SelectedCategory { get; private set; } = "";
	public string SelectedSymbol { get; private set; } = "";
	public float SelectedChance { get; private set; } = 0f;
	/// <summary>
	/// Keyed by texture; each inner map may hold "category", "symbol" and "chance" values.
	/// </summary>
	private Godot.Collections.Dictionary<Texture2D, Godot.Collections.Dictionary<string, Variant>> _slotItems;
	private TextureRect _texture;
	private Texture2D _selectedTexture;
	
	#region Shiz
	
	private ScrollContainer _slotMachineScroll;
	
	#endregion
	 
	[Export] 
	public PointLight2D SlotLight { get; private set; }
	
	public override void _Ready()
	{
		  _texture = GetNode<TextureRect>("TextureRect");
		
		GenerateData();
		
		// GenerateData only stores the pick, so the texture is applied here.
		_texture.Texture = _selectedTexture;
	}
	
	private void GenerateData()
	{
		_slotItems = DataManager.Instance.GetSlotItems();
		var textures = new List<Texture2D>();
		var chances = new List<float>();
		var categories = new List<string>();
		var symbols = new List<string>();
		var chanceList = new List<float>();
		Random rand = new Random();
		float totalChance = 0;

		foreach (var kvp in _slotItems)
		{
			textures.Add(kvp.Key);
			if (kvp.Value.TryGetValue("category", out var categoryValue))
			{
				categories.Add((string)categoryValue);
			}
			if (kvp.Value.TryGetValue("symbol", out var symbolValue))
			{
				symbols.Add((string)symbolValue);
			}
			if (kvp.Value.TryGetValue("chance", out var chanceValue))
			{
				chanceList.Add((float)chanceValue);
			}


			// A missing chance counts as weight zero, so that entry can never be picked by weight.
			float currentChance = 0f;
			if (kvp.Value.TryGetValue("chance", out var valueObj))
			{
				currentChance = (float)valueObj;
			}

			chances.Add(currentChance);
			totalChance += currentChance;
		}

		// With chances 1 and 3, the total is 4, and a roll of 2.5 passes the first entry
		// (cumulative 1) and lands on the second (cumulative 4). A total of 0 rolls 0, so the
		// first entry is picked.
		float randomValue = (float)(rand.NextDouble() * totalChance);
		float cumulative = 0f;
		
		for (int i = 0; i < textures.Count; i++)
		{
			cumulative += chances[i];
			if (randomValue <= cumulative)
			{
				_selectedTexture = textures[i];
				SelectedCategory = categories[i];
				SelectedSymbol = symbols[i];
				SelectedChance = chanceList[i];
				return;
			}
		}
	}
	
	/// <summary>
	/// Call this only after _Ready, because it writes to _texture. Missing keys are filled with
	/// empty or zero values so every list stays aligned with textures.
	/// </summary>
	public void GenerateDataBySymbol(string targetSymbol)
	{
		_slotItems = DataManager.Instance.GetSlotItems();
		var textures = new List<Texture2D>();
		var chances = new List<float>();
		var categories = new List<string>();
		var symbols = new List<string>();
		var chanceList = new List<float>();

		foreach (var kvp in _slotItems)
		{
			textures.Add(kvp.Key);

			if (kvp.Value.TryGetValue("category", out var categoryValue))
				categories.Add((string)categoryValue);
			else
				categories.Add(string.Empty);

			if (kvp.Value.TryGetValue("symbol", out var symbolValue))
				symbols.Add((string)symbolValue);
			else
				symbols.Add(string.Empty);

			if (kvp.Value.TryGetValue("chance", out var chanceValue))
				chanceList.Add((float)chanceValue);
			else
				chanceList.Add(0f);

			if (kvp.Value.TryGetValue("chance", out var valueObj))
				chances.Add((float)valueObj);
			else
				chances.Add(0f);
		}
		
		// The first match in dictionary order wins. If nothing matches, the previous pick is kept.
		for (int i = 0; i < symbols.Count; i++)
		{
			if (symbols[i] == targetSymbol)
			{
				_selectedTexture = textures[i];
				SelectedCategory = categories[i];
				SelectedSymbol = symbols[i];
				SelectedChance = chanceList[i];
				_texture.Texture = _selectedTexture;
				return;
			}
		}
		GD.PrintErr($"Symbol '{targetSymbol}' not found in slot data! No New Data Generated!");
	}
	
	public void OnScrollLoop()
	{
		GenerateData();
		_texture.Texture = _selectedTexture;
	}
}
