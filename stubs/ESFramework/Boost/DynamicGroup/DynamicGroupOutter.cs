// Stand-in for ESFramework (the maker's closed library): dynamic groups, which the app sets up at start-up and never uses afterwards; they hold their settings and handle no information.
using ESFramework;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Rapid;

namespace ESFramework.Boost.DynamicGroup.Passive
{
    public class DynamicGroupOutter
    {
        public bool TryP2PWhenGroupmateConnected { get; set; }

        public IRapidPassiveEngine RapidPassiveEngine { get; set; }

        private string currentUserID;

        public void Initialize(string currentUserID)
        {
            this.currentUserID = currentUserID;
        }
    }

    public class DynamicGroupPassiveHandler : IIntegratedCustomizeHandler
    {
        private DynamicGroupOutter outter;

        public void Initialize(DynamicGroupOutter outter)
        {
            this.outter = outter;
        }

        public bool CanHandle(int informationType)
        {
            return false;
        }

        public void HandleInformation(string sourceUserID, ClientType clientType, int informationType, byte[] info)
        {
        }
    }
}
