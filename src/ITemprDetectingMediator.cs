/*
 * Mediator contract: Register adds an ITemprDetecting participant, and Send passes TemprDetecting
 * data tagged with a VideoType.
 */
namespace ZENDENO.DataActivity
{
    public interface ITemprDetectingMediator
    {
        void Register(ITemprDetecting AbstractTemperatureDetecting);

        void Send(VideoType VideoType, TemprDetecting TemperatureDetecting);

    }
}
