using System;
using System.Collections.Concurrent;
using System.Linq;
using Xunit;
using ZLib;

namespace Tests
{
    /// <summary>
    /// Not [Serializable]: only the default serializer carries it.
    /// </summary>
    public class Payload
    {
        public object Value;
        public object[] Items;
    }

    [Serializable]
    public class Note
    {
        public string Text;
    }

    public class SerializationTests
    {
        [Fact]
        public void DefaultSerializerCarriesCallerTypesWithTheirRuntimeTypes()
        {
            int port;
            var server = Net.StartServer(out port);
            server.DataRx += (id, o, rr) => o;
            var client = Net.Connect(port);
            try
            {
                var sent = new Payload { Value = new Note { Text = "n" }, Items = new object[] { 5, "x", 2.5 } };
                var back = Assert.IsType<Payload>(client.SendSync(sent));
                Assert.Equal("n", Assert.IsType<Note>(back.Value).Text);
                Assert.Equal(new[] { typeof(int), typeof(string), typeof(double) }, back.Items.Select(i => i.GetType()));
                Assert.Equal(new object[] { 5, "x", 2.5 }, back.Items);

                var copy = (Payload)BaseComm.DeSerializeToObject(BaseComm.SerilizeObject(sent));
                Assert.Equal(sent.Items, copy.Items);
                BaseComm.TestSerialization_Deserialiazation(sent);
            }
            finally
            {
                Net.Shutdown(server, client);
            }
        }

        [Fact]
        public void RegisteredSerializerTypeIsUsedByEveryChannel()
        {
            var made = new ConcurrentQueue<Type>();
            Action<BaseSerial> onCreated = s => made.Enqueue(s.GetType());
            BaseSerial.SerializerInstanceCreated += onCreated;
            int port;
            var server = Net.StartServer(out port);
            Client client = null;
            try
            {
                BaseComm.RegisterSerializerType(typeof(BinSerial));
                client = Net.Connect(port);
                Assert.Equal("reply:n", client.SendSync("n"));
                Assert.IsType<Note>(BaseComm.DeSerializeToObject(new BinSerial().Seriaize(new Note())));
                Assert.Throws<System.Runtime.Serialization.SerializationException>(() => BaseComm.SerilizeObject(new Payload()));
                Assert.Contains(typeof(BinSerial), made);
                Assert.DoesNotContain(typeof(JBSerializer), made);

                BaseComm.RegisterSerializerType(typeof(JBSerializer));
                Assert.IsType<Payload>(BaseComm.DeSerializeToObject(BaseComm.SerilizeObject(new Payload())));
                Assert.Contains(typeof(JBSerializer), made);
                Assert.ThrowsAny<Exception>(() => BaseComm.RegisterSerializerType(typeof(string)));
            }
            finally
            {
                BaseComm.RegisterSerializerType(typeof(JBSerializer));
                BaseSerial.SerializerInstanceCreated -= onCreated;
                if (client != null) Net.Shutdown(server, client);
                else server.Stop();
            }
        }
    }
}
