/*
 * Keeps a shared registry of powerup effects in three pools (buffs, chaos buffs and chaos
 * debuffs), rolls new powerups from those pools, and turns them on and off. Turning a powerup on
 * or off changes the counts on its buff and debuff effects, then reapplies every registered
 * effect. Timed powerups sit in a list whose lifetimes count down. All the lists are static, so
 * every instance shares them.
 */
using Godot;
using System;
using System.Collections.Generic;
using Quavelia.Gambling.Powerups;
using Quavelia.Helpers;

namespace Quavelia.Gambling.Powerups
{
	public partial class PowerupHandler : Node
	{
		/// <summary>
		/// Holds every registered effect, filled from the three pools in the constructor;
		/// reapplying and resetting both walk this list.
		/// </summary>
		static List<PowerupEffect> _allEffects = new List<PowerupEffect>();
		static List<PowerupEffect> _buffEffects = new List<PowerupEffect>();
		static List<PowerupEffect> _chaosBuffEffects = new List<PowerupEffect>();
		static List<PowerupEffect> _chaosDebuffEffects = new List<PowerupEffect>();
		/// <summary>
		/// Holds powerups with a nonzero lifetime, for UpdateTempPowerups to count down.
		/// </summary>
		static List<Powerup> _tempPowerups = new List<Powerup>();
		private const int MAX_CHAOS_DURATION = 10;
		private const int MIN_CHAOS_DURATION = 4;
		/// <summary>
		/// Clears and refills the static pools, so each new instance rebuilds the same shared
		/// registry; _tempPowerups is left untouched.
		/// </summary>
		public PowerupHandler()
		{
			_allEffects.Clear();
			_buffEffects.Clear();
			_chaosBuffEffects.Clear();
			_chaosDebuffEffects.Clear();

			_buffEffects.Add(new WinChanceIncreasePower());
			_buffEffects.Add(new FreeSpinChancePower());
			_buffEffects.Add(new MultiplyPrizePower());
			_buffEffects.Add(new RareSymbolChancePower());
			_buffEffects.Add(new PatternChancePower());
			_buffEffects.Add(new HarderSmacksPower());
			_buffEffects.Add(new DecreaseShopCostPower());
			_buffEffects.Add(new SpottingCostDecreasePower());
			_buffEffects.Add(new MarePower());

			_chaosBuffEffects.Add(new FreeSpinsPower());
			_chaosBuffEffects.Add(new RandomMultiPower());
			_chaosBuffEffects.Add(new ExtremeSmackPowerPower());
			_chaosBuffEffects.Add(new SpinGivesMoneyPower());
			_chaosBuffEffects.Add(new NoSpottingChancePower());

			_chaosDebuffEffects.Add(new FlipCameraPower());
			_chaosDebuffEffects.Add(new NextShopDiscordPower());
			_chaosDebuffEffects.Add(new WinningIsLosingPower());
			_chaosDebuffEffects.Add(new NoSmackingPower());
			_chaosDebuffEffects.Add(new TrippingPower());
			_chaosDebuffEffects.Add(new NoColorPower());

			_allEffects.AddRange(_buffEffects);
			_allEffects.AddRange(_chaosBuffEffects);
			_allEffects.AddRange(_chaosDebuffEffects);
		}
		public static void ResetAllPowerups()
		{
			for (int x = 0; x < _allEffects.Count; x++)
			{
				_allEffects[x].ResetPowerup();
			}
		}
		public void ApplyPowerupsEffects()
		{
			foreach (var item in _allEffects)
			{
				item.ApplyEffect();
			}
		}
		public void ActivatePowerup(Powerup powerup)
		{
			if (powerup.Buff != null)
			{
				powerup.Buff.AddPowerup();
			}
			if (powerup.Debuff != null)
			{
				powerup.Debuff.AddPowerup();
			}

			// A lifetime of zero marks a lasting powerup, which every non-chaos roll gets.
			if (powerup.TimeToLive != 0)
			{
				_tempPowerups.Add(powerup);
			}

			ApplyPowerupsEffects();
		}
		public void DeactivatePowerup(Powerup powerup)
		{
			if (powerup.Debuff != null)
			{
				powerup.Debuff.RemovePowerup();
			}
			if (powerup.Buff != null)
			{
				powerup.Buff.RemovePowerup();
			}

			ApplyPowerupsEffects();

		}

		public Powerup GeneratePowerup(bool chaos)
		{
			PowerupEffect buff = chaos ? _chaosBuffEffects.RandomEntry() : _buffEffects.RandomEntry();
			PowerupEffect debuff = chaos ? _chaosDebuffEffects.RandomEntry() : null;

			// Next excludes its upper bound, so chaos lifetimes run from 4 to 9.
			int duration = chaos ? Random.Shared.Next(MIN_CHAOS_DURATION, MAX_CHAOS_DURATION) : 0;

			string name = "Powerup Name";
			// The draw from the buff's cost range is scaled by the shop multiplier and rounded, so
			// a draw of 50 at 1.1 costs 55.
			int cost = Mathf.RoundToInt(Random.Shared.Next(buff.MinCost, buff.MaxCost) * DataManager.Instance.ShopDataInstance.ShopCostMultiplier);

			return new Powerup { Name = name, TimeToLive = duration, Cost = cost, Buff = buff, Debuff = debuff };
		}

		public PowerupEffect GetPowerEffect<T>()
		{
			// Returns the first effect whose runtime type T can be assigned to, or null if none
			// matches.
			return _allEffects.Find(x => typeof(T).IsAssignableTo(x.GetType()));
		}

		public static List<PowerupEffect> GetAll()
		{
			return _allEffects;
		}
		private void UpdateTempPowerups()
		{
			// Walking backwards keeps RemoveAt from shifting entries that have not been visited
			// yet.
			for (int i = _tempPowerups.Count - 1; i >= 0; i--)
			{
				_tempPowerups[i].TimeToLive--;
				if (_tempPowerups[i].TimeToLive <= 0)
				{
					DeactivatePowerup(_tempPowerups[i]);
					_tempPowerups.RemoveAt(i);
				}
			}
		}
    }
}
