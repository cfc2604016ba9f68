// Stand-in for Rewired: a controller with the identity the code reads.
namespace Rewired
{
    public class Controller
    {
        internal int _id;
        internal ControllerType _type;
        internal string _tag;

        public string name { get; internal set; }
        public string hardwareName { get; internal set; }
        public string hardwareIdentifier { get; internal set; }
    }
}
