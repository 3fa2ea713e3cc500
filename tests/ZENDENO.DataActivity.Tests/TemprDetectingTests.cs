using System.Reflection;
using System.Runtime.Serialization;
using Xunit;

namespace ZENDENO.DataActivity.Tests
{
    /// <summary>
    /// A TemprDetecting is made uninitialised: its Measure needs the native measuring SDK.
    /// </summary>
    public class TemprDetectingTests
    {
        static TemprDetecting Detecting()
        {
            return (TemprDetecting)FormatterServices.GetUninitializedObject(typeof(TemprDetecting));
        }

        // Grows the region of flag-1 pixels from the seed in a 4x3 frame; returns count, AD sum, extreme AD, its X and Y.
        static int[] Grow(short[] frame, byte[] flags, int seedX, int seedY)
        {
            object[] args = { frame, 3, 4, new PointEx { X = seedX, Y = seedY }, new PointEx(), new TemprPoint(), 0, 0, flags, false };
            typeof(TemprDetecting).GetMethod("RegionGrowY16", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Detecting(), args);
            TemprPoint extreme = (TemprPoint)args[5];
            return new[] { (int)args[6], (int)args[7], extreme.ADValue, extreme.Pt.X, extreme.Pt.Y };
        }

        [Fact]
        public void RegionGrowingCountsTheSeedOnceAndKeepsALonePixel()
        {
            short[] frame = { 0, 0, 0, 0, 0, 100, 90, 0, 0, 0, 0, 0 };
            Assert.Equal(new[] { 2, 190, 100, 1, 1 }, Grow(frame, new byte[] { 0, 0, 0, 0, 0, 1, 1, 0, 0, 0, 0, 0 }, 1, 1));
            Assert.Equal(new[] { 1, 90, 90, 2, 1 }, Grow(frame, new byte[] { 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0 }, 2, 1));
        }

        [Fact]
        public void MeasuredFacesOutliveTheClearingOfTheNextDetection()
        {
            TemprDetecting td = Detecting();
            td.AddMeasureFaceRECT(new FaceRect(), new FaceRect());
            td.SetMeasureFaceRECT();
            td.ClearRECTTempreture();
            Assert.Single(td.TD_RectTempreList);

            // A detection that found no face before the set leaves an empty list, not none.
            td.SetMeasureFaceRECT();
            Assert.Empty(td.TD_RectTempreList);
        }
    }
}
