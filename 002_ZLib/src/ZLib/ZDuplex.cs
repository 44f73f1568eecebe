using System;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ZLib
{
  public static class Config
  {
    /// <summary>
    /// 65536 bytes, so a 1,000,000-byte file takes 16 chunks, the last one partial.
    /// </summary>
    public const int CHUNK_SIZE = 65536;
    // Buffer size in bytes - one chunk size
    public const int SEND_TIMEOUT = 20000;
    // Socket send timeout in miliseconds
    public const int CONNNECT_TIMEOUT = 10000;
    // Connect timeout in miliseconds
    public const int PORT_NUM = 1111;
    // port number we are using
  }

  public enum FileTransferStatus
  {
    none,
    started,
    failed,
    success,
    complete,
    running,
    aborted,
    timeout,
  }
  public enum TransferAction { RX, TX }

  /// <summary>
  /// Returns true to accept the login; user and pass are untyped objects.
  /// </summary>
  public delegate bool Loging(Object user, Object pass);
  /// <summary>
  /// Percent is an int, so progress is reported in whole steps.
  /// </summary>
  public delegate void ClientFileData(ZLib.TransferAction act, FileTransferStatus stat, int Percent, string FileName, System.TimeSpan TimeLeft);
  public delegate void ServerFileData(ZLib.TransferAction act, int ClientID, FileTransferStatus stat, int Percent, string FileName, System.TimeSpan TimeLeft);

  public interface ILog
  {
    void SendAsync(MessageLevel mc, string mes);
  }
  public enum MessageLevel { Error, Warning, Info, Debug };
  public interface ILog_M
  {
    void PostStaticMessage(MessageLevel mc, string mes);
  }
  public interface ISyncRPCSender
  {
    object SendSync(object obj);
  }
  public delegate void MessDel<T>(T dm);
  /// <summary>
  /// The returned object is the reply when response_required is true.
  /// </summary>
  public delegate object ObjectReceiveDelegate(int ClientID, object obj, bool response_required);
  public delegate void QueNotEmpy();
  public enum TcpAction
  {
    Connecting,
    Connected,
    ConnectionFinalized,
    Disconnected,
    ClientAdded,
    Removed,
    Connect,
    Reconnecting,
    ServerStarted,
    ServerStopped,
    ClientSSLValidateSertificate,
    LoginFailed,
  }
  /// <summary>
  /// Whether a Client wants its connection: Closed (the default) until a connect is tried.
  /// </summary>
  public enum ConnectionState { Closed, Connected }
}
