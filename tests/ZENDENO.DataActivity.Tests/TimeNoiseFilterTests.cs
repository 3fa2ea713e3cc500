/*
 * Runs a filter that turns Y16 input frames into output frames in the background. Each test sets
 * Y16InputData, then polls Y16OutputData until a condition holds or ten seconds pass.
 */
using System;
using System.Threading;
using Xunit;

namespace ZENDENO.DataActivity.Tests
{
    public class TimeNoiseFilterTests
    {
        static short[] Frame(short value)
        {
            short[] data = new short[StaticVaries.Y16Width * (StaticVaries.Y16Height + 1)];
            for (int i = 0; i < data.Length; i++)
                data[i] = value;
            return data;
        }

        static short[] WaitOutput(TimeNoiseFilter filter, Func<short[], bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < end)
            {
                short[] output = filter.Y16OutputData;
                if (done(output))
                    return output;
                Thread.Sleep(10);
            }
            // If the condition never holds within ten seconds, the last output is still returned,
            // so the caller's assertion reports the wrong value.
            return filter.Y16OutputData;
        }

        [Fact]
        public void SecondFrameIsBlendedWithTheFirst()
        {
            TimeNoiseFilter filter = new TimeNoiseFilter();
            int pixel = StaticVaries.Y16Width * 10 + 10;

            filter.Y16InputData = Frame(1000);
            Assert.Equal(1000, WaitOutput(filter, o => o[pixel] == 1000)[pixel]);

            // A change of 5 on every pixel keeps about a quarter of the old frame.
            filter.Y16InputData = Frame(1005);
            short blended = WaitOutput(filter, o => o[pixel] != 1000)[pixel];
            // Keeping a quarter gives 0.25 × 1000 + 0.75 × 1005 = 1003.75, and the range allows
            // for rounding either way.
            Assert.InRange(blended, 1002, 1004);
        }

        [Fact]
        public void FramesSetWhileTheFilterRunsKeepItRunning()
        {
            TimeNoiseFilter filter = new TimeNoiseFilter();
            int pixel = StaticVaries.Y16Width * 10 + 10;
            short[] frame = Frame(1000);
            DateTime end = DateTime.Now.AddSeconds(2);
            while (DateTime.Now < end)
                filter.Y16InputData = frame;

            filter.Y16InputData = Frame(3000);
            // The new frame of 3000 must still change the output after two seconds of repeated
            // sets.
            Assert.NotEqual(1000, WaitOutput(filter, o => o[pixel] != 1000)[pixel]);
        }
    }
}
