/*
 * Event argument types for a file-system scan: a name for each scanned file or directory, a
 * directory variant that also tells whether any matching files were found, and a failure record
 * that carries the exception. Each starts with ContinueRunning set to true, and that flag is the
 * only value a handler can change after construction. ScanFailureEventArgs does not derive from
 * EventArgs, so it shares no base with the other two.
 */
using System;

namespace ICSharpCode.SharpZipLib.Core
{
  public class ScanEventArgs : EventArgs
  {
    #region Constructors
    /// <summary>
    /// Initialise a new instance of <see cref="ScanEventArgs"/>
    /// </summary>
    /// <param name="name">The file or directory name.</param>
    public ScanEventArgs(string name)
    {
      name_ = name;
      // Starts as true, so a handler that never touches the flag leaves the scan going.
      continueRunning_ = true;
    }
    #endregion

    #region Properties
    /// <summary>
    /// The file or directory name for this event.
    /// </summary>
    public string Name
    {
      get { return name_; }
    }

    /// <summary>
    /// Get set a value indicating if scanning should continue or not.
    /// </summary>
    public bool ContinueRunning
    {
      get { return continueRunning_; }
      set { continueRunning_ = value; }
    }
    /// <summary>
    /// Set only in the constructor, so Name cannot change afterwards.
    /// </summary>
    string name_;

    bool continueRunning_;
    #endregion
  }

  /// <summary>
  /// Event arguments for directories.
  /// </summary>
  public class DirectoryEventArgs : ScanEventArgs
  {
    #region Constructors
    /// <summary>
    /// Initialize an instance of <see cref="DirectoryEventArgs"></see>.
    /// </summary>
    /// <param name="name">The name for this directory.</param>
    /// <param name="hasMatchingFiles">Flag value indicating if any matching files are contained in this directory.</param>
    public DirectoryEventArgs(string name, bool hasMatchingFiles) : base(name)
    {
      // Fixed at construction, since HasMatchingFiles has no setter.
      hasMatchingFiles_ = hasMatchingFiles;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets a value indicating if the directory contains any matching files or not.
    /// </summary>
    public bool HasMatchingFiles { get { return hasMatchingFiles_; } }

    bool hasMatchingFiles_;
    #endregion
  }

  /// <summary>
  /// Arguments passed when scan failures are detected.
  /// </summary>
  public class ScanFailureEventArgs
  {
    #region Constructors
    /// <summary>
    /// Initialise a new instance of <see cref="ScanFailureEventArgs"/>
    /// </summary>
    /// <param name="name">The name to apply.</param>
    /// <param name="e">The exception to use.</param>
    public ScanFailureEventArgs(string name, Exception e)
    {
      name_ = name;
      e_ = e;
      // Starts as true, the same as in ScanEventArgs, even though a failure has occurred.
      continueRunning_ = true;
    }
    #endregion

    #region Properties
    /// <summary>
    /// The applicable name.
    /// </summary>
    public string Name
    {
      get { return name_; }
    }
    string name_;

    /// <summary>
    /// The applicable exception.
    /// </summary>
    public Exception Exception
    {
      get { return e_; }
    }
    /// <summary>
    /// No null check is made, so Exception returns whatever the constructor received, including
    /// null.
    /// </summary>
    Exception e_;

    /// <summary>
    /// Get / set a value indicating wether scanning should continue.
    /// </summary>
    public bool ContinueRunning
    {
      get { return continueRunning_; }
      set { continueRunning_ = value; }
    }
    bool continueRunning_;
    #endregion
  }
}
