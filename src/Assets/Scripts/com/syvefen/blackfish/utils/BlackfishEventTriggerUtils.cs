/*
 * Adds a listener to a GameObject's existing EventTrigger so that a parameterless function runs on
 * the given event type. The function's bool result is ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.com.syvefen.blackfish.utils
{
    public class BlackfishEventTriggerUtils
    {
        public static void AddEventTriggerEntry(GameObject triggerObject, EventTriggerType eventType, System.Func<bool> callbackFunc)
        {
            EventTrigger eventTrigger = triggerObject.GetComponent<EventTrigger>();
            // When the object has no EventTrigger, none is added; the call only logs and returns.
            if (eventTrigger != null)
            {                
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = eventType;
                entry.callback = new EventTrigger.TriggerEvent();
                
                entry.callback.AddListener((eventData) => { callbackFunc(); });
                
                eventTrigger.triggers.Add(entry);
            }
            else
            {
                Debug.Log("No EventTrigger on game object. Can not add event trigger entry!");
            }
        }
    }
}
