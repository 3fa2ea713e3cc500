/*
 * Applies a temporal noise filter to 16-bit frames. The setter queues each frame, and a background
 * thread started by the constructor takes it off the queue, filters everything after the first
 * Y16Width values, and publishes a copy as the output. Each pixel is blended with the previous
 * filtered frame. The old value's share comes from a table built once from the 3x3 mean absolute
 * difference: still areas smooth out, and changing areas follow the new frame. The first frame
 * only seeds that history.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZENDENO.DataActivity
{
    public class TimeNoiseFilter
    {
        //empiric pars constants
        private const int GAUSS_TABLE_LEN = 300;
        private const int g_dTimeFilterWeight = 5;
        private const int g_nTimeFilterSigma = 5;
        private const int g_FrameLength = 110592;
        private const int nFilterHalfH = 1;
        private const int nFilterHalfW = 1;
        /// <summary>
        /// Entry d is the previous-frame weight for a mean difference of d. Entry 0 is 1, and the
        /// weight falls as d grows.
        /// </summary>
        private float[] g_usWeightTable = new float[GAUSS_TABLE_LEN];
        /// <summary>
        /// Holds the last filtered frame, which each call compares against and blends with.
        /// </summary>
        private short[] pLastFrameFlir = new short[g_FrameLength];
        private int nframe = 0;
        /// <summary>
        /// Scratch space for CalcWeightTable; only its first GAUSS_TABLE_LEN entries are written.
        /// </summary>
        private double[] weight = new double[g_FrameLength];

        private short[] _Y16InputData = null;
        public short[] Y16OutputData { get { return _Y16OutputData; } }
        public short[] Y16InputData
        {
            get
            {
                // Allocated on first read with one row more than Y16Height, matching the queued
                // frame layout.
                if (_Y16InputData == null)
                {
                    _Y16InputData = new short[StaticVaries.Y16Width * (StaticVaries.Y16Height + 1)];
                }
                return _Y16InputData;
            }
            set
            {
                _Y16InputData = value;
                // At most five frames wait; the oldest is dropped first so the filter thread keeps
                // up with the newest data. The queue is shared with the filter thread, so it is
                // only touched under its own lock.
                lock (_Y16Queue)
                {
                    if (_Y16Queue.Count == 5)
                    {
                        _Y16Queue.Dequeue();
                    }
                    _Y16Queue.Enqueue(_Y16InputData);
                }
            }
        }

        private short[] _Y16NoParamline = new short[g_FrameLength];

        private System.Threading.Thread _Y16TimeNoiseFilterThread = null;
        private Queue<short[]> _Y16Queue = new Queue<short[]>();
        private short[] _Y16OutputData = new short[StaticVaries.Y16Width * (StaticVaries.Y16Height + 1)];
        public TimeNoiseFilter()
        {
            nframe = 0;
            CalcWeightTable(ref g_usWeightTable, GAUSS_TABLE_LEN, g_nTimeFilterSigma);
            _Y16TimeNoiseFilterThread = new System.Threading.Thread(Y16TimeNoiseFilterThread);
            _Y16TimeNoiseFilterThread.IsBackground = true;
            _Y16TimeNoiseFilterThread.Start();
        }

        /// <summary>
        /// Polls the queue every 10 ms, handling one frame per pass.
        /// </summary>
        private void Y16TimeNoiseFilterThread()
        {
            while (true)
            {
                if (_Y16Queue.Count != 0)
                {
                    short[] data;
                    lock (_Y16Queue)
                        data = _Y16Queue.Dequeue();
                    // Moves the part after the first row into the working buffer, then filters it
                    // and copies it back into the same frame array.
                    Array.Copy(data, StaticVaries.Y16Width, _Y16NoParamline, 0, _Y16NoParamline.Length);
                    TimeNoiseFilterNo2(ref _Y16NoParamline, StaticVaries.Y16Width, StaticVaries.Y16Height);
                    Array.Copy(_Y16NoParamline, 0, data, StaticVaries.Y16Width, _Y16NoParamline.Length);
                    lock (_Y16OutputData)
                    {
                        try
                        {
                            // Output is replaced by a clone, so readers get an array separate from
                            // the one the filter works on.
                            _Y16OutputData = (short[])data.Clone();
                        }
                        catch
                        {
                        }
                        
                    }
                }
                System.Threading.Thread.Sleep(10);
            }
        }


        private void TimeNoiseFilterNo2(ref short[] pusSrc, int nWidth, int nHeight)
        {
            int nCounter = nWidth * nHeight;
            int diff = 0;
            // The first frame is stored as history and left unfiltered.
            if (++nframe == 1)
            {
                Array.Copy(pusSrc, 0, pLastFrameFlir, 0, pLastFrameFlir.Length);
                return;
            }
            short[] pAbsLastCurFrame = new short[g_FrameLength];
            short[] pFrameData = new short[g_FrameLength];
            int j = 0;
            int m = 0;
            int k = 0;
            for (int i = 0; i < nHeight; i++)
            {
                for (int t = 0; t < nWidth; t++)
                {
                    j = 0;
                    m = 0;
                    k = 0;
                    // Walks a 3x3 window. Out-of-range neighbour rows or columns fall back to the
                    // centre row or column, so edge pixels count some values twice.
                    for (int y = -nFilterHalfW; y <= nFilterHalfW; y++)
                    {
                        for (int x = -nFilterHalfH; x <= nFilterHalfH; x++)
                        {
                            if (y + i < 0 || y + i >= nHeight)
                                m = i;
                            else
                                m = y + i;

                            if (x + t < 0 || x + t >= nWidth)
                                j = t;
                            else
                                j = t + x;

                            k += Math.Abs(pusSrc[m * nWidth + j] - pLastFrameFlir[m * nWidth + j]);

                        }
                    }

                    // Mean of the nine absolute differences: a window summing to 45 gives 5.
                    pAbsLastCurFrame[i * nWidth + t] = (short)((k) / 9);
                }
            }
            for (int i = 0; i < nCounter; i++)
            {
                diff = pAbsLastCurFrame[i];
                // Clamps to 299 so any large difference indexes the last, smallest table entry.
                diff = Math.Min(diff, GAUSS_TABLE_LEN - 1);
                // With diff 0 the result equals the previous frame; with diff 5 it is about 0.246
                // old plus 0.754 new.
                pFrameData[i] = (short)(g_usWeightTable[diff] * pLastFrameFlir[i] +
                     (1 - g_usWeightTable[diff]) * pusSrc[i]);
            }

            Array.Copy(pFrameData, 0, pusSrc, 0, pFrameData.Length);
            // The filtered frame, not the raw input, becomes the history, so smoothing accumulates
            // across frames.
            Array.Copy(pusSrc, 0, pLastFrameFlir, 0, pFrameData.Length);

        }

        private void CalcWeightTable(ref float[] pusWeightTable, int nTableLen, int nGaussStd)
        {
            double bc = 0.0;
            for (int i = 0; i < nTableLen; i++)
            {
                // Gaussian exponent -i²/(2σ²); for i=5, σ=5 this is -0.5, exp gives 0.607, the
                // next step 0.755, and the fifth power 0.246.
                bc = -i * i * 1.0 / (2 * nGaussStd * nGaussStd);
                weight[i] = Math.Exp(bc);
                weight[i] = (2 * weight[i]) / (1 + weight[i]);
                pusWeightTable[i] = (float)Math.Pow(weight[i], g_dTimeFilterWeight);
            }
            return;
        }
    }
}
