using System;
using System.Collections.Concurrent;
using CaltaTo.Utils;
using Launcher;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>The launch link and the launcher pipe.</summary>
    public class FoundationTests
    {
        [Fact]
        public void LaunchLinkFillsTheArgumentsAndTheSavedOnesOverrideThem()
        {
            // Args is static and shared by every test in the process, so it is emptied first to
            // keep values from earlier runs out.
            Argument.Args.Clear();
            // The token a%2Bb= must come back as a+b=. The %2B stays a plus rather than turning
            // into a space, and the trailing '=' is kept in the value.
            Argument.SetParameter("caltato://live?Operation=login&role=TEACHER&userName=%E8%80%81%E5%B8%88&roomId=2001&token=a%2Bb=");

            Assert.Equal("login", Argument.Args["Operation"] as string);
            Assert.Equal("老师", (string)Argument.Args["userName"]);
            Assert.Equal("a+b=", (string)Argument.Args["token"]);

            // App then merges the arguments that were saved in the ini before an update.
            Argument.DeserializeArgs("{\"roomId\":\"3003\"}");
            // The link set roomId to 2001 and the merged JSON replaces it with 3003. Operation is
            // absent from the JSON, so it keeps its value from the link.
            Assert.Equal("3003", (string)Argument.Args["roomId"]);
            Assert.Equal("login", (string)Argument.Args["Operation"]);
        }

        [Fact]
        public void PipeMessagesPassBothWaysBetweenClientAndLauncher()
        {
            // A new GUID each run keeps this pipe from meeting one left open by another test or
            // run.
            var pipeName = "CaltaToTest" + Guid.NewGuid();
            // The blocking collections let the test thread wait, with a timeout, for messages that
            // arrive on the pipe's own threads.
            var atLauncher = new BlockingCollection<string>();
            var atClient = new BlockingCollection<string>();
            var launcher = new LauncherServer(pipeName);
            launcher.Received += atLauncher.Add;
            launcher.Start();
            PipeInfo.LivingRoomClient = new PipeClent(pipeName, atClient.Add);

            // One call sends two messages, and they must arrive in this order: ShowWindow, then
            // HideCover.
            ProcessManager.SendLauncherMsg();
            Assert.True(atLauncher.TryTake(out var first, TimeSpan.FromSeconds(10)));
            Assert.True(atLauncher.TryTake(out var second, TimeSpan.FromSeconds(10)));
            Assert.Equal("ShowWindow", JsonConverter.Deserialize<PipeMessage>(first).Action);
            Assert.Equal("HideCover", JsonConverter.Deserialize<PipeMessage>(second).Action);

            Assert.True(launcher.Send(JsonConverter.Serialize(new PipeMessage { Moudle = "LoginViewModel", Action = "ShowHint", MsgData = "来自启动器" })));
            Assert.True(atClient.TryTake(out var reply, TimeSpan.FromSeconds(10)));
            var message = JsonConverter.Deserialize<PipeMessage>(reply);
            Assert.Equal("LoginViewModel", message.Moudle);
            Assert.Equal("来自启动器", message.MsgData);
        }
    }
}
