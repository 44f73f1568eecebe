using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Xunit;
using ZLib;

namespace Tests
{
    public class FileTransferTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "zlib-tests-" + Guid.NewGuid().ToString("N"));

        public FileTransferTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string MakeFile(string name, int size)
        {
            var data = new byte[size];
            new Random(size).NextBytes(data);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void FilesArriveWholeBothWaysWithProgress()
        {
            int port;
            var server = Net.StartServer(out port);
            server.FilesDirectory = Path.Combine(dir, "server");
            var serverEvents = new ConcurrentQueue<string>();
            server.FileInfo += (act, id, st, pct, name, left) => serverEvents.Enqueue(act + " " + st + " " + name);
            var client = Net.Connect(port);
            var clientEvents = new ConcurrentQueue<string>();
            client.FileInfo += (act, st, pct, name, left) => clientEvents.Enqueue(act + " " + st + " " + name);
            try
            {
                string big = MakeFile("big.bin", 150000);
                client.SendFile(big);
                Assert.True(Net.WaitFor(() => serverEvents.Contains("RX complete big.bin") && clientEvents.Contains("TX complete big.bin"), 15000));
                Assert.Equal(File.ReadAllBytes(big), File.ReadAllBytes(Path.Combine(dir, "server", "big.bin")));
                Assert.Equal(new[] { "TX started big.bin", "TX running big.bin", "TX complete big.bin" }, clientEvents.Distinct());
                Assert.Equal(new[] { "RX started big.bin", "RX running big.bin", "RX complete big.bin" }, serverEvents.Distinct());

                string empty = MakeFile("empty.bin", 0);
                client.SendFile(empty);
                Assert.True(Net.WaitFor(() => serverEvents.Contains("RX complete empty.bin"), 15000));
                Assert.Empty(File.ReadAllBytes(Path.Combine(dir, "server", "empty.bin")));

                client.GetChannel().LocFileNameGenCallBack = name => Path.Combine(dir, "got-" + name);
                server.SendFile(server.GetAllClientIDs()[0], big);
                Assert.True(Net.WaitFor(() => clientEvents.Contains("RX complete big.bin"), 15000));
                Assert.Equal(File.ReadAllBytes(big), File.ReadAllBytes(Path.Combine(dir, "got-big.bin")));
            }
            finally
            {
                Net.Shutdown(server, client);
            }
        }

        [Fact]
        public void ChunkWhoseCrcFailsIsSentAgain()
        {
            int port;
            var server = Net.StartServer(out port);
            server.FilesDirectory = Path.Combine(dir, "server");
            var relay = new Relay(port);
            bool spoiled = false;
            relay.Alter = oc =>
            {
                var chunk = oc.Obj as ChunkContainer;
                if (spoiled || chunk == null || chunk.CurrentChunk != 1) return false;
                chunk.FileData[0] ^= 0xFF;
                return spoiled = true;
            };
            // a chunk that arrives twice is taken once, and the chunks after it still fit
            bool repeated = false;
            relay.Repeat = oc =>
            {
                var chunk = oc.Obj as ChunkContainer;
                if (repeated || chunk == null || chunk.CurrentChunk != 1) return false;
                return repeated = relay.FromClient.OfType<ChunkContainer>().Count(c => c.CurrentChunk == 1) == 2;
            };
            var client = Net.Connect(relay.Port);
            bool complete = false;
            client.FileInfo += (act, st, pct, name, left) => complete |= st == FileTransferStatus.complete;
            try
            {
                string big = MakeFile("big.bin", 150000);
                client.SendFile(big);
                Assert.True(Net.WaitFor(() => complete, 15000));
                Assert.True(spoiled && repeated);
                Assert.Equal(2, relay.FromClient.OfType<ChunkContainer>().Count(c => c.CurrentChunk == 1));
                Assert.Equal(File.ReadAllBytes(big), File.ReadAllBytes(Path.Combine(dir, "server", "big.bin")));
            }
            finally
            {
                relay.Dispose();
                Net.Shutdown(server, client);
            }
        }

        /// <summary>
        /// A chunk that fails its check five times, or a receiver that stops answering, ends the
        /// transfer as aborted rather than complete.
        /// </summary>
        [Fact]
        public void TransferThatCannotGetThroughIsReportedAborted()
        {
            int port;
            var server = Net.StartServer(out port);
            server.FilesDirectory = Path.Combine(dir, "server");
            foreach (bool silent in new[] { false, true })
            {
                var relay = new Relay(port);
                relay.Alter = oc =>
                {
                    var chunk = oc.Obj as ChunkContainer;
                    if (chunk == null || chunk.CurrentChunk != 1) return false;
                    if (silent) relay.Paused = true;
                    else chunk.FileData[0] ^= 0xFF;
                    return !silent;
                };
                var client = Net.Connect(relay.Port);
                client.GetChannel().SyncTimeout = 500;
                var events = new ConcurrentQueue<FileTransferStatus>();
                client.FileInfo += (act, st, pct, name, left) => events.Enqueue(st);
                try
                {
                    client.SendFile(MakeFile("big.bin", 150000));
                    Assert.True(Net.WaitFor(() => events.Contains(FileTransferStatus.aborted) || events.Contains(FileTransferStatus.complete), 15000));
                    Assert.DoesNotContain(FileTransferStatus.complete, events);
                }
                finally
                {
                    relay.Paused = false;
                    relay.Dispose();
                    client.Close();
                }
            }
            Net.Shutdown(server);
        }

        [Fact]
        public void AbortFileTransferStopsItAndReportsAborted()
        {
            int port;
            var server = Net.StartServer(out port);
            server.FilesDirectory = Path.Combine(dir, "server");
            var serverEvents = new ConcurrentQueue<FileTransferStatus>();
            server.FileInfo += (act, id, st, pct, name, left) => serverEvents.Enqueue(st);
            var relay = new Relay(port);
            relay.Alter = oc => { if (oc.Obj is ChunkContainer) System.Threading.Thread.Sleep(100); return false; };
            var client = Net.Connect(relay.Port);
            var clientEvents = new ConcurrentQueue<FileTransferStatus>();
            client.FileInfo += (act, st, pct, name, left) => clientEvents.Enqueue(st);
            try
            {
                client.SendFile(MakeFile("big.bin", 1000000));
                Assert.True(Net.WaitFor(() => clientEvents.Contains(FileTransferStatus.running)));
                Assert.True(client.GetChannel().IsFileTransferringNow);
                client.GetChannel().AbortFileTransfer();
                Assert.True(Net.WaitFor(() => clientEvents.Contains(FileTransferStatus.aborted) && serverEvents.Contains(FileTransferStatus.aborted)));
                Assert.DoesNotContain(FileTransferStatus.complete, clientEvents);
                Assert.DoesNotContain(FileTransferStatus.complete, serverEvents);
                Assert.False(client.GetChannel().IsFileTransferringNow);
            }
            finally
            {
                relay.Dispose();
                Net.Shutdown(server, client);
            }
        }
    }
}
