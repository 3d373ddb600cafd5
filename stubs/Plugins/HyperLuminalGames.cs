// Stands in for HyperLuminalGames' off-screen indicator asset: the Location component only keeps
// its two display switches (nothing is drawn).
using UnityEngine;

namespace HyperLuminalGames
{
    public class Location : MonoBehaviour
    {
        public bool DisplayOnScreen = true;
        public bool DisplayOffScreen = true;
    }
}
