namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// The "r" codes of the account replies (name and email changes). Both screens that change the
    /// name read these, each under its own names.
    /// </summary>
    public static class ServerError
    {
        public const int SUCCESS = 0;
        public const int EMAIL_IN_USE = SocialServerErrorCodes.ChangeEmailDuplicate;
        public const int NOT_A_NEW_NAME = SocialServerErrorCodes.ChangeUsernameChangeToCurrent;
        public const int CANT_AFFORD_NAME = SocialServerErrorCodes.ChangeUsernameInsufficientCurrency;
        public const int NEW_NAME_IS_BANNED = SocialServerErrorCodes.ChangeUsernameBanned;

        public const int ThisIsNotANewUsername = NOT_A_NEW_NAME;
        public const int NotEnoughGems = CANT_AFFORD_NAME;
        public const int UsernameBanned = NEW_NAME_IS_BANNED;
    }
}
