using System.Collections.Generic;

namespace CaltaTo.BLL
{
    /// <summary>A backend answer typed for callers that read its fields by name.</summary>
    public class HttpResult<T>
    {
        public T result { get; set; }
    }

    /// <summary>HttpRequest.getHandUpShutUp's answer: the muted members.</summary>
    public class HandUpShutUpList
    {
        public List<ShutUpUser> shutUpUsers { get; set; }
    }

    public class ShutUpUser
    {
        public string userId { get; set; }
        public string userName { get; set; }
        public string plat { get; set; }
        public int containsTag { get; set; }
        public ZxUserInfo zxUserInfo { get; set; } = new ZxUserInfo();
    }

    public class ZxUserInfo
    {
        public List<string> bindUserIds { get; set; }
    }
}
