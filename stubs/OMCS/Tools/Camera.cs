// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the camera list. No device is found.
using System.Collections.Generic;

namespace OMCS.Tools
{
    public class CameraInformation
    {
    }

    public static class Camera
    {
        /// <summary>
        /// 本机的摄像头；替身不枚举设备，返回空列表。
        /// </summary>
        public static List<CameraInformation> GetCameras()
        {
            return new List<CameraInformation>();
        }
    }
}
