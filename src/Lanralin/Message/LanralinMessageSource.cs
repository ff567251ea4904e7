using System;
using System.Drawing;
using System.IO;

namespace Lanralin.Message
{
    /// <summary>
    /// A source of messages (an RSS feed, an info page, ...) as the message service knows it.
    /// </summary>
    public class LanralinMessageSource
    {
        private Image m_Image;

        protected LanralinMessageSource()
        {
        }

        public LanralinMessageSource(LanralinMessageType messageType, int id, string caption, string url, bool isDefault, byte[] imageData)
        {
            MessageType = messageType;
            Id = id;
            Caption = caption;
            Url = url;
            IsDefault = isDefault;
            ImageData = imageData;
        }

        public LanralinMessageType MessageType { get; protected set; }

        public int Id { get; protected set; }

        public string Caption { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// A source every user gets from the service; users cannot edit or delete it.
        /// </summary>
        public bool IsDefault { get; protected set; }

        /// <summary>
        /// The source's picture as image file bytes; null when it has none.
        /// </summary>
        public byte[] ImageData { get; protected set; }

        /// <summary>
        /// The picture made from ImageData; null when there is none or it is not an image.
        /// </summary>
        public Image Image
        {
            get
            {
                if (m_Image == null && ImageData != null && ImageData.Length > 0)
                {
                    try
                    {
                        using (MemoryStream ms = new MemoryStream(ImageData))
                        using (Image img = Image.FromStream(ms))
                        {
                            m_Image = new Bitmap(img);
                        }
                    }
                    catch (ArgumentException)
                    {
                        ImageData = null;
                    }
                }
                return m_Image;
            }
        }
    }
}
