using System.Collections.Generic;

namespace EvnoVel
{
    /// <summary>
    /// Attachment object
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// public const
        /// </summary>
        public Attachment()
            : this(string.Empty, 0, false, 0)
        {

        }
        /// <summary>
        /// public const
        /// </summary>
        /// <param name="name"></param>
        /// <param name="size"></param>
        /// <param name="zipped"></param>
        public Attachment(string name, long size, bool zipped)
            : this(name, size, zipped, 0)
        {

        }
        /// <summary>
        /// public const with all options
        /// </summary>
        /// <param name="name"></param>
        /// <param name="size"></param>
        /// <param name="zipped"></param>
        /// <param name="compressedSize"></param>
        public Attachment(string name, long size, bool zipped, long compressedSize)
        {
            // The name is stored as given, so a null name stays null; the parameterless
            // constructor uses an empty string and zero sizes.
            this.FileName = name;
            this.Size = size;
            this.Zipped = zipped;
            // CompressedSize defaults to 0 through the shorter constructors, so those records sort
            // after any record with a positive compressed size.
            this.CompressedSize = compressedSize;
        }
        /// <summary>
        /// Define if the attachment is zipped or not
        /// true if it is zipped, false otherwise
        /// </summary>
        public bool Zipped { get; set; }
        /// <summary>
        /// Filename of attachment
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// compressed size of attachment
        /// </summary>
        public long CompressedSize { get; set; }
        /// <summary>
        /// size of attachment
        /// </summary>
        public long Size { get; set; }
    }
    /// <summary>
    /// Attachment comparing class
    /// </summary>
    public class AttachmentCompareClass : IComparer<Attachment>
    {
        /// <summary>
        /// Compare by compressedSize (order desc)
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        int IComparer<Attachment>.Compare(Attachment x, Attachment y)
        {

            int result = 0;
            // Larger compressed size returns -1 so it sorts first, giving descending order; Size,
            // Zipped and FileName never affect the order and equal compressed sizes compare as 0.
            if (x.CompressedSize > y.CompressedSize)
                result = -1;
            else if (x.CompressedSize < y.CompressedSize)
                result = 1;
            else
                result = 0;
            return result;
        }
    }
}
