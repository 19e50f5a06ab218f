using System;
using System.ComponentModel;
using EvteMex;

namespace GaltaVex.BackManagement
{
    /// <summary>
    /// 群管理列表的一行；属性改变时通知绑定的界面。
    /// </summary>
    public class Group : INotifyPropertyChanged
    {
        private string iD;
        private string groupName;
        private string createPenson;
        private DateTime createTime;
        private int member;
        private string groupNotice;
        private bool isSelect;
        private int count;

        public event PropertyChangedEventHandler PropertyChanged;

        public Group()
        {
            this.ID = string.Empty;
            this.GroupName = string.Empty;
            this.CreatePenson = string.Empty;
            this.GroupNotice = string.Empty;
        }

        /// <summary>
        /// count 为该行在本页中的序号。
        /// </summary>
        public Group(OrayGroup group, int count)
        {
            this.ID = group.ID;
            this.GroupName = group.Name;
            // 创建人显示其名称，缓存中没有该用户时显示其ID
            this.CreatePenson = App.ResourceCenter.ClientGlobalCache.GetUserName(group.CreatorID);
            this.CreateTime = group.CreateTime;
            this.Member = group.MemberCount;
            this.GroupNotice = group.Announce;
            this.id = count;
        }

        public string ID
        {
            get { return this.iD; }
            set
            {
                this.iD = value;
                this.OnChanged(new PropertyChangedEventArgs("ID"));
            }
        }

        public string GroupName
        {
            get { return this.groupName; }
            set
            {
                this.groupName = value;
                this.OnChanged(new PropertyChangedEventArgs("GroupName"));
            }
        }

        /// <summary>
        /// 创建人
        /// </summary>
        public string CreatePenson
        {
            get { return this.createPenson; }
            set
            {
                this.createPenson = value;
                this.OnChanged(new PropertyChangedEventArgs("CreatePenson"));
            }
        }

        public DateTime CreateTime
        {
            get { return this.createTime; }
            set
            {
                this.createTime = value;
                this.OnChanged(new PropertyChangedEventArgs("CreateTime"));
            }
        }

        /// <summary>
        /// 成员数
        /// </summary>
        public int Member
        {
            get { return this.member; }
            set
            {
                this.member = value;
                this.OnChanged(new PropertyChangedEventArgs("Member"));
            }
        }

        /// <summary>
        /// 群公告
        /// </summary>
        public string GroupNotice
        {
            get { return this.groupNotice; }
            set
            {
                this.groupNotice = value;
                this.OnChanged(new PropertyChangedEventArgs("GroupNotice"));
            }
        }

        /// <summary>
        /// 序号
        /// </summary>
        public int id
        {
            get { return this.count; }
            set
            {
                this.count = value;
                this.OnChanged(new PropertyChangedEventArgs("id"));
            }
        }

        public bool IsSelect
        {
            get { return this.isSelect; }
            set
            {
                this.isSelect = value;
                this.OnChanged(new PropertyChangedEventArgs("IsSelect"));
            }
        }

        protected void OnChanged(PropertyChangedEventArgs arg)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler == null)
            {
                return;
            }
            handler(this, arg);
        }
    }
}
