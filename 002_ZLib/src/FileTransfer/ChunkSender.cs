using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using ZLib;
namespace FileTransfer
{
    /// <summary>
    /// Sends one queued file at a time on a background thread, chunk by chunk, each chunk sent
    /// synchronously and waited on before the next.
    /// </summary>
    class ChunkSender:IDisposable             // for sending multipart chunks
    {
        private int maxChunkSizeKB = 50; // default 50 KB/chunk
        private int chunkSizeBytes;
        private int totalChunks = 0;
        private ZLib.StreamContainer currentStream = null; // keeps the file description and content.
        private ZLib.ChunkDescriptor currentDescriptor = null;// contains file detailes, file size, chunk size, no of chunk, it is the same for each chunk, as it contains file specific info.
        /// <summary>
        /// Also woken by Enqueue and at the end of every file, so the loop picks up the next queued
        /// stream without waiting for the timeout.
        /// </summary>
        private AutoResetEvent chunkEvent = new AutoResetEvent(false);  // is set after each chunk, when the target responds. so that we can move to the next.

        //we need a waiting queue for the streams, so that if file pool fills up, we can wait and add them from the queue.

        private Queue<StreamContainer> pendingStreams = new Queue<StreamContainer>();   // holds the done file streams until other(s) file streams finished

        private DateTime lastChunkSent = new DateTime();  // last chunk sent. to be able to judge if it has timed out.
        byte[] buffer = null;
        DateTime transferStart;

        internal bool cancelRequested = false; // if set, the sending is interrupted, and the whole previous sequence is discarded, even the not yet sent chunks in the file pool !
        private Thread senderThread = null;   // responsible for sending the messages
        bool sendSignaled = false; Channel channel;
        bool disposed = false;

        ChunkReceiver receiver;
        bool transferring = false;

        


        /// <summary>
        /// Creates a multipart send client.
        /// </summary>
        /// <param name="channel"></param>
        public ChunkSender(Channel channel)
        {
            this.channel = channel; receiver = new ChunkReceiver(channel);
            senderThread = new Thread(SenderLoop);
            senderThread.IsBackground = true;
            senderThread.Start();
        }
        public ChunkContainerResponse ProcessChunk(ChunkContainer d)
        {
            return receiver.ProcessChunk(d);
        }

        /// <summary>
        /// sendSignaled makes sure only the first enqueue of a batch sets the event; it is cleared
        /// once the loop has taken a stream.
        /// </summary>
        public void Enqueue(StreamContainer d)
        {
            lock (this)
            {
                pendingStreams.Enqueue(d);
                if (!sendSignaled)
                {
                    sendSignaled = true;
                    chunkEvent.Set();
                }
            }
        }
        //The queue is locked only while a stream is taken out, not while it is sent, so an interrupt is never held up by a running file.

        private void SenderLoop()
        {
            while (!disposed)
            {
                try
                {
                    // Wakes at least every 2 s so queued streams are still found if a Set was
                    // consumed earlier.
                    bool signaled = chunkEvent.WaitOne(2000, false);

                    if (pendingStreams.Count == 0)
                    {
                        continue;
                    }
                    // On a timeout, a stream is started only if the last chunk began at least 5 s
                    // ago, so a running file is not overlapped by a woken loop.
                    if (!signaled)
                    {
                        TimeSpan ts = DateTime.Now - lastChunkSent;
                        if (ts.TotalSeconds < 5)
                            continue;
                    }

                    // Only one stream per wake; the Set at the end of SendChunks wakes the loop
                    // for the next one.
                    StreamContainer next;
                    lock (this) next = pendingStreams.Dequeue();
                    SendStream(next);
                    sendSignaled = false;
                }
                catch (Exception ex)
                {
                    channel.Add_AsyncMessage(MessageLevel.Error, "RDMultipart.LaunchSender(): " + ex.Message);
                }
            } 
        }

          /// <summary>
          /// Clears the queue but leaves cancelRequested set; SendStream clears it again when the
          /// next file starts.
          /// </summary>
          internal void AbortPending()  
         {    cancelRequested=true;
            ClearPending();
            sendSignaled = false ;
        }
          /// <summary>
          /// Raises the cancel flag, sleeps 100 ms so the sending loop can see it, then clears it.
          /// Because it is also called from inside SendChunks, the flag is false again afterwards;
          /// mustClose keeps the abort outcome there.
          /// </summary>
          public void ResetState()
        {
            cancelRequested = true;     // to signal sendandwait func that it is interrupted.
            Thread.Sleep(100);
            ClearPending();
            sendSignaled = false;
            transferring = false;
            cancelRequested = false;
        }

        /// <summary>
        /// Drops the queued files, closing their content streams.
        /// </summary>
        private void ClearPending()
        {
            lock (this)
            {
                foreach (StreamContainer s in pendingStreams)
                    if (s.ContentStream != null) s.ContentStream.Close();
                pendingStreams.Clear();
            }
        }

        internal void ReportProgress(TransferAction action, FileTransferStatus status, int percent, string fileName, TimeSpan remaining)
        {
            if (channel._ClientFileData != null)
                channel._ClientFileData(action, status, percent, fileName, remaining);
            channel.GetParent().OnFileTransferProgress(action,channel.ClientID , status, percent, fileName, remaining);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
          public bool IsTransferring()
          {
              return transferring;
          }


        /// <summary>
        /// When the sender thread gets a file stream, it chops it to peaces and sends them.
        /// </summary>
        /// <param name="d"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendStream(StreamContainer d)
        {
            try
            {

                if (d == null)
                {
                    channel.Add_AsyncMessage(MessageLevel.Error, "RDMultipart.SendStream(): The received StreamContainer was null !");
                    return;
                }
                maxChunkSizeKB = d.MaxChunkSizeKB;
                currentStream = d;
                cancelRequested = false;

                transferStart = DateTime.Now;


                // A KB is counted as 1000 bytes here. For example, 50 KB gives 50000-byte chunks,
                // and a 120000-byte file gives ceil(2.4) = 3 chunks, with the last one holding
                // 20000 bytes.
                chunkSizeBytes =maxChunkSizeKB*1000;
                totalChunks = (int)Math.Ceiling(((double)currentStream.ContentStream.Length) / chunkSizeBytes);
                //the last chunk will be smaller. the rest will be chunkMaxSize.
                if (totalChunks == 0)
                {
                    // For an empty file the chunk size becomes 0 and the buffer is zero length.
                    // The first read then returns 0, so only a single signal chunk is sent.
                    totalChunks = 1; chunkSizeBytes = (int)currentStream.ContentStream.Length;
                }

               
                buffer = new byte[chunkSizeBytes];
                ReportProgress(TransferAction.TX, FileTransferStatus.started, 0, currentStream.FileName, new TimeSpan(0));
                SendChunks();
            }
            catch (Exception ex)
            {
                channel.Add_AsyncMessage(MessageLevel.Error, "RDMultipart.SendStream : Can not send: " + ex.Message);
            }
        }

        ////////////////////////////////////////////////////////////////////
        // assumes currentStream has been correctly prepared

        [MethodImpl(MethodImplOptions.NoInlining)]
          private void SendChunks()
          {
              TimeSpan remaining = new TimeSpan(0);
              if (currentStream.ContentStream == null)
              {
                  channel.Add_AsyncMessage(MessageLevel.Error, "RDMultipart.SendChunks(): The stream container ContentStream is NULL !");
                  return;
              }
              transferring = true;
              bool signalOnly = false;
              bool mustClose = false;
              try
              {
                  for (int index = 0; true; index++)
                  {
                      // Stamped before every read, so the 5 s check in SenderLoop measures from
                      // the newest chunk.
                      lastChunkSent = DateTime.Now;  // must have this 
                      int bytesRead = currentStream.ContentStream.Read(buffer, 0, chunkSizeBytes);
                      if (bytesRead < 1)
                      {
                          if (index == 0)
                              signalOnly = true; // send only a signal (empty) chunk.
                          else
                              break;
                      }
                      ChunkContainer chunk = new ChunkContainer();
                      if (index == 0) // first chunk only. so that the Receiver will know expectations, when to end receiving etc...
                      {
                          chunk.FirstChunk = true;
                          chunk.Descriptor = new ChunkDescriptor();
                          chunk.Descriptor.DirName = currentStream.DirName;
                          // The descriptor carries the size in KB, not the byte count used
                          // locally.
                          chunk.Descriptor.ChunkSize = currentStream.MaxChunkSizeKB;
                          chunk.Descriptor.TotalChanks = totalChunks;
                          chunk.Descriptor.FileName = currentStream.FileName;
                          currentDescriptor = chunk.Descriptor;
                          currentDescriptor.Sender = currentStream.Sender;
                      }
                      chunk.Length = bytesRead;
                      // The same buffer is reused for every chunk; only the first Length bytes are
                      // valid.
                      chunk.FileData = buffer;
                      chunk.CurrentChunk = index;
                      remaining = ChunkReceiver.EstimateRemainingTime(transferStart, currentDescriptor.TotalChanks, chunk.CurrentChunk);
                   
                      try
                      {
                          // Once cancelled, the chunk becomes an abort marker with no data and
                          // index -1. This also sets mustClose further down, so it is the last
                          // chunk sent.
                          if (cancelRequested)
                          {
                              chunk.FileData = null;
                              chunk.CurrentChunk = -1;
                              chunk.Abort = true;
                          }

                          ChunkContainerResponse response = null;
                          int _retry = 0;
                          // Up to 5 attempts. If all of them fail, the transfer stops and is
                          // reported aborted, so no chunk is skipped.
                          while (_retry < 5)    // try  until communication with the receiver is retrieved
                          {
                              // SRC is applied only to real data chunks, never to the abort
                              // marker.
                              if (!cancelRequested)
                                  chunk.SRC();

                              response = (ChunkContainerResponse)channel.SendSync(chunk);
                              if (cancelRequested) break;
                              if (response.OK) break;
                              
                              channel.Add_AsyncMessage(MessageLevel.Error, "RDMultipart.SendChunks: Did not receive a response from the Receiver at chunk no: " + _retry.ToString());
                              _retry++;
                          }
                          if (!response.OK && !cancelRequested)
                              mustClose = true;
                          if (response.MustAbort)
                          {
                              mustClose = true;  // do not send anymore chunks, we gat an evil Abort signal from target !
                              channel.Add_AsyncMessage(MessageLevel.Warning, "RDMultipart.SendChunks(): We received Abort from target while sending a file. Closing sender ...  ");
                              ResetState();
                              break;
                          }

                          if (signalOnly)
                              break;   // do not send anymore chunks, it was a signal chunk

                          if (chunk.CurrentChunk == -1 && cancelRequested)
                          {
                              mustClose = true;  // somtehing went wrong, better close the channel !
                          }

                          if (mustClose)
                              break;
                      }
                      catch (Exception cc)
                      {
                          channel.Add_AsyncMessage(MessageLevel.Error, "RDMultipart.SendChunks: Exception while sending chunk: " + cc.Message);
                          mustClose = true;  // the chunk did not get through, so the file is not complete
                          break;
                      }

                      int progress = 0;
                      if (totalChunks != 0)
                      {
                          // Uses the index of the chunk just sent, counted from 0. With 3 chunks
                          // this reports 0, 33 and 66; the final complete report gives 100.
                          progress = (int)((index * 100) / (double)totalChunks);
                          if (progress > 100)
                              progress = 100;
                      }
                      if (progress < 0)
                          throw new Exception("RDMultipart.SendChunks: Unexpected exception while computing progress of file chunk sends ! ");

                      if (!cancelRequested)
                          ReportProgress(TransferAction.TX, FileTransferStatus.running, progress, currentStream.FileName, remaining);
                  }
              }
              catch (Exception ex)
              {
                  // Marks the transfer cancelled so the report after the finally block says
                  // aborted, following this failed report.
                  cancelRequested = true;
                  chunkEvent.Set();   // release the waiting operation (sending operation), so that it can end the file send.

                  channel.Add_AsyncMessage(MessageLevel.Error, "RDMultipart.SendChunks: Exception caught in send file loop: " + ex.Message);
                  ReportProgress(TransferAction.TX, FileTransferStatus.failed, 0, currentStream.FileName, TimeSpan.MinValue);
              }
              finally
              {
                  try
                  {
                      currentStream.ContentStream.Close();
                  }
                  catch (Exception closeEx)
                  {
                      channel.Add_AsyncMessage(MessageLevel.Error, "RDMultipart.SendChunks: Exception while closing file stream: " + closeEx.Message);
                  }
                  transferring = false;
              }
              // Wakes SenderLoop so the next queued stream starts at once.
              chunkEvent.Set();   // release the waiting operation (sending operation), so that it can end the file send.

              if (cancelRequested == true || mustClose == true)
              {
                  ReportProgress(TransferAction.TX, FileTransferStatus.aborted, 0, currentStream.FileName, remaining);
              }
              else
                  ReportProgress(TransferAction.TX, FileTransferStatus.complete, 100, currentStream.FileName, remaining);
              
          }
          /// <summary>
          /// Only stops the loop after its current wait, which can take up to 2 s; the thread is a
          /// background thread, so it does not keep the process alive.
          /// </summary>
          [MethodImpl(MethodImplOptions.NoInlining)]
          public void Dispose()
          { disposed = true; }

    }
}
