using System.Text;

namespace CaltaTo.BLL
{
    public static partial class TypeExtension
    {
        /// <summary>Text of a string that TICWrapper hands back as the SDK's UTF-8 bytes.</summary>
        public static string ToContentString(this byte[] content)
        {
            return content == null ? null : Encoding.UTF8.GetString(content);
        }
    }
}
