using DotNetCoreInvoker;
using DotNetCoreInvoker.DotNetObject;

namespace PowerBuilder
{
    /// <summary>
    /// PowerBuilder RegisteredObject class, for using by C# DotNetAssemblies.
    /// </summary>
    public class RegisteredObject
    {
        /// <summary>
        /// Triggers the named event with no event parameter, and no return value.
        /// </summary>
        /// <param name="registeredObject">Registered object name.</param>
        /// <param name="eventName">Event name.</param>
        /// <returns>PB handle return code.</returns>
        public static int TriggerEvent(string registeredObject, string eventName)
        {
            // A new handler is created per call and not kept, so no state carries over between
            // triggered events.
            PBEventHandler pbEventHandler = new PBEventHandler();
            // Both are passed as null because this overload has neither a parameter nor a return
            // value; any value the handler writes back is dropped.
            string eventParam = null, returnStr = null;
            return pbEventHandler.TriggerEvent(registeredObject, eventName, eventParam, ref returnStr);
        }

        /// <summary>
        /// Triggers the named event with an event parameter, but no return value.
        /// </summary>
        /// <param name="registeredObject">Registered object name.</param>
        /// <param name="eventName">Event name.</param>
        /// <param name="eventParam">Event param (string).</param>
        /// <returns>PB handle return code.</returns>
        public static int TriggerEvent(string registeredObject, string eventName, string eventParam)
        {
            PBEventHandler pbEventHandler = new PBEventHandler();
            // Receives any value the event hands back, but the caller never sees it in this
            // overload.
            string returnStr = null;
            return pbEventHandler.TriggerEvent(registeredObject, eventName, eventParam, ref returnStr);
        }

        /// <summary>
        /// Triggers the named event with no event parameter, but receive an return value.
        /// </summary>
        /// <param name="registeredObject">Registered object name.</param>
        /// <param name="eventName">Event name.</param>
        /// <param name="returnValue">Event return value (string).</param>
        /// <returns>PB handle return code.</returns>
        public static int TriggerEvent(string registeredObject, string eventName, ref string returnValue)
        {
            PBEventHandler pbEventHandler = new PBEventHandler();
            // A null parameter is passed so this overload sends no event data; the caller's
            // returnValue is passed by ref and may be overwritten.
            string eventParam = null;
            return pbEventHandler.TriggerEvent(registeredObject, eventName, eventParam, ref returnValue);
        }

        /// <summary>
        /// Triggers the named event with an event parameter, and receive an return value.
        /// </summary>
        /// <param name="registeredObject">Registered object name.</param>
        /// <param name="eventName">Event name.</param>
        /// <param name="eventParam">Event param (string).</param>
        /// <param name="returnValue">Event return value (string).</param>
        /// <returns>PB handle return code.</returns>
        public static int TriggerEvent(string registeredObject, string eventName, string eventParam, ref string returnValue)
        {
            PBEventHandler pbEventHandler = new PBEventHandler();
            // returnValue is passed straight through by ref, so whatever the handler writes
            // becomes the caller's value.
            return pbEventHandler.TriggerEvent(registeredObject, eventName, eventParam, ref returnValue);
        }

    }
}
