/// <summary>
/// Reads the piggy bank balance from settings; it is 0 until one is stored.
/// </summary>
public static class CurrencyRewardManager
{
	public static int CurrentPiggyBankBalance {
		get { return SettingsManager.GetInt("piggy_bank_balance"); }
	}
}
