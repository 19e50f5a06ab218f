/*
 * Creates TGroup groups from creator, ID, name, announcement, members and privacy, exposes a
 * message encryption key, and recognizes unit types.
 */
using System.Collections.Generic;

namespace TalkBase
{
    public interface ITalkBaseHelper<TGroup> : IUnitTypeRecognizer
    {
        TGroup DoCreateGroup(string creatorID, string groupID, string groupName, string announce, List<string> members, bool isPrivate);
        string Key4MessageEncrypt { get; }

    }
}
