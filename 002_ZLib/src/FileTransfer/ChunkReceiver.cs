/*
 * Writes incoming file chunks to a local file and returns a ChunkContainerResponse telling the
 * sender whether each chunk was accepted. Each chunk is checked in a fixed order: cancel request,
 * sender abort, SRC_OK, sequence number, first-chunk setup, trailer, write, completion. The first
 * chunk opens the stream and stores the descriptor that later chunks rely on. Chunk -1 or the
 * chunk numbered TotalChanks-1 closes the file. Progress goes out through ReportProgress with a
 * remaining-time figure from EstimateRemainingTime.
 */
using System;
using System.Net.Sockets;




namespace FileTransfer
{
/// <summary>
/// One instance holds the state of one incoming file at a time, so chunks of two files must not be
/// interleaved on it.
/// </summary>
class ChunkReceiver
{
	/// <summary>
	/// Set at construction and again on each first chunk; it is the base for the remaining-time
	/// estimate.
	/// </summary>
	private DateTime StartTime;
	/// <summary>
	/// Chunks accepted since the first chunk, compared with CurrentChunk to detect gaps.
	/// </summary>
	private int chunksReceived = 0;

	/// <summary>
	/// Both are set only by a first chunk; every later chunk assumes they are already present.
	/// </summary>
	private ZLib.StreamContainer _StreamContainer = null;
	private ZLib.ChunkDescriptor _ChunkDescriptor = null;

	private ZLib.Channel _Channel = null;
	public ChunkReceiver(ZLib.Channel ch)
	{
		StartTime = DateTime.Now;
		_Channel = ch;
    }


	private string GenerateLocalName(string dname)
	{
		return _Channel.GenerateLocalFileName(dname);
	}

	public ZLib.ChunkContainerResponse ProcessChunk(ZLib.ChunkContainer cont)
	{
		ZLib.ChunkContainerResponse Res = new ZLib.ChunkContainerResponse();
		try
		{

			// A cancel flag left over from an earlier transfer is cleared here, so it cannot abort
			// a new file.
			if(cont.FirstChunk)
			{
				_Channel.GetFileTransfer().cancelRequested = false;
			}

			// A local cancel closes the partial file and sets MustAbort so the sender stops; a
			// sender abort below only closes.
			if(_Channel.GetFileTransfer().cancelRequested)
			{
				_Channel.GetFileTransfer().AbortPending();
				_Channel.GetFileTransfer().ReportProgress(ZLib.TransferAction.RX,ZLib.FileTransferStatus.aborted,0,_StreamContainer.FileName,new TimeSpan(0));
			    chunksReceived = 0;
				try{
					_StreamContainer.ContentStream.Close();
				}
				catch(Exception e)
				{
					_Channel.Add_AsyncMessage(ZLib.MessageLevel.Warning,"Receiver" + e.Message);
				}
				Res.OK = true;
				Res.MustAbort = true;
				return Res;
			}

			if(cont.Abort)
			{
				Res.OK = true;
				_Channel.GetFileTransfer().ReportProgress(ZLib.TransferAction.RX,ZLib.FileTransferStatus.aborted,0,_StreamContainer.FileName,new TimeSpan(0));
				chunksReceived = 0;
				try{
					_StreamContainer.ContentStream.Close();
				}
				catch(Exception e)
				{
					_Channel.Add_AsyncMessage(ZLib.MessageLevel.Warning,"Receiver" + e.Message);
				}
				return Res;
			}

		        Res.OK = true;
			if(cont.FirstChunk == true)
			{
			    chunksReceived = 0;
			}
			// A chunk failing SRC_OK is refused with OK false before it is counted, so the
			// sequence count stays the same.
			if(cont.SRC_OK() == false)
			{
				Res.OK = false;
				return Res;
			}

		       	Res.OK = true;
			// Counts chunks since the first one; chunks 0 and -1 are not checked, so chunk n must
			// arrive as the n-th after chunk 0. A chunk out of sequence is not counted.
			chunksReceived++;
			if(cont.CurrentChunk != 0 && cont.CurrentChunk != -1)
			{
				if(cont.CurrentChunk != chunksReceived)
		    		{
					_Channel.Add_AsyncMessage(ZLib.MessageLevel.Error,"SEQ FAIL - Rec = " + cont.CurrentChunk);
					// The count is undone and the chunk is not written; OK stays true and only
					// Message marks the rejection.
					chunksReceived--;
		    			Res.Message = "seq";
					return Res;
				
				}
			}

			if(cont.FirstChunk == true)
			{
				StartTime = DateTime.Now;
				// A stream left open by an interrupted transfer is closed before it is replaced.
				if(_StreamContainer != null && _StreamContainer.ContentStream != null)
					_StreamContainer.ContentStream.Close();
				_StreamContainer = new ZLib.StreamContainer();
				// The descriptor from the first chunk supplies TotalChanks and FileName to every
				// later chunk.
				_ChunkDescriptor = cont.Descriptor;
				
				_StreamContainer.Sender = cont.Descriptor.Sender;
                _StreamContainer.FileName = _ChunkDescriptor.FileName;
                _StreamContainer.DirName = _ChunkDescriptor.DirName;
                _StreamContainer.OpenFileStream(GenerateLocalName(_ChunkDescriptor.FileName));
				// Reset after the count above, so chunk 1 arriving next makes the count 1 and
				// matches.
				chunksReceived = 0;
				ReportProgress(ZLib.TransferAction.RX,ZLib.FileTransferStatus.started,0,_ChunkDescriptor.FileName,TimeSpan.MinValue);
			}

			TimeSpan ts = EstimateRemainingTime(StartTime,_ChunkDescriptor.TotalChanks,cont.CurrentChunk);
			// For example, chunk 3 of 12 gives 25; values above 100 are capped.
			int progress = (int)(cont.CurrentChunk * 100.0 / _ChunkDescriptor.TotalChanks);
			if(progress > 100)
				progress = 100;

			if(cont.CurrentChunk == -1)
			{
				// The last chunk is only a trailer.
				// It is not written to the file.
				_StreamContainer.ContentStream.Flush();
		    		_StreamContainer.ContentStream.Close();
				chunksReceived = 0;
				ReportProgress(ZLib.TransferAction.RX,ZLib.FileTransferStatus.aborted,0,_ChunkDescriptor.FileName,TimeSpan.MinValue);
				// We are done here.
				return Res;
			}

			// Save the current chunk at the file
				
    		_StreamContainer.ContentStream.Write(cont.FileData,0,cont.Length); 
			ReportProgress(ZLib.TransferAction.RX,ZLib.FileTransferStatus.running,progress, _ChunkDescriptor.FileName, ts);

			// Special case for the last chunk
			if((cont.CurrentChunk + 1 == _ChunkDescriptor.TotalChanks)
					|| (_ChunkDescriptor.TotalChanks <= 1))
			{
				_StreamContainer.ContentStream.Flush();
				_StreamContainer.ContentStream.Position = 0;
		    	_StreamContainer.ContentStream.Close();

				ReportProgress(ZLib.TransferAction.RX,ZLib.FileTransferStatus.complete,100, _ChunkDescriptor.FileName, TimeSpan.MinValue);
			}
			
		}
		catch(Exception e)
		{
			Res.Message = "Except:" + e.Message;
			_Channel.Add_AsyncMessage(ZLib.MessageLevel.Error,"Receiver exception - " + e.Message);
			return Res;
		}

		return Res;

	}

	/// <summary>
	/// The channel's client callback runs only when set; the parent is always notified, with the
	/// channel's ClientID added.
	/// </summary>
	private void ReportProgress(ZLib.TransferAction thisDir,ZLib.FileTransferStatus sts, int progress, string fileName, TimeSpan elapsed)
	{
        if (_Channel._ClientFileData != null)
            _Channel._ClientFileData(thisDir, sts, progress, fileName, elapsed);
        _Channel.GetParent().OnFileTransferProgress(thisDir, _Channel.ClientID, sts, progress, fileName, elapsed);
    }

	/// <summary>
	/// Scales elapsed time by total over current chunks: 4 seconds at chunk 2 of 10 gives 20
	/// seconds in all, so 16 remain.
	/// </summary>
	internal static TimeSpan EstimateRemainingTime(DateTime start, int totalChunks, int CurrentChunk)
	{
		TimeSpan Res;
		
		try
		{
			// Chunk 0 is treated as chunk 1 to avoid dividing by zero.
			if(CurrentChunk == 0)
				CurrentChunk = 1;
            TimeSpan t = DateTime.Now - start;
			
			long totalTicks = (long)(t.Ticks * ((double)totalChunks/CurrentChunk));
			Res = new TimeSpan(totalTicks - t.Ticks);
		}
		catch(Exception e)
		{
			ZLib.BaseComm.AddStaticDiagMess(ZLib.MessageLevel.Error,"GetPercent exception - " + e.Message);
			// TimeSpan.MinValue marks that no estimate could be made, the same value used where
			// none is reported.
			Res = TimeSpan.MinValue;
		}

		return Res;
	}
}



}
