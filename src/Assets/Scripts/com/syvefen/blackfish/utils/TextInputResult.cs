/*
 * OK is 0 and VALID is set equal to it, so the two compare equal.
 */
namespace Assets.Scripts.com.syvefen.blackfish.utils
{
	public enum TextInputResult
	{
		OK,
		SHORT,
		LONG,
		INVALIDCHAR,
		VALID = OK
	}
}
