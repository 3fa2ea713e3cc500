/*
 * Groups image size settings as mutable static fields: thumbnail, output card, infrared (Y16 and
 * IR), visible-light source, scaled and display sizes, plus a Sheild pair. Nothing here reads
 * them, and any code can change them at runtime.
 */
namespace ZENDENO.DataActivity
{
    public class StaticVaries
    {
        //缩略图分辨率
        public static int ThumbnailWidth = 128;
        public static int ThumbnailHeight = 96;

        public static int OutputCardWidth =720;
        public static int OutputCardHeight = 576;
        //Y16相机图像分辨率
        public static int Y16Width = 384;
        public static int Y16Height = 288;
        public static int IRWidth = 384;
        public static int IRHeight = 288;
        public static int IRShowWidth = 720;
        public static int IRShowHeight = 560;

        //可见光相机图像分辨率
        public static int VLSrcWidth = 1280;
        public static int VLSrcHeight = 960;
        public static int VLWidth = 720;
        public static int VLHeight = 576;

        /// <summary>
        /// The display size equals the 1280x960 source size, while VLWidth and VLHeight give the
        /// 720x576 size.
        /// </summary>
        public static int VLShowWidth = 1280;
        public static int VLShowHeight = 960;

        public static int SheildHeight = 576;
        public static int SheildWidth = 768;
    }
}
