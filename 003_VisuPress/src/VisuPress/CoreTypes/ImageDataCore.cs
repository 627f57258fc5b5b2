using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Runtime.Serialization;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// A customer's personal image, kept as Base64 text with its format ("png", "jpeg", ...).
    /// AccountNumber ties it to the customer's master data.
    /// </summary>
    [DataContract]
    public class ImageDataCore
    {
        #region Properties

        [Key]
        [DataMember(Name = "AccountNumber")] public string AccountNumber { get; set; }

        [DataMember(Name = "Base64Image")] public string Base64Image { get; set; }

        [DataMember(Name = "ImageFormat")] public string ImageFormat { get; set; }

        /// <summary>
        /// The image bytes as read; not stored, Base64Image is.
        /// </summary>
        [NotMapped]
        public byte[] ImageBytes { get; set; }

        #endregion

        #region Constructors

        public ImageDataCore()
        {
        }

        /// <summary>
        /// Reads an image file; the format is taken from the file's extension.
        /// </summary>
        public ImageDataCore(string filePath)
        {
            SetImageBytes(File.ReadAllBytes(filePath), Path.GetExtension(filePath).TrimStart('.').ToLower());
        }

        /// <summary>
        /// Reads the whole stream from its start; the format is taken from the image's signature.
        /// An image whose format it can't tell throws a FormatException.
        /// </summary>
        public ImageDataCore(Stream stream)
        {
            if (stream.CanSeek) stream.Position = 0;
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                byte[] bytes = copy.ToArray();
                SetImageBytes(bytes, GetImageFormat(bytes) ?? throw new FormatException("The image format is unknown."));
            }
        }

        #endregion

        #region Methods

        public byte[] CreateImageBytesFromBase64()
        {
            if (string.IsNullOrEmpty(Base64Image)) return new byte[0];
            return Convert.FromBase64String(Base64Image);
        }

        public bool StoreAsImageFile(string filePath)
        {
            byte[] bytes = ImageBytes ?? CreateImageBytesFromBase64();
            if (bytes.Length == 0) return false;
            File.WriteAllBytes(filePath, bytes);
            return true;
        }

        /// <summary>
        /// Copies the image and its format into other; the key is left as it is.
        /// </summary>
        public void CopyTo(ImageDataCore other)
        {
            other.Base64Image = Base64Image;
            other.ImageFormat = ImageFormat;
            other.ImageBytes = ImageBytes;
        }

        private void SetImageBytes(byte[] bytes, string imageFormat)
        {
            ImageBytes = bytes;
            Base64Image = Convert.ToBase64String(bytes);
            ImageFormat = imageFormat;
        }

        private static string GetImageFormat(byte[] bytes)
        {
            if (bytes.Length >= 4 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G') return "png";
            if (bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xD8) return "jpeg";
            if (bytes.Length >= 4 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F' && bytes[3] == '8') return "gif";
            if (bytes.Length >= 2 && bytes[0] == 'B' && bytes[1] == 'M') return "bmp";
            return null;
        }

        #endregion
    }
}
