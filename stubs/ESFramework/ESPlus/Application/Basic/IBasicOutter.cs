// Stand-in for ESPlus (the maker's closed library): the engine's basic notices from the server.
using System.Collections.Generic;
using ESBasic;
using ESFramework;

namespace ESPlus.Application.Basic
{
    public interface IBasicOutter
    {
        /// <summary>
        /// The server put this user off line; the engine does not reconnect.
        /// </summary>
        event CbGeneric BeingKickedOut;

        /// <summary>
        /// The kinds of device this user is on line with.
        /// </summary>
        List<ClientType> GetMyOnlineDevice();
    }
}
