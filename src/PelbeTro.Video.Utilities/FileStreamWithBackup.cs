using System.Globalization;
using System.IO;

namespace PelbeTro.Video.Utilities
{
    /// <summary>
    /// A write stream (used for the log) that never grows past a maximum length: when a write
    /// would exceed it, the content is moved to a backup file and the file starts again empty.
    /// Backups sit beside the file as "name.1.ext" (newest) up to "name.N.ext" (oldest); the
    /// oldest is dropped when a new one is made.
    /// </summary>
    public class FileStreamWithBackup : FileStream
    {
        private readonly long _maxFileLength;
        private readonly int _maxFileCount;

        /// <param name="path">File to write.</param>
        /// <param name="maxFileLength">Largest length of the file, in bytes.</param>
        /// <param name="maxFileCount">How many backup files are kept.</param>
        /// <param name="mode">FileMode.Append keeps the current content and writes at its end.</param>
        public FileStreamWithBackup(string path, long maxFileLength, int maxFileCount, FileMode mode)
            // Append is opened as OpenOrCreate and positioned at the end, because a stream opened
            // in Append mode cannot be truncated when its content goes to a backup.
            : base(path, mode == FileMode.Append ? FileMode.OpenOrCreate : mode, FileAccess.ReadWrite, FileShare.Read)
        {
            _maxFileLength = maxFileLength;
            _maxFileCount = maxFileCount;

            if (mode == FileMode.Append)
                Seek(0, SeekOrigin.End);
        }

        public override void Write(byte[] array, int offset, int count)
        {
            if (_maxFileLength > 0 && Position > 0 && Position + count > _maxFileLength)
                BackupAndReset();

            base.Write(array, offset, count);
        }

        public override void WriteByte(byte value)
        {
            if (_maxFileLength > 0 && Position > 0 && Position + 1 > _maxFileLength)
                BackupAndReset();

            base.WriteByte(value);
        }

        /// <summary>
        /// Shifts the backups by one, copies the current content to backup 1 and empties the
        /// file. With no backups allowed the content is just dropped.
        /// </summary>
        private void BackupAndReset()
        {
            Flush();

            if (_maxFileCount > 0)
            {
                string oldest = GetBackupPath(_maxFileCount);
                if (File.Exists(oldest))
                    File.Delete(oldest);

                for (int i = _maxFileCount - 1; i >= 1; i--)
                {
                    string backup = GetBackupPath(i);
                    if (File.Exists(backup))
                        File.Move(backup, GetBackupPath(i + 1));
                }

                Position = 0;
                using (FileStream backup = new FileStream(GetBackupPath(1), FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    CopyTo(backup);
                }
            }

            SetLength(0);
            Position = 0;
        }

        private string GetBackupPath(int index)
        {
            return Path.Combine(
                Path.GetDirectoryName(Name),
                Path.GetFileNameWithoutExtension(Name) + "." + index.ToString(CultureInfo.InvariantCulture) + Path.GetExtension(Name));
        }
    }
}
