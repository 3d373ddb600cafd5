// Stands in for Fabric (Tazman Audio's audio middleware): the event actions and initialise
// parameters the game passes around, and a minimal EventManager that reports each posted event
// instead of playing audio (nothing is rendered or heard here).
using System;
using UnityEngine;

namespace Fabric
{
    public enum EventAction
    {
        PlaySound,
        StopSound
    }

    public class InitialiseParameter<T>
    {
        public T Value;
    }

    public class InitialiseParameters
    {
        public InitialiseParameter<float> _pitch = new InitialiseParameter<float>();
    }

    public class EventManager
    {
        private static EventManager _instance;

        public static EventManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EventManager();
                }
                return _instance;
            }
        }

        // parameter: an InitialiseParameters or null; parentGameObject: where the sound plays, or null.
        public bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return false;
            }
            InitialiseParameters init = parameter as InitialiseParameters;
            Console.WriteLine("Fabric: " + eventAction + " " + eventName
                + (init != null ? " pitch=" + init._pitch.Value : ""));
            return true;
        }
    }
}
