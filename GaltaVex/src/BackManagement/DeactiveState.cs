namespace GaltaVex.BackManagement
{
    /// <summary>
    /// 用户管理列表中的停用/冻结操作。Stop、Freeze 的描述与 UserState.StopUsing、UserState.Frozen 的描述相同，
    /// 以便与成员的状态文字比较。
    /// </summary>
    public enum DeactiveState
    {
        [ESBasic.EnumDescription("启用")]
        Normal,

        [ESBasic.EnumDescription("停用")]
        Stop,

        [ESBasic.EnumDescription("冻结")]
        Freeze,

        [ESBasic.EnumDescription("解冻")]
        Nofreeze
    }
}
