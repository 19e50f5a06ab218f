using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.CustomizeInfo.Passive;
using ESPlus.Rapid;
using ESFramework;
using System;
using ESPlus.Serialization;
using TalkBase.Client;
using System.Windows;
using EvteMex;

namespace GaltaVex
{
    //收到来自服务器的 '双向请求' 和 '单向通知' 的业务处理器
    class ClientBusinessHandler : ESPlus.Application.CustomizeInfo.IIntegratedCustomizeHandler
    {
        //判断是否能处理 '双向请求' 或 '单向通知'
        public bool CanHandle(int informationType)
        {
            // Only information types listed in EvteMex.BusinessInfoTypes reach this handler; it
            // declines all others.
            return EvteMex.BusinessInfoTypes.Contains(informationType);
        }

        //'接到单向通知' 的处理方法，sourceUserID: 发送者UserID 为空表示是系统消息，clientType: 发送者类型
        public void HandleInformation(String sourceUserID, ESFramework.ClientType clientType, int informationType, byte[] info)
        {
        }

        //'处理双向请求' 的处理方法，sourceUserID: 发送者UserID 为空表示是系统消息，clientType: 发送者类型
        public byte[] HandleQuery(String sourceUserID, ESFramework.ClientType clientType, int informationType, byte[] info)
        {
            // Every query gets a null reply; no information type is answered with data here.
            return null;
        }
    }
}
