// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the channel quality display of a call.
// The app creates it in code and never puts it into a window; it reports nothing.
namespace OMCS.Boost.Controls
{
    public class ChannelQualityDisplayer
    {
        private string destUserID;

        public bool Visible { get; set; }

        /// <summary>
        /// 指定要显示其通道质量的对方；替身不测量通道。
        /// </summary>
        public void Initialize(string destUserID)
        {
            this.destUserID = destUserID;
        }
    }
}
