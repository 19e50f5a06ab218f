/*
 * Chat-box contract for an image message. The record constructor and Build4Record both copy a
 * stored ChatMessageRecord's ID, speaker, audience and time, set the type to Img, and keep the
 * given image with its pixel size. The parameterless constructor leaves the image fields for the
 * caller to set.
 */
using Telrorix.ChatRendering;
using System;

namespace GaltaVex
{
    /// <summary>
    /// 图片聊天框的契约
    /// </summary>
    public class ImageChatContract : BaseChatContract
    {
        /// <summary>
        /// 聊天的图片
        /// </summary>
        public System.Windows.Media.ImageSource ImageSource { get; set; }

        public System.Drawing.Size ImgSize { get; set; }


        public ImageChatContract()
        {
        }

        /// <summary>
        /// 历史记录中的一张图片，imageSource 是从记录的文件读出的图片
        /// </summary>
        public ImageChatContract(TalkBase.ChatMessageRecord record, System.Windows.Media.ImageSource imageSource)
        {
            this.Guid = record.GUID;
            this.SpeakerID = record.SpeakerID;
            this.ListenerID = record.AudienceID;
            this.MessageTime = record.OccureTime;
            this.ChatMessageType = ChatMessageType.Img;
            this.ImageSource = imageSource;
            // Width and Height are doubles, and the cast truncates them, so a 120.7 by 80.2 image
            // gives Size(120, 80).
            this.ImgSize = new System.Drawing.Size((int)imageSource.Width, (int)imageSource.Height);
        }

        /// <summary>
        /// 用ChatMessageRecord来构建的聊天收据
        /// </summary>
        public static ImageChatContract Build4Record(TalkBase.ChatMessageRecord record, System.Windows.Media.ImageSource imageSource)
        {
            // Produces the same contract as the two-argument constructor, by setting properties on
            // an empty instance.
            ImageChatContract result = new ImageChatContract();
            result.Guid = record.GUID;
            result.SpeakerID = record.SpeakerID;
            result.ListenerID = record.AudienceID;
            result.MessageTime = record.OccureTime;
            result.ChatMessageType = ChatMessageType.Img;

            result.ImageSource = imageSource;
            result.ImgSize = new System.Drawing.Size(((int)(imageSource).Width), ((int)(imageSource).Height));
            return result;
        }
    }
}
