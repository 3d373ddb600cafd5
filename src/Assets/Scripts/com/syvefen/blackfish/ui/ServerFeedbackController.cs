/*
 * Holds one close callback and runs it at most once: a caller registers an action with
 * SetOnCloseAction, and the next OnClose call invokes it and then drops it.
 */
using System;
using UnityEngine;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.secure;
using Assets.Scripts.com.syvefen.blackfish.config;

namespace Assets.Scripts.com.syvefen.blackfish.ui
{
	public class ServerFeedbackController : MonoBehaviour
    {
		private Action _onCloseAction;

        public ServerFeedbackController() { }

        public void SetOnCloseAction(Action action)
        {
            Debug.Log("Setted OnClose function");
            _onCloseAction = action;
        }

        public void OnClose()
        {
            if (_onCloseAction != null)
            {
                _onCloseAction();
                // Clearing the callback after it runs means a second OnClose does nothing until
                // another action is set; a new SetOnCloseAction call replaces any earlier action.
                _onCloseAction = null;
            }
        }
           
    }
}
