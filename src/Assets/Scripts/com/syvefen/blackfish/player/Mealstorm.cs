using System;
using Assets.Scripts.com.syvefen.blackfish.config;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.player
{
    /// <summary>
    /// The maelstrom world event: a whirlpool that stays where it was spawned, turns, and strikes
    /// every ship that enters its trigger (damager id -1). Like the path events it lasts 25 s from
    /// its spawn time, and it hides itself when that time is up or the game scene is left.
    /// </summary>
    public class Mealstorm : MonoBehaviour
    {
        private const int LifeTimeMs = 25000;
        private const float DegreesPerSecond = 90f;

        private string _playerWhoSummoned = string.Empty;
        private DateTime _spawnedAt;
        private bool _started;

        public string PlayerWhoSummoned
        {
            get { return _playerWhoSummoned; }
            set { _playerWhoSummoned = value; }
        }

        public void Init(DateTime spawnTime)
        {
            _spawnedAt = spawnTime;
            _started = true;
        }

        public void Update()
        {
            if (Application.loadedLevel != ApplicationConfig.INGAME_SCENE || (_started && (DateTime.UtcNow - _spawnedAt).TotalMilliseconds > LifeTimeMs))
            {
                _started = false;
                PlayerWhoSummoned = string.Empty;
                gameObject.SetActive(false);
                return;
            }

            transform.Rotate(Vector3.up, DegreesPerSecond * Time.deltaTime);
        }

        public void OnTriggerEnter(Collider other)
        {
            Ship ship = other.gameObject.GetComponent<Ship>();
            if (_started && ship != null)
            {
                ship.Damage(1, Ship.ID_MAELSTROM, Vector3.zero, 0, 0);
            }
        }
    }
}
