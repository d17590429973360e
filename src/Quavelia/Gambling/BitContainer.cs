/*
 * Keeps a bit balance in a Godot resource: Init resets it to the exported starting amount, Deposit
 * and Withdraw change it, and each raises BitExchangeEvent with the old and new values.
 */
using Godot;


namespace Quavelia.Gambling
{
	[GlobalClass]
	public partial class BitContainer : Resource
	{
		[Export] private int _startingBits = 100;
		private int _currentBits;
		public int CurrentBits { get { return _currentBits; } }

		public delegate void BitExchangeEventHandler(int old, int @new);
		public event BitExchangeEventHandler BitExchangeEvent;

		public void Init()
		{
			_currentBits = _startingBits;
			BitExchangeEvent?.Invoke(0, _startingBits);
		}

		public void Deposit(int amount)
		{
			_currentBits += amount;
			BitExchangeEvent?.Invoke(_currentBits - amount, _currentBits);
		}

		public bool Withdraw(int amount)
		{
			// A short balance leaves the amount unchanged and raises no event.
			if (_currentBits < amount) return false;
			_currentBits -= amount;
			BitExchangeEvent?.Invoke(_currentBits + amount, _currentBits);
			return true;
		}

		public bool CanWithdraw(int amount) => _currentBits >= amount;
	}
}
