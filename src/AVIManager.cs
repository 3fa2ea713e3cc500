/*
 * Writes a sequence of bitmaps into an AVI video file through the Windows AVIFile API wrapped by
 * Avi. ScopeStartAVI must run first: it opens the file and creates a video stream from the given
 * size and rate. It takes the stream format from the first bitmap and tries to wrap the stream in
 * a compressed one. ScopeAFrame then appends one bitmap per call, to the compressed stream if it
 * exists and otherwise to the raw one, numbering frames with countFrames. ScopeStop releases every
 * handle and ends the AVIFile session, and it also runs when start-up fails.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace ZENDENO.DataActivity
{
	/// <summary>
	/// AVIManager class - a .NET wrapper around AVIFile/AVIStreaming
	/// Handles writing through streaming
	/// </summary>
	public class AviManager
	{
		#region member variables
		/// <summary>
		/// Handle from AVIFileOpen; -1 means no file is open, which ScopeAFrame and ScopeStop both
		/// test.
		/// </summary>
		private int aviFile = -1;
        /// <summary>
        /// Index of the next frame to write; ScopeStop resets it to 0.
        /// </summary>
        public int countFrames = 0;
		public DateTime recordStartTime;
		protected IntPtr compressedStream = IntPtr.Zero;
		private IntPtr aviStream = IntPtr.Zero;
        private int m_ImgHeight;
        private int m_ImgWidth;
		/// <summary>
		/// Durations in seconds: 5 × 60 × 60 = 18000 here and 30 × 60 = 1800 below.
		/// </summary>
		public const int AFileRecordTime = 5 * 60 * 60;//5小时
		public const int AFileRecordTimeSecord = 30 * 60;//30分钟
		#endregion member variables

		#region constructor
		public AviManager()
		{
		}
		#endregion constructor

		#region avi routines	

		/// <summary>
		/// Scope the Avi Stream Start
		/// </summary>
		/// <returns>true = success</returns>
		public bool ScopeStartAVI(Bitmap firstBmp,string strRecordFile,int imgWidth, int imgHeight, int frameFreq)
		{
			bool bRet = true;
            m_ImgWidth = imgWidth;
            m_ImgHeight = imgHeight;
			int hr;
			Avi.AVIFileInit();
			hr = Avi.AVIFileOpen(ref aviFile, strRecordFile, Avi.OF_WRITE | Avi.OF_CREATE, 0);
			if (hr != Avi.AVIERR_OK)
			{
				bRet = false;
			}
			else
			{
				// fill in the header for the video stream....  
				Avi.AVISTREAMINFO strhdr = new Avi.AVISTREAMINFO();
				strhdr.fccType               = Avi.streamtypeVIDEO;// stream type
				strhdr.fccHandler            = 0;
				strhdr.dwFlags               = 0;
				strhdr.dwCaps                = 0;
				strhdr.wPriority             = 0;
				strhdr.wLanguage             = 0;
				// With dwScale fixed at 1 the stream rate dwRate/dwScale equals frameFreq frames
				// per second, so 25 gives 25/1 = 25 fps.
				strhdr.dwRate                    = frameFreq;
                strhdr.dwScale = 1;
                strhdr.dwQuality = 0;
                // Room for one frame at 3 bytes per pixel, e.g. 640 × 480 × 3 = 921600 bytes.
                strhdr.dwSuggestedBufferSize = m_ImgHeight * m_ImgWidth * 3;
				strhdr.dwStart               = 0;
				strhdr.dwInitialFrames       = 0;
				strhdr.dwSampleSize          = 0;
				strhdr.rcFrame.left          = 0;
				strhdr.rcFrame.top           = 0;
				strhdr.rcFrame.right         = (uint)m_ImgWidth;
				strhdr.rcFrame.bottom        = (uint)m_ImgHeight;
				strhdr.dwEditCount           = 0;
				strhdr.dwFormatChangeCount   = 0;
				strhdr.dwLength              = 0;
				hr = Avi.AVIFileCreateStream(aviFile, out aviStream, ref strhdr);
				if (hr != Avi.AVIERR_OK)
				{
					bRet = false;
				}
				else
				{
					// fill in the stream header....
					// fill in the video format...
					BitmapData bitmapData = firstBmp.LockBits(new Rectangle(0, 0, firstBmp.Width, firstBmp.Height), ImageLockMode.ReadOnly, firstBmp.PixelFormat);
					Avi.BITMAPINFOHEADER bmpInfoHeader = new Avi.BITMAPINFOHEADER();
					bmpInfoHeader.biSize       = Marshal.SizeOf(bmpInfoHeader);
					bmpInfoHeader.biWidth      = m_ImgWidth;
					bmpInfoHeader.biHeight     = m_ImgHeight;
					bmpInfoHeader.biPlanes     = 1;
					bmpInfoHeader.biBitCount   = ConvertPixelFormatToBitCount(firstBmp.PixelFormat);
                    // Size comes from the locked first bitmap, so row padding is included: a
                    // 24-bit bitmap 638 pixels wide has stride 1916, not 1914.
                    bmpInfoHeader.biSizeImage  = bitmapData.Stride*bitmapData.Height;
					firstBmp.UnlockBits(bitmapData);

					// The format goes on whichever stream frames will be written to, and falls
					// back to the uncompressed stream exactly as ScopeAFrame does.
					if (CreateCompressedStream()) // compression succeed
						hr = Avi.AVIStreamSetFormat(compressedStream, 0, ref bmpInfoHeader, bmpInfoHeader.biSize);
					else
						hr = Avi.AVIStreamSetFormat(aviStream, 0, ref bmpInfoHeader, bmpInfoHeader.biSize);

					if (hr != Avi.AVIERR_OK)
					{
						bRet = false;
					}
					recordStartTime = DateTime.Now;
				}
			}
			// A failed step releases whatever was already opened, including the AVIFileInit
			// session, before returning false.
			if (!bRet)
			{
				ScopeStop();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Convert pixel format to bit count
		/// </summary>
		/// <param name="format">pixel format</param>
		/// <returns>bit count</returns>
		/// <remarks>This is a conversion function introduced for compatibility with .NET 1.0 
		/// where Image.PixelFormat contained only a limited subset of supported formats.
		/// Since .NET 2.0 Image.PixelFormat can be used directly instead</remarks>
		private short ConvertPixelFormatToBitCount(PixelFormat format)
		{
			// Bit depth is read from the enum name: Format24bppRgb yields "24" at positions 6-7,
			// while Format8bppIndexed yields "8b", whose second character is not a digit, so only
			// "8" is parsed.
			string strPixel = format.ToString();
			if (strPixel.Substring(0, 6) != "Format")
				throw new Exception("Unknown pixel format: " + strPixel);
			
			strPixel = strPixel.Substring(6, 2);
			short numVal = 0;
			if (char.IsNumber(strPixel[1]))
				numVal = Int16.Parse(strPixel);
			else
				numVal = Int16.Parse(strPixel[0].ToString());
			return numVal;
		}

		/// <summary>
		/// compress video stream
		/// </summary>
		/// <returns>
		/// true = sucess
		/// false = failed
		/// </returns>
		private bool CreateCompressedStream()
		{
			// The compressed stream wraps aviStream, so data written to compressedStream is
			// encoded into the file's stream.
			Avi.AVICOMPRESSOPTIONS compOpts = new Avi.AVICOMPRESSOPTIONS();
			compOpts.fccType					= 0;
			compOpts.fccHandler				= 1147762296;
			compOpts.dwKeyFrameEvery			= 0;
			compOpts.dwQuality				= 10000;
			compOpts.dwFlags					= 8;
			compOpts.dwBytesPerSecond			= 0;
			compOpts.lpFormat					= IntPtr.Zero;
			compOpts.cbFormat					= 0;
			compOpts.lpParms					= IntPtr.Zero;
			compOpts.cbParms					= 4;
			compOpts.dwInterleaveEvery		= 0;

			int hr =  Avi.AVIMakeCompressedStream(out compressedStream, aviStream, ref compOpts, 0);
			if (hr != Avi.AVIERR_OK)
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// Append bitmaps to the stream
		/// </summary>
		/// <param name="bmp">Bitmap to append</param>
		public void ScopeAFrame(Bitmap bmp)
		{
			// By operator precedence this returns when both stream handles are zero or when no
			// file is open.
			if (compressedStream == IntPtr.Zero &&  aviStream == IntPtr.Zero || aviFile == -1)
				return;
			//记录的是反向图片，这里反转回来
			bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
			// lock the bitmap data to get the pointer...
			BitmapData bmData = bmp.LockBits(
				new Rectangle(0, 0, bmp.Width, bmp.Height),
				System.Drawing.Imaging.ImageLockMode.ReadOnly,
				bmp.PixelFormat);
			
			// Rotate180FlipX above is a vertical flip of the caller's bitmap in place; it makes
			// the top-down GDI+ rows match the bottom-up order that a positive biHeight declares.
			// Write errors are discarded and countFrames still advances.
			try
			{
				if (compressedStream != IntPtr.Zero)
				{
					Avi.AVIStreamWrite(compressedStream, countFrames, 1, bmData.Scan0, bmData.Stride * bmData.Height, 0, 0, 0);
				}
				else if (aviStream != IntPtr.Zero)
				{
					Avi.AVIStreamWrite(aviStream, countFrames, 1, bmData.Scan0, bmData.Stride * bmData.Height, 0, 0, 0);
				}
			}
			catch { }
			bmp.UnlockBits(bmData);
			countFrames++;
		}
		//---------------------------停止录像-----------------------
		public void ScopeStop()
		{
			// Handles are released only if set and then reset, so a repeat call skips them.
			// Streams go before their file, and AVIFileExit pairs with AVIFileInit.
			countFrames = 0;
            if (aviStream != IntPtr.Zero)
			{
				Avi.AVIStreamRelease(aviStream);
				aviStream = IntPtr.Zero;
			}
			if (compressedStream != IntPtr.Zero)
			{
				Avi.AVIStreamRelease(compressedStream);
				compressedStream = IntPtr.Zero;
			}
			if (aviFile != -1)
			{
				Avi.AVIFileRelease(aviFile);
				aviFile = -1;
			}
			Avi.AVIFileExit();
		}
		
		#endregion avi routines
	}
}
