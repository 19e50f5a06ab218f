/*
 * Maps a file name to a thumbnail picture. GetFileType reads the text after the last dot,
 * lowercases it and sorts it into a FileType category. GetFileIconBitmap turns that category into
 * one of the jpg files under Resources\Thumbnails next to the application and loads it. Both
 * methods catch every exception, so a failure comes back as FileType.None or a null Image instead
 * of being thrown.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace GaltaVex.Helpers
{
    public class FileHelper
    {

        /// <summary>
        /// Loads the thumbnail for the category of fileName and returns null when loading fails,
        /// for example when the jpg is missing. The caller owns the returned Image and is
        /// responsible for disposing it.
        /// </summary>
        public static Image GetFileIconBitmap(string fileName)
        {
            try
            {
                FileType fileType = GetFileType(fileName);
                string thumbnailFolder = @"Resources\Thumbnails\";
                // other.jpg is the fallback name. FileType.Exe has no case below, so it reaches
                // default and keeps this name.
                string iconFileName = "other.jpg";
                switch (fileType)
                {
                    case FileType.Txt:
                        iconFileName = "txt.jpg";
                        break;
                    case FileType.PPT:
                        iconFileName = "ppt.jpg";
                        break;
                    case FileType.Other:
                        iconFileName = "other.jpg";
                        break;
                    case FileType.Image:
                        iconFileName = "image.jpg";
                        break;
                    case FileType.Music:
                        iconFileName = "music.jpg";
                        break;
                    case FileType.Rar:
                        iconFileName = "rar.jpg";
                        break;
                    case FileType.Word:
                        iconFileName = "word.jpg";
                        break;
                    case FileType.None:
                        iconFileName = "word.jpg";
                        break;
                    case FileType.PDF:
                        iconFileName = "pdf.jpg";
                        break;
                    case FileType.Excel:
                        iconFileName = "excel.jpg";
                        break;
                    case FileType.Video:
                        iconFileName = "video.jpg";
                        break;
                    default:
                        break;
                }
                // The path is built from BaseDirectory plus the relative folder, so the lookup
                // depends on the folder holding the application, not on the current working
                // directory.
                return Image.FromFile(AppDomain.CurrentDomain.BaseDirectory + thumbnailFolder + iconFileName);
            }
            catch (Exception ee)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static FileType GetFileType(object fileName)
        {
            try
            {
                string name = (string)fileName;
                // LastIndexOf finds the last dot, so "Report.Final.DOCX" yields "docx" and maps to
                // Word. With no dot it returns -1, and adding 1 gives 0, so "README" becomes
                // "readme" and falls to Other.
                string extensionName = name.Substring(name.LastIndexOf('.') + 1).ToLower();
                switch (extensionName)
                {
                    case "txt":
                        return FileType.Txt;
                    case "xlsx":
                        return FileType.Excel;
                    case "doc":
                    case "docx":
                        return FileType.Word;
                    case "ppt":
                    case "pptx":
                        return FileType.PPT;
                    case "pdf":
                        return FileType.PDF;
                    case "rar":
                        return FileType.Rar;
                    case "exe":
                        return FileType.Exe;
                    case "gif":
                    case "jpg":
                    case "jpeg":
                    case "png":
                    case "bmp":
                        return FileType.Image;
                    case "mp3":
                    case "wma":
                    case "wav":
                        return FileType.Music;
                    case "mp4":
                    case "avi":
                    case "mov":
                    case "rmvb":
                    case "rm":
                    case "flv":
                    case "mpeg":
                    case "mpg":
                    case "mkv":
                        return FileType.Video;
                    // Any extension not listed above maps to Other. This includes the empty
                    // extension left by a trailing dot.
                    default:
                        return FileType.Other;
                }
            }
            catch (Exception ee)
            {
                return FileType.None;
            }
        }
    }
}
