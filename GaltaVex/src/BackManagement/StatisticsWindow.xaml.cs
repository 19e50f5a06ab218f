/*
 * Defines a row model for a user-management list, built from a ZaltaVex record plus a running row
 * number. Its properties raise PropertyChanged when set, so a bound view refreshes its cells when
 * they change. The constructor that takes a record turns the user's state into descriptive text.
 * It then fills OperationStop and OperationFreeze with the label of the action that would reverse
 * or apply that state.
 */
using System.Windows;
using System.ComponentModel;
using EvteMex;
using LibVLCSharp.WPF;
using Newtonsoft.Json;
using GaltaVex.BackManagement;
using TalkBase;
/********************************************************************
	界面功能:   用户管理界面
*********************************************************************/
namespace GaltaVex.BackManagement
{
    /// <summary>
    /// Each property setter stores its value and raises PropertyChanged with the property's own
    /// name, so that string must match the property name for a binding to pick up the change.
    /// </summary>
    public class Member : INotifyPropertyChanged
    {
        private string iD;
        public string ID
        {
            get { return iD; }
            set
            {
                iD = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ID"));
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }
        private string operationStop;
        public string OperationStop
        {
            get { return operationStop; }
            set
            {
                operationStop = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("OperationStop"));
            }
        }
        private string operationFreeze;
        public string OperationFreeze
        {
            get { return operationFreeze; }
            set
            {
                operationFreeze = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("OperationFreeze"));
            }
        }
        private string department;
        public string Department
        {
            get
            {
                return department;
            }
            set
            {
                department = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Department"));
            }
        }
        private string phone;
        public string Phone
        {
            get
            {
                return phone;
            }
            set
            {
                phone = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Phone"));
            }
        }
        private string position;
        public string Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Position"));
            }
        }
        private string state;
        public string State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("State"));
            }
        }
        /// <summary>
        /// Unlike the other properties, this setter raises no PropertyChanged, so the value is only
        /// read when the view first binds it.
        /// </summary>
        private string createTime;
        public string CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds a placeholder row with no ID, a fixed display name and empty text fields, showing
        /// the description text of UserStatus.OffLine as its state.
        /// </summary>
        public Member()
        {

            this.ID = string.Empty;
            this.Name = "陌生人";
            this.Department = string.Empty;
            this.Phone = "";
            this.Position = "";
            this.OperationStop = string.Empty;
            this.OperationFreeze = string.Empty;
            this.CreateTime = string.Empty;
            this.State = ESBasic.EnumDescription.GetFieldText(UserStatus.OffLine);
        }

        /// <summary>
        /// The count argument becomes the row number exposed by id, which is separate from the
        /// string ID taken from the record.
        /// </summary>
        public Member(ZaltaVex oray, int count)
        {
            this.ID = oray.ID;
            this.Name = oray.Name;
            // Department shows the organization's full name resolved from the shared client cache,
            // not the raw OrgID.
            this.Department = App.ResourceCenter.ClientGlobalCache.OrganizationManager.GetOrgFullName(oray.OrgID);
            this.Phone = oray.Phone;
            this.position = oray.Position;
            this.State = ESBasic.EnumDescription.GetFieldText(oray.UserState);
            // The creation time is stored as formatted text, for example year, month, day then
            // 24-hour hour and minute.
            CreateTime = oray.CreateTime.ToString("yyyy/MM/dd HH:mm");
            this.id = count;
            // State holds description text, so it is compared with the description text of
            // DeactiveState values rather than with enum values. A user whose state text matches
            // Stop gets the Normal label (the undo action); any other state gets the Stop label.
            if (this.State == ESBasic.EnumDescription.GetFieldText(DeactiveState.Stop))
                this.operationStop = ESBasic.EnumDescription.GetFieldText(DeactiveState.Normal);
            else
                this.operationStop = ESBasic.EnumDescription.GetFieldText(DeactiveState.Stop);
            // The freeze column follows the same rule: a state matching Freeze gets the Nofreeze
            // label, and anything else gets the Freeze label.
            if (this.State == ESBasic.EnumDescription.GetFieldText(DeactiveState.Freeze))
                this.operationFreeze = ESBasic.EnumDescription.GetFieldText(DeactiveState.Nofreeze);
            else
                this.operationFreeze = ESBasic.EnumDescription.GetFieldText(DeactiveState.Freeze);
        }

        /// <summary>
        /// Row number backed by the count field; the notification uses the lower-case name "id", so
        /// bindings must use that exact name.
        /// </summary>
        public int id
        {
            get { return count; }
            set
            {
                count = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("id"));
            }
        }

        /// <summary>
        /// isSelect backs the selection flag, which is raised through OnChanged rather than inline
        /// like the other properties.
        /// </summary>
        private bool isSelect;
        private int count;
        public bool IsSelect
        {
            get { return isSelect; }
            set
            {
                isSelect = value;
                OnChanged(new PropertyChangedEventArgs("IsSelect"));
            }
        }

        /// <summary>
        /// Copies the event delegate into a local before the null check, so a handler removed
        /// between the check and the call cannot leave a null to invoke.
        /// </summary>
        protected void OnChanged(PropertyChangedEventArgs arg)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;
            handler(this, arg);
        }

    }
}
