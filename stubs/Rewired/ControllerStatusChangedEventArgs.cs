// Stand-in for Rewired: which controller was connected.
namespace Rewired
{
    public sealed class ControllerStatusChangedEventArgs
    {
        public ControllerType controllerType { get; internal set; }
        public int controllerId { get; internal set; }
    }
}
