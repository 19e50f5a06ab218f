using System.Collections.Generic;
using ESPlus.Serialization;
using EvteMex;
using Xunit;

namespace GaltaVex.Tests
{
    /// <summary>
    /// 用户的好友分组规则，以及分组在客户端与服务端之间传送后不变。
    /// </summary>
    public class ModelTests
    {
        [Fact]
        public void FriendCatalogs_MoveRenameRemove_SurviveSerialization()
        {
            ZaltaVex user = new ZaltaVex { UserID = "u1" };
            user.AddFriendCatalog("默认");
            user.AddFriend("u2", "同事");
            user.AddFriend("u3", "同事");
            user.MoveFriend("u3", "同事", "家人");
            user.MoveFriend("u2", "家人", "默认"); // u2 不在“家人”中：不动
            user.ChangeFriendCatalogName("家人", "亲人");
            user.RemoveFriendCatalog("同事");      // u2 移到第一个分组
            user.RemoveFriendCatalog("默认");      // 默认分组不能删除

            byte[] bytes = CompactPropertySerializer.Default.Serialize(user);
            ZaltaVex copy = CompactPropertySerializer.Default.Deserialize<ZaltaVex>(bytes, 0);

            Assert.Equal(new List<string> { "默认", "亲人" }, copy.GetFriendCatalogList());
            Assert.Equal("默认", copy.GetFriendCatalog("u2"));
            Assert.Equal("亲人", copy.GetFriendCatalog("u3"));
            Assert.Null(copy.GetFriendCatalog("u4"));
            Assert.True(copy.IsFriend("u3"));
        }
    }
}
