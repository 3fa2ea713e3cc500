/*
 * Holds a visible-light bitmap with the time the object was created.
 */
using System;
using System.Drawing;
namespace ZENDENO.DataActivity
{
    public class VLTraceData
    {
        public Bitmap vlbitmap;
        public DateTime datatime = DateTime.Now;
    }
}
