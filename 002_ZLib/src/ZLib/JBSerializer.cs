using System.IO;
using Hyperion;

namespace ZLib
{
    /// <summary>
    /// Default serializer of every channel. Hands the work to Hyperion, which writes the runtime
    /// type of each value, so objects come back with their own types (also inside object fields
    /// and object[]) and classes need not be [Serializable].
    /// </summary>
    public class JBSerializer : BaseSerial
    {
        private readonly Serializer serializer = new Serializer(new SerializerOptions(preserveObjectReferences: true));

        public override object Deserialize(Stream s)
        {
            return serializer.Deserialize(s);
        }

        public override object Deserialize(byte[] data)
        {
            return Deserialize(new MemoryStream(data));
        }

        public override void Seriaize(object graph, Stream s)
        {
            serializer.Serialize(graph, s);
        }

        public override byte[] Seriaize(object graph)
        {
            MemoryStream memoryStream = new MemoryStream();
            Seriaize(graph, memoryStream);
            return memoryStream.ToArray();
        }
    }
}
