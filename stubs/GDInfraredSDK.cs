// Stand-in for the infrared camera's HTTP command SDK (GDInfraredSDK): the command words that
// IRDetector.SendCmd sends by name, and the callback record of the real-data callback.
namespace ZENDENO.DataActivity
{
    public class GDInfraredSDK
    {
        public enum emNetCmd
        {
            cAl0z,
            fOc0z,
            fOc1z,
            fOc2z,
            fOc3z,
            kEy0z,
            kEy1z,
            kEy2z,
            kEy3z,
            kEy4z,
            kEy5z,
        }

        public struct tagCALLBACK_INFO
        {
        }
    }
}
