/*
 * Holds one award or challenge entry: its pool, display text, image, hidden flag, goal and
 * soft-currency reward.
 */
using Assets.Scripts.com.syvefen.blackfish;
using Newtonsoft.Json;

namespace Assets.Scripts.com.syvefen.blackfish.config
{
    public class AwardsProduct
    {

        public int id;
        public int pool;
        public string title;
        public string text;
        public string image;
        public bool hidden;

        public int goal;
        public int softCurrencyReward;
    }
}
