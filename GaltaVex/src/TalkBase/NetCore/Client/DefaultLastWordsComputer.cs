/*
 * Builds the one-line preview text of a conversation's latest message. GetLastWords picks a
 * bracketed placeholder by message type, or rewrites plain text through ParseEmotionLastWord. That
 * method swaps each valid emotion code for a placeholder. For non-user units the preview gets a
 * speaker prefix. Any exception is logged, and the preview becomes an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalkBase.Client;

namespace TalkBase.NetCore.Client
{
    class DefaultLastWordsComputer<TUser, TGroup, TOrg> : ILastWordsComputer
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        private ResourceCenter<TUser, TGroup, TOrg> resourceCenter;
        /// <summary>
        /// Number of characters still to drop after an emotion code has been replaced.
        /// ParseEmotionLastWord sets it to 5 and counts it back down to zero.
        /// </summary>
        private int count = 0;

        public DefaultLastWordsComputer(ResourceCenter<TUser, TGroup, TOrg> center)
        {
            resourceCenter = center;
        }

        public string GetLastWords(IUnit unit)
        {
            // Declared outside the try so the catch block can reset it.
            string lastWords = null;
            try
            {
                // A null unit gives null, while a unit with no record gives an empty string.
                // Callers can tell the two apart.
                if (unit == null)
                {
                    return null;
                }

                if (unit.LastWordsRecord == null)
                {
                    return "";
                }

                string lastWordsColleaguename = String.Empty;
                lastWords = string.Empty;
                if (unit.LastWordsRecord.ChatMessageType == 0)
                {
                    if (unit.LastWordsRecord.IsSnapchat)
                    {
                        lastWords = "[阅后即焚]";
                    }
                    else
                    {
                        lastWords = ParseEmotionLastWord(unit.LastWordsRecord.ChatContentString);
                    }

                    // Backslashes are doubled only for type 0 text. Other types leave the text
                    // empty unless they are 1 to 4.
                    if (lastWords.Contains("\\"))
                    {
                        lastWords = lastWords.Replace("\\", @"\\");
                    }
                }
                else if (unit.LastWordsRecord.ChatMessageType == 1 || unit.LastWordsRecord.ChatMessageType == 2 || unit.LastWordsRecord.ChatMessageType == 3 || unit.LastWordsRecord.ChatMessageType == 4)
                {
                    if (unit.LastWordsRecord.ChatMessageType == 1)
                        lastWords = "[图片]";
                    else if (unit.LastWordsRecord.ChatMessageType == 2)
                        lastWords = "[文件]";
                    else if (unit.LastWordsRecord.ChatMessageType == 3)
                        lastWords = "[音频]";
                    else if (unit.LastWordsRecord.ChatMessageType == 4)
                        lastWords = "[视频]";
                }

                IUnit speakerUnit = resourceCenter.ClientGlobalCache.GetUnit(unit.LastWordsRecord.SpeakerID);

                // Units that are not users get a speaker prefix. The current user is shown as the
                // fixed label; anyone else gets the nickname from the group list. A missing
                // speaker unit throws here and ends up as an empty preview.
                if (!unit.IsUser)
                {
                    lastWordsColleaguename = GaltaVex.App.MainWindow.groupListBox.GetNickName(unit.ID, unit.LastWordsRecord.SpeakerID);

                    lastWords = string.Format("{0}: {1}", speakerUnit.ID == resourceCenter.CurrentUserID ? "我" : lastWordsColleaguename, lastWords);
                }

            }
            catch (Exception ex)
            {
                GaltaVex.GlobalResourceManager.WriteErrorLog(ex);
                lastWords = string.Empty;
            }

            return lastWords;
        }

        #region Private
        private string ParseEmotionLastWord(string content)
        {
            string newString = string.Empty;

            int i = 0;
            // Scans one character at a time, copying each one unless count says it belongs to a
            // code that was just replaced.
            while (i < content.Length)
            {
                char pie = content[i];
                bool isEmotion = false;

                // A code is a '#' with another '#' four places later. The index check keeps the
                // bounds safe at the end of the string.
                if (pie.ToString() == "#" && i + 4 < content.Length)
                {
                    char hash = content[i + 4];
                    isEmotion = hash.ToString() == "#";
                }

                if (isEmotion)
                {
                    string five = string.Format("{0}{1}{2}", content[i + 1], content[i + 2], content[i + 3]);

                    char[] five_cs = five.ToCharArray();

                    string emotionIndex = string.Empty;
                    // Walks the three inner characters from right to left and stops at the first
                    // '0'. Each step overwrites emotionIndex. For "#005#" it keeps "5" and stops
                    // at index 1, giving emotionNumber 6.
                    int j = 2;
                    while (j >= 0 && five_cs[j] != '0')
                    {
                        emotionIndex = five_cs[j].ToString();
                        j--;
                    }

                    if (string.IsNullOrEmpty(emotionIndex))
                    {
                        emotionIndex = "0";
                    }

                    List<char> reverseEmotionIndex = emotionIndex.ToList();
                    reverseEmotionIndex.Reverse();
                    emotionIndex = string.Empty;
                    foreach (char c in reverseEmotionIndex)
                    {
                        emotionIndex += c.ToString();
                    }

                    int parsedIndex;
                    // Text that is not numeric parses to 0 and is never replaced.
                    int emotionNumber = int.TryParse(emotionIndex, out parsedIndex) ? parsedIndex + 1 : 0;
                    if (emotionNumber > 0 && emotionNumber <= GaltaVex.GlobalResourceManager.EmotionList.Count)
                    {
                        newString += "[表情]";
                        // At 5, the '#' at i and the four characters after it are each skipped
                        // once. Copying resumes at i+5.
                        count = 5;
                    }
                }

                if (count != 0)
                {
                    count--;
                }
                else
                {
                    newString += content[i];
                }
                i++;
            }

            return newString;
        }
        #endregion

    }
}
