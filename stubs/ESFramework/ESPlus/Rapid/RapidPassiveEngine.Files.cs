// Stand-in for ESPlus (the maker's closed library): the engine's file sender and receiver, fed by the file messages the server sends.
using ESPlus.Application.FileTransfering;
using ESPlus.Application.FileTransfering.Passive;

namespace ESPlus.Rapid
{
    public partial interface IRapidPassiveEngine
    {
        IFileOutter FileOutter { get; }
    }

    internal partial class RapidPassiveEngine
    {
        private FileOutter fileOutter;

        public IFileOutter FileOutter
        {
            get
            {
                lock (this.locker)
                {
                    if (this.fileOutter == null)
                    {
                        this.fileOutter = new FileOutter(this, () => this.currentUserID, action => this.dispatchQueue.Add(action));
                    }
                    return this.fileOutter;
                }
            }
        }

        /// <summary>
        /// True when the packet is a file message from the server; it is then handled on the dispatch thread, in order with the custom information.
        /// </summary>
        private bool HandleFilePacket(Packet packet)
        {
            if (packet.InformationType != FileInformationTypes.Request && packet.InformationType != FileInformationTypes.Response)
            {
                return false;
            }
            FileOutter outter = (FileOutter)this.FileOutter;
            FileMessage message = FileMessage.Parse(packet.Body);
            if (packet.InformationType == FileInformationTypes.Request)
            {
                this.dispatchQueue.Add(() => outter.OnRequest(message, packet.ClientType));
            }
            else
            {
                this.dispatchQueue.Add(() => outter.OnResponse(message));
            }
            return true;
        }
    }
}
