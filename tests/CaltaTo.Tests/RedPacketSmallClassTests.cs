using System.Collections.Generic;
using CaltaTo.Pages;
using Xunit;

namespace CaltaTo.Tests
{
    public class RedPacketSmallClassTests
    {
        [Fact]
        public void SelectingAClassNotifiesTheBindingOnce()
        {
            var item = new RedPacketSmallClass();
            var changed = new List<string>();
            item.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            item.IsClassSelected = true;
            item.IsClassSelected = true;

            Assert.True(item.IsClassSelected);
            Assert.Contains("IsClassSelected", changed);
            Assert.DoesNotContain("", changed);
            int before = changed.Count;
            item.IsClassSelected = true;
            Assert.Equal(before, changed.Count);
        }
    }
}
