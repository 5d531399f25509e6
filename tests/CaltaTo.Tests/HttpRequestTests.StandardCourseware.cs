using System.Collections.Generic;
using System.Linq;
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaTo.Tests
{
    public partial class HttpRequestTests
    {
        [Fact]
        public void StandardCoursewarePagesAreReadAsTheCoursewareListBuildsThem()
        {
            server.Seed(RequestUrl.StandardCoursewarePages, JArray.Parse("[{pageId: 'sp-1', pageNo: 1, type: 'entry_test', publishStatus: '0', thumbnailUrl: 't1.png', pageData: '{\"paperId\":\"p-1\",\"index\":1}'}]"));
            StandardCoursewarePage page = Wait<List<StandardCoursewarePage>>(done => HttpRequest.getStandardCoursewarePages(done, err => done(null))).Single();
            Assert.Equal(("sp-1", 1, "entry_test", "t1.png"), (page.PageId, page.PageNo, page.Type, page.ThumbnailUrl));
        }
    }
}
