// Stand-in for the input plug-in's device class, which the game names and never calls.
namespace InControl
{
    public class InputDevice
    {
    }
}
