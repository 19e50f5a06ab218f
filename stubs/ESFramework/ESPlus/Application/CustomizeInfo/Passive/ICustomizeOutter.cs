// Stand-in for ESPlus (the maker's closed library): what a client sends as custom information.
namespace ESPlus.Application.CustomizeInfo.Passive
{
    public interface ICustomizeOutter
    {
        /// <summary>
        /// One-way message to the server.
        /// </summary>
        void Send(int informationType, byte[] info);

        /// <summary>
        /// One-way message to a user (kept by the server until the user's next logon if offline), or to the server when targetUserID is null or NetServer's user.
        /// </summary>
        void Send(string targetUserID, int informationType, byte[] info);

        /// <summary>
        /// Synchronous request to the server; returns the reply of the server's handler for the type.
        /// </summary>
        byte[] Query(int informationType, byte[] info);
    }
}
