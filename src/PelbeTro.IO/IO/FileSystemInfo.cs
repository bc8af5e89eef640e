namespace PelbeTro.IO
{
	/// <summary>
	/// Provides the base class for both <see cref="System.IO.FileInfo"/> and <see cref="System.IO.DirectoryInfo"/> objects.
	/// </summary>
	public abstract class FileSystemInfo
  {
    /// <summary>
    /// Tells whether the cached values are current; Length checks it before returning.
    /// </summary>
    internal bool _dataInitialized;

		/// <summary>
		/// The <see cref="System.IO.DirectoryInfo"/> or <see cref="System.IO.FileInfo"/> object supplied by the user.
		/// </summary>
    protected string OriginalPath;
		/// <summary>
		/// The fully qualified path for this <see cref="System.IO.FileSystemInfo"/> instance.
		/// </summary>
    protected string FullPath;

		/// <summary>
		/// This property is overridden by the
		/// <see cref="System.IO.DirectoryInfo"/> and <see cref="System.IO.FileInfo"/>
		/// classes, which gets the name of a directory or file respectively.
		/// </summary>
    public abstract string Name { get; }

		/// <summary>
		/// When overridden in a derived class, updates the state of the current
		/// object represented by this instance to reflect the actual object in the file path.
		/// </summary>
    public abstract void Refresh();
  }
}
