/*
 * Ad provider subclass that adds no members to AdProvider.
 */
namespace Assets.Scripts.com.syvefen.blackfish.ads
{
    public class ChartboostAds : AdProvider
    {
    }
}
