using System.IO;

namespace CaltaTo.Resources
{
    /// <summary>
    /// The sounds built into the program.
    /// </summary>
    public static class Resource
    {
        /// <summary>
        /// The class bell (Resources/RingForClass.wav), a new stream on each read.
        /// </summary>
        public static Stream RingForClass
        {
            get { return typeof(Resource).Assembly.GetManifestResourceStream("CaltaTo.Resources.RingForClass.wav"); }
        }
    }
}
