/*
 * Unity component for one pooled networked object: Awake caches the TextMesh on the same
 * GameObject, alongside public Client and Ship references.
 */
using System.Net.Sockets;
using UnityEngine;
using Assets.Scripts.com.syvefen.blackfish.player;
namespace Assets.Scripts.com.syvefen.blackfish.network.gameserver
{
	public class NetworkedObject : MonoBehaviour 
	{
		public TextMesh TextMesh;
		public Client Client;
		public Ship NetworkedShip;

		public NetworkedObject()
		{
			
		}

		public void Awake()
		{
			TextMesh = GetComponent<TextMesh>();
		}
	}
}
