using System.IO;
using System.Xml.Serialization;

namespace norlenex.Util
{
    public static class XmlUtil
    {
        /// <summary>
        /// Deep copy through XmlSerializer: the copy holds what the serializer writes (public
        /// read/write members, subtypes named by XmlInclude) and shares nothing with the original.
        /// </summary>
        public static object Copy(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, obj);
                stream.Position = 0;
                return serializer.Deserialize(stream);
            }
        }
    }
}
