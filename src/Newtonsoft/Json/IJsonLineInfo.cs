/*
 * Reports a line number and position, and whether that information exists.
 */
namespace Newtonsoft.Json
{
	public interface IJsonLineInfo
	{
		int LineNumber
		{
			get;
		}

		int LinePosition
		{
			get;
		}

		bool HasLineInfo();
	}
}
