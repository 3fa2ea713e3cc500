/*
 * Loads a pair of JPEG frames that sit beside a given file, one for infrared and one for visible
 * light. The names are built by cutting the path at its last dot and appending "-IR.jpg" or
 * "-VL.jpg". Each image is decoded from disk and a clone is kept. Every call first clears both
 * frames, so a failed or partial load leaves null frames instead of the previous images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;


namespace ZENDENO.DataActivity
{
    public class IRBasicData
    {
        private Bitmap _irFrameData;
        private Bitmap _vlFrameData;
        private Measure _IMeasure;
        private string _FilePath;

        public Bitmap IRFrameData
        {
            get
            {
                return this._irFrameData;
            }
        }
        public Bitmap VLFrameData
        {
            get
            {
                return this._vlFrameData;
            }
        }

        public Measure IMeasure
        {
            get
            {
                return this._IMeasure;
            }
        }

        public string FilePath
        {
            get
            {
                return this._FilePath;
            }
            set
            {
                this._FilePath = value;
            }
        }

        public IRBasicData()
        {
            this._irFrameData = null;
            this._vlFrameData = null;
        }

        public void LoadIRAPicture(String filePath)
        {
            this._FilePath = filePath;
            this._irFrameData = null;
            this._vlFrameData = null;
            // The names are built from the last dot, so "C:\cam\shot.dat" yields
            // "C:\cam\shot-IR.jpg" and "C:\cam\shot-VL.jpg".
            int indexOfPoint = filePath.LastIndexOf('.');
            String IRName = filePath.Remove(indexOfPoint) + "-IR.jpg";
            String VLName = filePath.Remove(indexOfPoint) + "-VL.jpg";

            // Both files must exist; if either is absent, nothing is loaded and both frames stay
            // null.
            if (!System.IO.File.Exists(IRName) || !System.IO.File.Exists(VLName))
                return;

            if (System.IO.File.Exists(IRName))
            {
                try
                {
                    // The clone is kept while the bitmap opened from the file is disposed at the
                    // end of the using block.
                    using (Bitmap irData = new Bitmap(IRName))
                        this._irFrameData = (Bitmap)irData.Clone();
                }
                catch (SystemException se)
                {
                    Console.WriteLine(se.ToString());
                    // A decode failure returns before the visible-light file is tried, so
                    // VLFrameData stays null.
                    return;
                }
            }

            if (System.IO.File.Exists(VLName))
            {
                try
                {
                    using (Bitmap vlData = new Bitmap(VLName))
                        this._vlFrameData = (Bitmap)vlData.Clone();
                }
                catch (SystemException se)
                {
                    Console.WriteLine(se.ToString());
                    // A failure here leaves the infrared frame loaded but the visible-light frame
                    // null.
                    return;
                }
            }
        }
    }

}
