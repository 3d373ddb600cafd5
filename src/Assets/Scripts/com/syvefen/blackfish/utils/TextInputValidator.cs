namespace Assets.Scripts.com.syvefen.blackfish.utils
{
    /// <summary>
    /// Checks the account fields before they are sent. Only ASCII passes. A username is
    /// letters and digits only: it is shown as "name#code" and travels inside the game server's
    /// comma-split messages.
    /// </summary>
    public static class TextInputValidator
    {
        private const int USERNAME_MIN_LENGTH = 3;
        private const int USERNAME_MAX_LENGTH = 16;
        private const int EMAIL_MIN_LENGTH = 5;
        private const int EMAIL_MAX_LENGTH = 254;
        private const int PASSWORD_MIN_LENGTH = 6;
        private const int PASSWORD_MAX_LENGTH = 32;

        public static TextInputResult IsUsernameValid(string username)
        {
            TextInputResult result = CheckLength(username, USERNAME_MIN_LENGTH, USERNAME_MAX_LENGTH);
            if (result != TextInputResult.OK)
            {
                return result;
            }
            foreach (char c in username)
            {
                if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')))
                {
                    return TextInputResult.INVALIDCHAR;
                }
            }
            return TextInputResult.OK;
        }

        /// <summary>
        /// One "@" with text before it, and a domain with a dot that is neither its first nor its
        /// last character, e.g. "a@b.se".
        /// </summary>
        public static TextInputResult IsEmailValid(string email)
        {
            TextInputResult result = CheckLength(email, EMAIL_MIN_LENGTH, EMAIL_MAX_LENGTH);
            if (result != TextInputResult.OK)
            {
                return result;
            }
            if (!IsPrintableAscii(email))
            {
                return TextInputResult.INVALIDCHAR;
            }
            int at = email.IndexOf('@');
            string domain = at > 0 ? email.Substring(at + 1) : string.Empty;
            int dot = domain.LastIndexOf('.');
            if (at <= 0 || domain.IndexOf('@') >= 0 || dot <= 0 || dot == domain.Length - 1)
            {
                return TextInputResult.INVALIDCHAR;
            }
            return TextInputResult.OK;
        }

        public static TextInputResult IsPasswordValid(string password)
        {
            TextInputResult result = CheckLength(password, PASSWORD_MIN_LENGTH, PASSWORD_MAX_LENGTH);
            if (result != TextInputResult.OK)
            {
                return result;
            }
            return IsPrintableAscii(password) ? TextInputResult.OK : TextInputResult.INVALIDCHAR;
        }

        private static TextInputResult CheckLength(string text, int minLength, int maxLength)
        {
            if (text == null || text.Length < minLength)
            {
                return TextInputResult.SHORT;
            }
            return text.Length > maxLength ? TextInputResult.LONG : TextInputResult.OK;
        }

        /// <summary>
        /// Visible ASCII characters; spaces and control characters do not pass.
        /// </summary>
        private static bool IsPrintableAscii(string text)
        {
            foreach (char c in text)
            {
                if (c <= ' ' || c > '~')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
