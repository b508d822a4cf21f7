// Stands in for the Unity engine's input system: typed lines (Engine.Type) become PlayerInput messages.
namespace UnityEngine.InputSystem
{
    // Sits on the object whose scripts get the On<Action> messages.
    public class PlayerInput : MonoBehaviour { }

    public class InputValue
    {
        readonly object value;

        internal InputValue(object value) { this.value = value; }

        public TValue Get<TValue>() where TValue : struct => value is TValue typed ? typed : default;

        public bool isPressed => value is float f ? f != 0 : value is Vector2 v && v != Vector2.zero;
    }
}
