/*
 * Keeps one shared instance that records every destination ID seen in offline-message batches. For
 * each destination it also holds a request contract for fetching further offline messages.
 * AddOfflineMsg is fed each batch: it records the ID, then either stores a follow-up request built
 * from the batch or drops the pending request when the batch is finished or empty.
 * GetOfflineMessageContract looks up that pending request by ID.
 */
using ESBasic.ObjectManagement.Managers;
using EvteMex;
using System.Collections.Generic;
using System.Linq;
using TalkBase;
using System.Runtime.CompilerServices;

namespace GaltaVex.Helpers
{
    internal class OfflineMessageManager
    {
        /// <summary>
        /// Created on first access of Singleton, typed as object and cast back there.
        /// </summary>
        private static object singleton;

        /// <summary>
        /// 所有产生过离线消息的目标ID（包括发送和接收）
        /// </summary>
        public List<string> DestIDs;
        internal ObjectManager<string, GetOfflineMessageContract> GetOfflineMsgManager;

        public static OfflineMessageManager Singleton
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (singleton == null)
                {
                    singleton = new OfflineMessageManager();
                }
                return (OfflineMessageManager)singleton;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void AddOfflineMsg(OfflineMessageContract contract)
        {
            // The Contains check keeps DestIDs free of duplicates.
            bool flag = !DestIDs.Contains(contract.DestID);
            if (flag)
            {
                DestIDs.Add(contract.DestID);
            }
            if (!contract.Finished && contract.OfflineRecord.Any())
            {
                // The follow-up request starts from the GUID of this batch's first record and
                // carries the batch's StartTime.
                GetOfflineMessageContract value = new GetOfflineMessageContract(contract.DestID, contract.OfflineRecord[0].GUID, contract.StartTime);
                GetOfflineMsgManager.Add(contract.DestID, value);
            }
            else
            {
                // A finished or empty batch clears any pending request for this destination.
                GetOfflineMsgManager.Remove(contract.DestID);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal GetOfflineMessageContract GetOfflineMessageContract(string userID)
        {
            return GetOfflineMsgManager.Get(userID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OfflineMessageManager()
        {
            DestIDs = new List<string>();
            GetOfflineMsgManager = new ObjectManager<string, GetOfflineMessageContract>();
        }
    }
}
