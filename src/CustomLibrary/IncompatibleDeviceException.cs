using UnityEngine;

/**
 * This exception is fired when the user is using an incompatible device. All the custom exceptions must derive from
 * UnityException and use the constructor below as an example.
 */
namespace CustomLibrary {
    public class IncompatibleDeviceException : UnityException
    {
        /// <summary>
        /// Other custom exceptions follow this pattern: derive from UnityException and pass a fixed
        /// message to the base class.
        /// </summary>
        public IncompatibleDeviceException() : base("This device is not compatible")
        {
            
        }
    }
}
