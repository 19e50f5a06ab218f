// Stand-in for ESPlus (the maker's closed library): the handlers of the custom information a client receives.
using System.Collections.Generic;
using ESFramework;

namespace ESPlus.Application.CustomizeInfo
{
    public interface ICustomizeHandler
    {
        /// <summary>
        /// A one-way message; an empty sourceUserID means the server sent it.
        /// </summary>
        void HandleInformation(string sourceUserID, ClientType clientType, int informationType, byte[] info);
    }

    public interface IIntegratedCustomizeHandler : ICustomizeHandler
    {
        bool CanHandle(int informationType);
    }

    /// <summary>
    /// Hands each message to the first handler whose CanHandle is true.
    /// </summary>
    public class ComplexCustomizeHandler : ICustomizeHandler
    {
        private readonly IList<IIntegratedCustomizeHandler> handlers;

        public ComplexCustomizeHandler(IIntegratedCustomizeHandler[] handlers)
        {
            this.handlers = handlers;
        }

        public void HandleInformation(string sourceUserID, ClientType clientType, int informationType, byte[] info)
        {
            IIntegratedCustomizeHandler handler = this.Find(informationType);
            if (handler != null)
            {
                handler.HandleInformation(sourceUserID, clientType, informationType, info);
            }
        }


        private IIntegratedCustomizeHandler Find(int informationType)
        {
            foreach (IIntegratedCustomizeHandler handler in this.handlers)
            {
                if (handler.CanHandle(informationType))
                {
                    return handler;
                }
            }
            return null;
        }
    }
}
