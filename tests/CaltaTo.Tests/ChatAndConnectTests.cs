using CaltaTo.BLL;
using CaltaTo.Model;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>Member-state tabs as CommunicateViewModel.SetMemberStatus/CancelMemberStatus change them through MemberOperation.</summary>
    public class ChatAndConnectTests
    {
        [Fact]
        public void HandRaiseAndMuteStatusesSetAndClearTheirFlags()
        {
            var member = new Member { ID = "s1", Role = MemberRoles.Student };

            MemberOperation.SetStatus(member, MemberStatus.Raise);
            Assert.True(member.IsWaitMic);
            MemberOperation.SetStatus(member, MemberStatus.ShutupTab);
            Assert.True(member.IsShutup);
            Assert.Equal(MemberStatus.ShutupTab, member.Status);

            // Cancelling the raise clears its flag but keeps the later mute status.
            MemberOperation.CancelStatus(member, MemberStatus.Raise);
            Assert.False(member.IsWaitMic);
            Assert.Equal(MemberStatus.ShutupTab, member.Status);

            MemberOperation.CancelStatus(member, MemberStatus.TemporaryBanSpeech);
            Assert.False(member.IsShutup);
            MemberOperation.CancelStatus(member, MemberStatus.ShutupTab);
            Assert.Equal(MemberStatus.Normal, member.Status);
        }
    }
}
