using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Pages.Dialog;
using CaltaTo.Utils;

using Microsoft.Win32;

using Sentry;
using Sentry.Protocol;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    /// <summary>
    /// 消息类型
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// 提示型
        /// </summary>
        Alert,
        /// <summary>
        /// 确认型
        /// </summary>
        Confirm,
        /// <summary>
        /// 烘烤型
        /// </summary>
        Toast,
        /// <summary>
        /// 覆盖型
        /// </summary>
        Cover,
        /// <summary>
        /// 发布测试
        /// </summary>
        ExamPublish,
        /// <summary>
        /// 发布口试
        /// </summary>
        OralExamPublish,
        /// <summary>
        /// 课件上传
        /// </summary>
        CoursewareUpload,
        /// <summary>
        /// 带文字消息的提示型
        /// </summary>
        AlertWithSubText,
        /// <summary>
        /// 可关闭的烘烤型弹窗
        /// </summary>
        CloseableToast,
        /// <summary>
        /// 视频关闭
        /// </summary>
        CloseVideoLink,
        /// <summary>
        /// Members have no explicit values, so each number follows position: Alert is 0,
        /// CloseVideoLink is 9 and this member is 10. New kinds belong at the end, because
        /// inserting or reordering earlier ones shifts the number of every later member.
        /// </summary>
        MultiExamPublish,

    }

}
