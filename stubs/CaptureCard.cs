// Stand-in for the video output (capture) card. The card is not rebuilt: output starts and
// stops as on success and nothing is sent anywhere.
namespace ZENDENO.DataActivity
{
    public class CaptureCard
    {
        public Device device;

        public CaptureCard(int devID)
        {
        }

        public void StartOutput()
        {
        }

        public void CloseOutput()
        {
        }
    }
}
