using System.Collections.Generic;
using CaltaTo.BLL;
using Xunit;

namespace CaltaTo.Tests
{
    /// <summary>The resource warning that MainViewModel shows and closes as the SDK reports the load.</summary>
    public class ResourceMonitorTests
    {
        [Fact]
        public void WarningShowsOnceWhenTheLoadIsHighAndHidesWhenItDrops()
        {
            var calls = new List<(bool show, string msg)>();
            ResourceMonitor.RegistWarning((show, msg) => calls.Add((show, msg)));
            ResourceMonitor.UpdateResourceInfo(0, 0);
            calls.Clear();

            ResourceMonitor.UpdateResourceInfo(95, 0);
            ResourceMonitor.UpdateResourceInfo(97, 0);
            ResourceMonitor.UpdateResourceInfo(89, 0);
            ResourceMonitor.UpdateResourceInfo(10, 92);

            Assert.Equal(3, calls.Count);
            Assert.True(calls[0].show);
            Assert.Contains("CPU", calls[0].msg);
            Assert.False(calls[1].show);
            Assert.True(calls[2].show);
            Assert.Contains("内存", calls[2].msg);
        }
    }
}
