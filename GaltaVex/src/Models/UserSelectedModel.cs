/*
 * Carries one person's ID, name and head image for a people-selection list. HeadImageSource
 * returns the same image object as HeadImage.
 */
namespace GaltaVex.Models
{
    /// <summary>
    /// 添加人员选择
    /// </summary>
    public class UserSelectedModel
    {
        #region 变量
        public string ID { get; set; }
        public string Name { get; set; }      
        public System.Windows.Media.ImageSource HeadImage { get; set; }
        #endregion

        #region 属性
        /// <summary>
        /// Returns the HeadImage object itself, so reassigning HeadImage changes what it returns,
        /// and no change event is raised.
        /// </summary>
        public System.Windows.Media.ImageSource HeadImageSource
        {
            get
            {
                return this.HeadImage;
            }
        }
        #endregion

        public UserSelectedModel(string _id,string _name,System.Windows.Media.ImageSource _headImg)
        {
            this.ID = _id;
            this.Name = _name;
            this.HeadImage = _headImg;
        }
    }
}
