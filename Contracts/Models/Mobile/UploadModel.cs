/*
 * Uploaded file record with a unique string id, a name, a content type, raw bytes, an extra string
 * Content, an ordering number and a deleted flag.
 */
using Common.Data;

namespace Contracts.Models.Mobile
{
    public class UploadModel : UniqueIdentityModel<string>
    {
         public string Type { get; set; }
        public string ContentType { get; set; }
        public byte[] Data { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Deleted { get; set; }
        public int Order { get; set; }
        public string Content { get; set; }
    }
}
