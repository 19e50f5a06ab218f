/*
 * Caches user display names by user ID, filling a miss from the client's global user cache;
 * RemoveUserDisPlayName drops an entry so the next request reads the name again.
 */
using System.Runtime.CompilerServices;
using ESBasic.ObjectManagement.Managers;
using EvteMex;

namespace GaltaVex
{
    /// <summary>
    /// 用户昵称管理器
    /// </summary>
    internal class UserDisplayNameManager
    {
        private static ObjectManager<string, string> displayNameManager = new ObjectManager<string, string>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetDisplayNameSource(object id)
        {
            string displayName = UserDisplayNameManager.displayNameManager.Get((string)id);
            // Null or empty counts as a miss, so a user whose display name is empty is looked up,
            // and added again, on every call.
            bool flag = string.IsNullOrEmpty(displayName);
            if (flag)
            {
                ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser((string)id);
                displayName = (string)((TalkBase.UserBase)user).DisplayName;
                UserDisplayNameManager.displayNameManager.Add((string)id, displayName);
            }
            return displayName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RemoveUserDisPlayName(object id)
        {
            UserDisplayNameManager.displayNameManager.Remove((string)id);
        }
	}
}
