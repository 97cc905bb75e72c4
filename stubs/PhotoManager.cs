// Stand-in for the photo engine (the native JPEG/HEIC recompression core), which cannot be had.
// It recompresses nothing: a missing file counts as failed, a file that is not a JPEG as
// unsupported, and a JPEG is left as it is and counts as processed with nothing saved.
using System;
using System.IO;
using JALRIVIO.JpegMini.Common;

namespace JALRIVIO.JPEGmini.BL
{
    public class PhotoManager
    {
        public static string CoreJpegVersion => "none (stand-in)";

        public static string CoreHeicVersion => "none (stand-in)";

        public event Action<ProcessResult> ProcessingCompleted;

        public void ProcessPluginSinglePhoto(string path, bool removeMetadata, string resultPath)
        {
            var result = new ProcessResult();
            if (!File.Exists(path))
            {
                result.NumberOfFailedImages = 1;
            }
            else if (!IsJpeg(path))
            {
                result.NumberOfUnsupportedImages = 1;
            }
            else
            {
                result.ProcessSucceed = true;
            }

            ProcessingCompleted?.Invoke(result);
        }

        private static bool IsJpeg(string path)
        {
            var start = new byte[3];
            using (var file = File.OpenRead(path))
            {
                return file.Read(start, 0, 3) == 3 && start[0] == 0xFF && start[1] == 0xD8 && start[2] == 0xFF;
            }
        }
    }
}
