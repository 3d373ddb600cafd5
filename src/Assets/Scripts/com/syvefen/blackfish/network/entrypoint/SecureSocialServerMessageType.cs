/*
 * Message type ids for account, login and purchase requests, numbered with gaps.
 */
namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
	public enum SecureSocialServerMessageType
	{
		RegisterId = 1,
		LogInDeviceId = 2,
		LogInId = 3,
		ChangeUsernameId = 5,
		ChangeEmailAndPasswordId = 7,
		IAPItemIOS = 10,
		IAPItemAndroid = 12,
		IAPItemAmazon,
		CheckForRegisteredDeviceId = 17,
		/// <summary>
		/// Implicit values continue from 17: BuyHardCurrencyIOS is 18, up to
		/// BuyHardCurrencyWinPhone at 22.
		/// </summary>
		BuyHardCurrencyIOS,
		BuyHardCurrencyAndroid,
		BuyHardCurrencyAmazon,
		BuyHardCurrencyAndroidOld,
		BuyHardCurrencyWinPhone
	}
}
