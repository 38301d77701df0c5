/*
 * Streams a UnityWebRequest body straight to disk instead of memory. The constructor creates the
 * folder and opens the file, and ReceiveData appends each chunk and counts the bytes. The
 * Content-Length header sets the total that GetProgress divides by. CompleteContent or Dispose
 * closes the stream, and Close nulls it so a second close does nothing.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 边下载边写文件：把收到的数据直接写入 path（构造时创建文件），下载完成时关闭文件，
/// 调用方随后把 ".downloading" 文件改名。进度 = 已收到字节数 / Content-Length。
/// </summary>
public class ToFileDownloadHandler : DownloadHandlerScript
{
    private FileStream _fileStream;
    private ulong _contentLength;
    private ulong _received;

    /// <summary>
    /// FileMode.Create overwrites any existing file at path; the buffer goes to the base class as
    /// its preallocated chunk buffer.
    /// </summary>
    public ToFileDownloadHandler(byte[] buffer, string path) : base(buffer)
    {
        string dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }
        _fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
    }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        // An empty chunk keeps the download going while the file is open. Data arriving after
        // Close returns false, which stops the request.
        if (data == null || dataLength < 1 || _fileStream == null)
        {
            return _fileStream != null;
        }
        _fileStream.Write(data, 0, dataLength);
        _received += (ulong)dataLength;
        return true;
    }

    protected override void ReceiveContentLengthHeader(ulong contentLength)
    {
        _contentLength = contentLength;
    }

    protected override float GetProgress()
    {
        // Without a Content-Length header, progress stays 0. With 250 of 1000 bytes received it is
        // 0.25, and the clamp caps it at 1 if more bytes arrive than announced.
        if (_contentLength == 0)
        {
            return 0f;
        }
        return Mathf.Clamp01((float)_received / _contentLength);
    }

    protected override void CompleteContent()
    {
        Close();
    }

    public override void Dispose()
    {
        Close();
        base.Dispose();
    }

    private void Close()
    {
        if (_fileStream != null)
        {
            _fileStream.Flush();
            _fileStream.Dispose();
            _fileStream = null;
        }
    }
}
