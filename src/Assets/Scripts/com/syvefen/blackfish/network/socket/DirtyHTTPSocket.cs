/*
 * Issues HTTP GET and POST requests through Unity's WWW, starting one coroutine per request and
 * returning the WWW object to the caller. Each coroutine waits for the request to finish. It then
 * passes the response text to the callback if there is no error, or logs a warning otherwise, so
 * the callback never runs on a failed request.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
namespace Assets.Scripts.com.syvefen.blackfish.network.socket
{
	public class DirtyHTTPSocket : MonoBehaviour
	{
		public DirtyHTTPSocket(){}
	
		public WWW POST(string urlToPost, string json, Action<string> onSuccess)
		{
			// The JSON is sent as UTF-8, so non-ASCII characters reach the server intact.
			WWW www = new WWW(urlToPost, Encoding.UTF8.GetBytes(json));

			StartCoroutine(WaitForRequest(www, onSuccess));
			return www;
		}

		public WWW GET(string url, Action<string> onSuccess)
		{
			WWW www = new WWW(url);
			StartCoroutine(WaitForRequest(www, onSuccess));
			return www;
		}

		private IEnumerator WaitForRequest(WWW www, Action<string> onSuccess)
		{
			yield return www;
			
			if(www.error == null)
				onSuccess(www.text);
			else
				Debug.LogWarning("WWW Error: " + www.error);
		}
		private void Awake(){}
	}
}
