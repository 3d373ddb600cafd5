/*
 * Keeps a pool of networked-ship GameObjects keyed by integer id. Init must run before the other
 * methods, because it loads the prefab, creates the id map and both lists, and pre-instantiates
 * eight inactive objects. getReadyObject moves an object from the ready list to the taken list,
 * activates it and maps the id to it. When the ready list is empty, it instantiates a new object
 * from the prefab instead. releaseObject reverses this by deactivating the object and returning it
 * to the ready list, and getActiveObject looks objects up by id.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Assets.Scripts.com.syvefen.blackfish.network.gameserver
{
	public class PooledNetworkedObjects
	{
		/// <summary>
		/// Number of objects Init creates up front; the pool can grow past it because
		/// getReadyObject instantiates more when the ready list runs out.
		/// </summary>
		private const int _numberOfNetworkedObjects = 8;
		public GameObject _prefabToUse;
		private List<NetworkedObject> _readyObjects; // Not in use right now
		private List<NetworkedObject> _takenObjects; // Taken objects
		private Dictionary<int, NetworkedObject> _idMap;

		public NetworkedObject getActiveObject(int id, bool logWarningIfNoPlayerFound)
		{
			NetworkedObject networkedObject = null;

			// TryGetValue leaves networkedObject null when the id is absent, so a miss returns
			// null rather than throwing.
			_idMap.TryGetValue(id, out networkedObject);
			if(networkedObject == null && logWarningIfNoPlayerFound)
			{
				Debug.LogWarning("Could not find object " + id + " among " + _idMap.Count + " objects in map");
			}
			return networkedObject;
		}

		private bool alreadyContainsId(int id)
		{
			return _idMap.ContainsKey(id);
		}

		public NetworkedObject getReadyObject(int id)
		{
			// An id that is already mapped gets back its existing object, so repeated calls for
			// one id never take a second object from the pool.
			if(alreadyContainsId(id))
			{
				Debug.LogWarning("Trying to add already existing object " + id);
				return _idMap[id];
			}

			if(_readyObjects.Count > 0)
			{
				NetworkedObject networkedObject = _readyObjects[0];
				networkedObject.gameObject.SetActive(true);
				_readyObjects.RemoveAt(0);
				_takenObjects.Add(networkedObject);
				_idMap.Add(id, networkedObject);
				Debug.Log("Using pooled object, remaining: " + _readyObjects.Count + " now in id map " + _idMap.Count);
				return networkedObject;
			}

			Debug.Log("Possible leak, creating new resource");

			// The prefab is reloaded here if the field was cleared after Init, since the field is
			// public.
			if(_prefabToUse == null)
			{
				_prefabToUse = Resources.Load ("Prefabs/Ingame/Actors/Networked Ship") as GameObject;
			}

			GameObject o = (GameObject)GameObject.Instantiate(_prefabToUse, new Vector3(0,-1000,0), new Quaternion());
			NetworkedObject newObject = o.GetComponent<NetworkedObject>();
			newObject.gameObject.SetActive(true);
			_takenObjects.Add(newObject);
			_idMap.Add(id, newObject);
			return newObject;
		}


		public void releaseObject(int id)
		{
			// Passing true logs a warning for an unknown id, and the release then does nothing.
			NetworkedObject networkedObject = getActiveObject(id, true);
			if(networkedObject != null)
			{
				_takenObjects.Remove(networkedObject);
				_readyObjects.Add(networkedObject);
				_idMap.Remove(id);
				networkedObject.gameObject.SetActive(false);
			}
		}

		public void EnemyDamageEnemy(int id1, int id2)
		{
		}

		public void EnemyKilled(Vector3 position)
		{
		}

		public void EnemyDisconnected(int id)
		{
		}

		public void EnemySpawn(Vector3 position)
		{
		}

		public void Init()
		{
			_prefabToUse = Resources.Load ("Prefabs/Ingame/Actors/Networked Ship") as GameObject;
			if(_prefabToUse != null)
			{
				_idMap = new Dictionary<int, NetworkedObject>();
				_readyObjects = new List<NetworkedObject>();
				_takenObjects = new List<NetworkedObject>();
				for(int i = 0; i < _numberOfNetworkedObjects; i++)
				{
					GameObject o = (GameObject)GameObject.Instantiate(_prefabToUse, new Vector3(0,-1000,0), new Quaternion());
					NetworkedObject newObject = o.GetComponent<NetworkedObject>();
					o.SetActive(false);
					_readyObjects.Add(newObject);
				}
			} 
			else
				Debug.LogError("Pooled networkded objects prefab is null");
		}
	}
}
