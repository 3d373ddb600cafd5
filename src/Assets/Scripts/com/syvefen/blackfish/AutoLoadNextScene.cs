/*
 * On start, logs a warning and loads the scene whose build index follows the one now loaded.
 */
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish
{
    public class AutoLoadNextScene : MonoBehaviour
    {
        public void Start()
        {

            Debug.LogWarning("Auto starting next scene");
            Application.LoadLevel(Application.loadedLevel + 1);
        }
    }

}
