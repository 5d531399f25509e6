using CaltaTo.Model;
using CaltaTo.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>The signed chat message: what SendMsg sends and OnTICRecvGroupTextMessage checks and reads.</summary>
    public class ChatSignTests
    {
        [Fact]
        public void SentMessagePassesTheReceiversCheckAndReadsBack()
        {
            string sent = StringHelper.GetSendMsg("王老师", "2024-05-01T10:00:00 开始", 3, "2001", "all", "all", "salt");

            Assert.True(MessageChecker.CheckMessageSign(sent, "2001" + "salt"));
            var recv = JsonConverter.Deserialize<RecvGroupTextMessage>(sent);
            Assert.Equal(3, recv.type);
            Assert.Equal("王老师", recv.nickName);
            Assert.Equal("2024-05-01T10:00:00 开始", recv.msg);
        }

        [Theory]
        [InlineData("tamper")]
        [InlineData("unsigned")]
        [InlineData("not json")]
        public void ChangedUnsignedOrUnreadableMessagesFail(string kind)
        {
            var message = JObject.Parse(StringHelper.GetSendMsg("王老师", "你好", 3, "2001", "all", "all", "salt"));
            string raw;
            if (kind == "tamper")
            {
                message["msg"] = "再见";
                raw = message.ToString();
            }
            else if (kind == "unsigned")
            {
                message.Remove("sign");
                raw = message.ToString();
            }
            else
            {
                raw = "你好";
            }

            Assert.False(MessageChecker.CheckMessageSign(raw, "2001salt"));
        }
    }
}
